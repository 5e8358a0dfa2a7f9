using UnityEngine;

/// <summary>
/// Suelo de HIERBA: variante de SueloCesped con una franja de tierra y hierba,
/// colgada de un hijo "Visual". Sin colisión.
/// </summary>
public class SueloHierba : MonoBehaviour
{
    [Tooltip("Anchura del suelo en unidades de mundo (se estira a lo ancho del nivel).")]
    [Min(0.5f)] public float ancho = 6f;
    [Tooltip("Altura de la franja (cuerpo de tierra + hierba) en unidades de mundo.")]
    [Min(0.3f)] public float alto = 1.4f;

    [Tooltip("Familia de variantes: misma semilla = misma hierba.")]
    public int semilla = 1;

    [Tooltip("Orden en capa del visual. Por defecto detrás del adorno cozy (-90) y del juego, pero delante del FondoNivel (-100).")]
    public int ordenEnCapa = -95;

    // Lo que había LA ÚLTIMA VEZ que se generó (-1 = todavía no se ha hecho).
    [HideInInspector] public float anchoGenerado = -1f;
    /// <summary>
    /// A negative size here marks a floor that was never built.
    /// </summary>
    [HideInInspector] public float altoGenerado = -1f;

    /// <summary>Cambiar el orden en el Inspector tiene que notarse al momento:
    /// se repinta el SpriteRenderer ya construido.</summary>
    private void OnValidate()
    {
        // This runs on every Inspector edit and must cope with a floor whose Visual child, or its
        // SpriteRenderer, does not exist yet.
        Transform visual = transform.Find("Visual");
        if (visual == null) return;
        SpriteRenderer sr = visual.GetComponent<SpriteRenderer>();
        if (sr != null) sr.sortingOrder = ordenEnCapa;
    }
}
