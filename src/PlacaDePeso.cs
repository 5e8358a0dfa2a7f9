/*
 * Holds a set of doors open while weight sits on a pressure plate. Each frame HayPeso checks every
 * registered light seed, and when allowed every Rigidbody2D in the scene, against a box around the
 * plate. The doors are opened or closed, and the sound and vibration played, only when that result
 * changes. The visible slab then eases down and toward the pressed colour, or back up and toward
 * the released one.
 */
using UnityEngine;

/// <summary>
/// Placa de presión con física. Mientras algo con peso —una semilla de luz o un objeto suelto
/// (hoja)— siga encima, mantiene abiertas las puertas que tiene asignadas. Al acabarse el
/// peso, se cierran.
/// </summary>
public class PlacaDePeso : MonoBehaviour
{
    [Tooltip("Las puertas que abre mientras tenga peso encima.")]
    public PuertaAbrible[] loQueAbre;

    [Tooltip("Radio en el que cuenta que algo esté 'encima', en unidades. (Con el pedestal ya no se usa para detectar: mira zonaPeso. Se conserva por las escenas viejas.)")]
    public float radio = 0.85f;
    [Tooltip("ZONA DE PESO: caja centrada en la raíz (ancho x alto, unidades) en la que un objeto cuenta como 'encima del plato'. Ancha y BAJA a propósito: cubre el plato del pedestal de lado a lado sin llegar al pie de la columna — una hoja en el borde del plato cuenta, una tirada en el suelo no (Quararel, ago-31).")]
    public Vector2 zonaPeso = new Vector2(1.6f, 0.9f);
    [Tooltip("Vale cualquier cosa con físicas (hojas), no solo las semillas de luz.")]
    public bool aceptaCualquierPeso = true;
    [Tooltip("Parte visible de la losa (hijo): se hunde y se ilumina al pulsarse.")]
    public SpriteRenderer visual;
    [Tooltip("Cuánto se hunde la losa al pisarla, en unidades.")]
    public float hundido = 0.09f;
    public Color colorSuelta = new Color(0.72f, 0.74f, 0.85f, 1f);
    public Color colorPulsada = new Color(1f, 0.92f, 0.62f, 1f);

    public bool Pulsada { get; private set; }
    Vector3 _visualArriba;

    Rigidbody2D[] _sueltos;
    float _proximoRepaso;

    void Start()
    {
        // The resting position is captured once, and the sunk target is always measured from it.
        if (visual != null) _visualArriba = visual.transform.localPosition;
        BuscarSueltos();
    }

    void Update()
    {
        // The rigidbody list is rebuilt at most once a second. Bodies created later start counting
        // within about a second, and destroyed ones show up as null until then.
        if (Time.time >= _proximoRepaso) { BuscarSueltos(); _proximoRepaso = Time.time + 1f; }

        bool eraPulsada = Pulsada;
        Pulsada = HayPeso();
        if (Pulsada != eraPulsada)
        {
            foreach (var p in loQueAbre)
            {
                if (p == null) continue;
                if (Pulsada) p.Abrir(); else p.Cerrar();
            }
            // Golpe sordo y crujido tanto al pisarla como al soltarla.
            GestorAudio.GolpeSordo();
            GestorVibracion.Crujido();
        }

        if (visual != null)
        {
            var destino = _visualArriba - (Pulsada ? new Vector3(0f, hundido, 0f) : Vector3.zero);
            // At 0.6 units per second, the default 0.09 sink takes 0.15 s.
            visual.transform.localPosition = Vector3.MoveTowards(visual.transform.localPosition, destino,
                0.6f * Time.deltaTime);
            // Lerping from the current colour by 6 × deltaTime moves a fraction of the remaining
            // gap each frame, so the colour approaches the target gradually rather than over a
            // fixed time.
            visual.color = Color.Lerp(visual.color, Pulsada ? colorPulsada : colorSuelta,
                6f * Time.deltaTime);
        }
    }

    bool HayPeso()
    {
        var semillas = SemillaDeLuz.Instancias;
        for (int i = 0; i < semillas.Count; i++)
        {
            if (semillas[i] == null) continue;
            // Seeds count even when aceptaCualquierPeso is false.
            if (EnLaZona(semillas[i].transform.position, MedioTamano(semillas[i].gameObject))) return true;
        }
        if (!aceptaCualquierPeso || _sueltos == null) return false;
        for (int i = 0; i < _sueltos.Length; i++)
        {
            if (_sueltos[i] == null) continue;
            if (EnLaZona(_sueltos[i].transform.position, MedioTamano(_sueltos[i].gameObject))) return true;
        }
        return false;
    }

    /// <summary>Punto dentro de la zona de peso (con el medio tamaño del objeto incluido).</summary>
    bool EnLaZona(Vector2 punto, Vector2 medio)
    {
        Vector2 d = punto - (Vector2)transform.position;
        // The box grows by the object's half size, so touching the zone counts. With zonaPeso
        // (1.6, 0.9) and extents (0.2, 0.2), the centre may be up to 1.0 sideways and 0.65
        // vertically from the plate.
        return Mathf.Abs(d.x) <= zonaPeso.x * 0.5f + medio.x
            && Mathf.Abs(d.y) <= zonaPeso.y * 0.5f + medio.y;
    }

    /// <summary>Medio tamaño del collider del objeto (0,0 si no tiene o está desactivado).</summary>
    static Vector2 MedioTamano(GameObject go)
    {
        var c = go.GetComponentInChildren<Collider2D>();
        // With no enabled collider, only the object's centre point is tested.
        if (c == null || !c.enabled) return Vector2.zero;
        return c.bounds.extents;
    }

    void BuscarSueltos()
    {
        _sueltos = FindObjectsByType<Rigidbody2D>(FindObjectsSortMode.None);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.9f, 0.6f, 0.8f);
        Gizmos.DrawWireCube(transform.position, zonaPeso);
        // In the editor, lines link the plate to each assigned door.
        foreach (var p in loQueAbre)
            if (p != null) Gizmos.DrawLine(transform.position, p.transform.position);
    }
}
