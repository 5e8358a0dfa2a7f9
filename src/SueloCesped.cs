using UnityEngine;

/// <summary>
/// Suelo de CÉSPED del laberinto: una franja de tierra y césped que rellena el
/// ancho y el alto pedidos, colgada de un hijo "Visual". No colisiona.
/// </summary>
public class SueloCesped : MonoBehaviour
{
    [Tooltip("Anchura del suelo en unidades de mundo (se estira a lo ancho del nivel).")]
    [Min(0.5f)] public float ancho = 6f;
    [Tooltip("Altura de la franja (cuerpo de tierra + césped) en unidades de mundo.")]
    [Min(0.3f)] public float alto = 1.2f;

    [Tooltip("Familia de variantes: misma semilla = mismo césped.")]
    public int semilla = 1;

    [Tooltip("Orden en capa del visual. Por defecto detrás del adorno cozy (-90) y del juego, pero delante del FondoNivel (-100).")]
    public int ordenEnCapa = -95;

    // Lo que había LA ÚLTIMA VEZ que se generó (-1 = todavía no se ha hecho).
    [HideInInspector] public float anchoGenerado = -1f;
    /// <summary>
    /// A -1 in either size means the floor has not been built yet.
    /// </summary>
    [HideInInspector] public float altoGenerado = -1f;

    /// <summary>Cambiar el orden en el Inspector tiene que notarse al momento:
    /// se repinta el SpriteRenderer ya construido.</summary>
    private void OnValidate()
    {
        // This runs in the editor on every Inspector change. If no Visual child or SpriteRenderer
        // exists yet, the new order is simply not applied.
        Transform visual = transform.Find("Visual");
        if (visual == null) return;
        SpriteRenderer sr = visual.GetComponent<SpriteRenderer>();
        if (sr != null) sr.sortingOrder = ordenEnCapa;
    }
}
