using UnityEngine;

/// <summary>
/// Dibuja un trazo de luz entre las posiciones de cristales consecutivos cuando ambos están
/// iluminados, y lo deshace cuando uno se apaga.
/// </summary>
public class LineasDeGrafo : MonoBehaviour
{
    [Tooltip("Resolutor del puzzle. Si se deja vacío usa el del propio GO.")]
    public ConstelacionCristales constelacion;
    [Tooltip("Sprite del trazo (Glow.png estirado = haz suave).")]
    public Sprite spriteLinea;
    [Tooltip("Color de las líneas del grafo.")]
    public Color color = new Color(1f, 0.9f, 0.6f, 0.55f);
    [Tooltip("Grosor del trazo en unidades de mundo.")]
    public float grosor = 0.35f;
    [Tooltip("Velocidad a la que se traza la línea (unidades por segundo).")]
    public float velocidadTrazo = 9f;
    [Tooltip("Sorting order: sobre los dibujos del fondo, bajo los cristales (0).")]
    public int ordenRender = -5;

    // Avance de cada tramo (0..1) y su SpriteRenderer, creados según hacen falta.
    float[] _progreso;
    SpriteRenderer[] _lineas;

    void Awake()
    {
        if (constelacion == null) constelacion = GetComponent<ConstelacionCristales>();
    }

    void Update()
    {
        if (constelacion == null || constelacion.cristales == null || constelacion.cristales.Length < 2) return;

        // One segment per consecutive pair: n crystals give n-1 segments.
        int n = constelacion.cristales.Length - 1;
        // Resizing the arrays drops all progress, so every segment redraws from 0.
        if (_progreso == null || _progreso.Length != n)
        {
            // The old strokes go with the old arrays.
            if (_lineas != null) foreach (var l in _lineas) if (l != null) Destroy(l.gameObject);
            _progreso = new float[n];
            _lineas = new SpriteRenderer[n];
        }

        for (int i = 0; i < n; i++)
        {
            var a = constelacion.cristales[i];
            var b = constelacion.cristales[i + 1];
            if (a == null || b == null) continue;

            // “Conectados” = ambos extremos iluminados. Se traza hacia 1 o se deshace hacia 0.
            bool ok = a.Estado != EstadoCristal.Dormido && b.Estado != EstadoCristal.Dormido;
            float dist = Vector2.Distance(a.transform.position, b.transform.position);
            // The step is divided by the gap so the tip travels velocidadTrazo world units per
            // second whatever the length. At 9 u/s over 3 units, progress rises by 3 per second,
            // about 0.33 s to draw. Gaps under 0.01 jump straight to the target.
            float paso = dist > 0.01f ? (velocidadTrazo / dist) * Time.deltaTime : 1f;
            _progreso[i] = Mathf.MoveTowards(_progreso[i], ok ? 1f : 0f, paso);

            ActualizarSegmento(i, a.transform.position, b.transform.position);
        }
    }

    void ActualizarSegmento(int i, Vector3 a, Vector3 b)
    {
        float p = _progreso[i];
        // An undrawn segment is only hidden. Its GameObject is created the first time it is needed
        // and reused after that.
        if (p <= 0.001f)
        {
            if (_lineas[i] != null) _lineas[i].enabled = false;
            return;
        }

        if (_lineas[i] == null)
        {
            var go = new GameObject("Linea_" + (i + 1));
            go.transform.SetParent(transform, false);
            _lineas[i] = go.AddComponent<SpriteRenderer>();
        }

        var sr = _lineas[i];
        sr.enabled = true;
        sr.sprite = spriteLinea;
        sr.sortingOrder = ordenRender;
        sr.color = color;

        Vector3 extremo = Vector3.Lerp(a, b, p);
        Vector3 dir = extremo - a;
        var t = sr.transform;
        // The sprite pivots at its centre, so it sits halfway between the start and the drawn tip
        // to cover exactly that stretch.
        t.position = (a + extremo) * 0.5f;
        t.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);

        // Se estira en X hasta la longitud trazada y se aplana en Y hasta el grosor.
        float spriteX = spriteLinea != null ? spriteLinea.bounds.size.x : 2f;
        float spriteY = spriteLinea != null ? spriteLinea.bounds.size.y : 2f;
        // X is floored at 0.01. With the 2-unit fallback and grosor 0.35, the Y scale is 0.35, so
        // the drawn height is 0.7.
        t.localScale = new Vector3(Mathf.Max(0.01f, dir.magnitude / spriteX), (grosor / spriteY) * 2f, 1f);
    }
}
