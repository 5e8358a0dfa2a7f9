using UnityEngine;

/// <summary>
/// Nido: un rectángulo con huevecillos y alúas
/// guardándolos. Los huevos son montones alternos elegidos al azar (racimos y
/// huevos sueltos) en el rectángulo; las guardianas rondan el nido y se lanzan
/// a por la Lumi cuando se acerca.
///
/// Montaje: componente añadido a un GO vacío en el nivel; prefabs asignados.
/// </summary>
public class NidoDeHuevos : MonoBehaviour
{
    [Header("Huevos")]
    [Tooltip("Prefabs de huevos (racimo, huevo suelto...): se alternan al azar.")]
    public GameObject[] prefabsHuevos;

    [Tooltip("Cuántos montones de huevos.")]
    public int cantidadHuevos = 14;

    [Tooltip("Ancho y alto del rectángulo del nido, en unidades de mundo (los huevos van en la franja de abajo).")]
    public Vector2 tamano = new Vector2(10f, 4f);

    [Tooltip("Escala mínima y máxima de cada montón.")]
    public Vector2 escalaHuevos = new Vector2(0.9f, 1.4f);

    [Header("Guardianas")]
    [Tooltip("Prefab de la alúa (Bicho_Alua_Persecucion).")]
    public GameObject prefabGuardiana;

    [Tooltip("Cuántas alúas guardan el nido.")]
    public int guardianas = 5;

    [Tooltip("Escala de cada guardiana.")]
    public float escalaGuardianas = 2.2f;

    [Tooltip("Radio de la ronda de cada guardiana sobre el nido.")]
    public float radioRonda = 1.4f;

    [Tooltip("A esta distancia de la guardiana Lumi la despierta: se lanza a por ella.")]
    public float radioGuardia = 7f;

    [Tooltip("Velocidad de las guardianas cuando persiguen (u/s).")]
    public float velocidadPersecucion = 1.9f;

    [Header("Semilla")]
    [Tooltip("Misma semilla = mismo nido.")]
    public int semilla = 56;

    /// <summary>
    /// Monta el nido con su semilla: los montones de huevos en la franja de abajo del rectángulo y
    /// las guardianas repartidas a lo ancho, rondando sobre él y vigilándolo.
    /// </summary>
    void Start()
    {
        var azar = new System.Random(semilla);
        for (int i = 0; prefabsHuevos != null && prefabsHuevos.Length > 0 && i < cantidadHuevos; i++)
        {
            // La franja de abajo es el cuarto inferior del rectángulo.
            var pos = transform.position + new Vector3(((float)azar.NextDouble() - 0.5f) * tamano.x, ((float)azar.NextDouble() * 0.25f - 0.5f) * tamano.y, 0f);
            var huevo = Instantiate(prefabsHuevos[azar.Next(prefabsHuevos.Length)], pos, Quaternion.identity, transform);
            huevo.transform.localScale = Vector3.one * Mathf.Lerp(escalaHuevos.x, escalaHuevos.y, (float)azar.NextDouble());
        }
        for (int i = 0; prefabGuardiana != null && i < guardianas; i++)
        {
            var pos = transform.position + new Vector3(((i + 0.5f) / guardianas - 0.5f) * tamano.x, 0f, 0f);
            var guardiana = Instantiate(prefabGuardiana, pos, Quaternion.identity, transform);
            guardiana.transform.localScale = Vector3.one * escalaGuardianas;
            var bicho = guardiana.GetComponent<BichoEstorbo>();
            if (bicho == null) continue;
            bicho.movimiento = BichoEstorbo.Movimiento.Ronda;
            bicho.radioRonda = radioRonda;
            bicho.radioGuardia = radioGuardia;
            bicho.velocidadRebote = velocidadPersecucion;
            // Cada una a su ritmo, como las que suelta el lanzador.
            bicho.fase = (float)azar.NextDouble() * 6.28f;
        }
    }

    /// <summary>
    /// These are editor gizmos only. They draw the nest rectangle and the guard radius, both
    /// centred on this object, so placement can be judged without playing.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1f, 0.95f, 0.75f, 0.8f);
        Gizmos.DrawWireCube(transform.position, new Vector3(tamano.x, tamano.y, 0f));
        Gizmos.color = new Color(1f, 0.6f, 0.6f, 0.25f);
        // radioGuardia is drawn faint so the nest rectangle stays readable on top of it.
        Gizmos.DrawWireSphere(transform.position, radioGuardia);
    }
}
