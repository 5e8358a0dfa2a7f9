using UnityEngine;

/// <summary>
/// Seto espeso del claro generado: la caja que bloquea tiene el tamaño del
/// visual (ancho x alto), apilado a partir de bloques variados por semilla.
/// El material cambia solo las imágenes; el orden de dibujo sale del material
/// salvo que se fije a mano.
/// </summary>
public class SetoProcedural : MonoBehaviour
{
    public enum Material { Hojas, Piedra, Tierra, Arena, Chinos, Rocas }

    [Tooltip("Hojas = seto de siempre. Piedra, Tierra, Arena, Chinos y Rocas = los materiales del laberinto del hormiguero (N55, Quararel 2-sep), pintados en Flow.")]
    public Material material = Material.Hojas;

    /// <summary>Orden de dibujo que se usa de verdad: el fijado a mano o, con
    /// -1, el que corresponde al material.</summary>
    public int OrdenDibujoEfectivo
    {
        // Any negative value falls back to the material's order, not only -1. Zero and positive
        // values are used exactly as given.
        get { return ordenDibujo < 0 ? OrdenPorMaterial(material) : ordenDibujo; }
    }

    /// <summary>Rocas dibuja por encima (7) del resto de materiales (6).</summary>
    public static int OrdenPorMaterial(Material m)
    {
        // Rocas at 7 draws above every other material at 6, so where a rock wall crosses a sand
        // wall, the rocks cover it.
        return m == Material.Rocas ? 7 : 6;
    }

    [Tooltip("Anchura del seto (y de su bloqueo) en unidades de mundo.")]
    [Min(0.5f)] public float ancho = 2.2f;
    [Tooltip("Altura del seto (y de su bloqueo) en unidades de mundo.")]
    [Min(0.5f)] public float alto = 4.2f;
    [Tooltip("Lado del bloque básico que se apila, en unidades de mundo.")]
    [Min(0.4f)] public float bloque = 2f;

    [Tooltip("Familia de variantes: misma semilla = mismos bloques y misma mezcla.")]
    public int semilla = 1;

    [Tooltip("DENSIDAD DE IMAGENES del visual (Quararel, 2-sep): cuantas imagenes cubren cada bloque. 1 = una imagen por bloque, el aspecto de siempre. Menos de 1 = menos imagenes y cada una mas grande (0,5 = la mitad de imagenes al doble de tamano, piedras el doble de grandes), agrandadas hasta cubrir el area sin dejar huecos y sin pasarse del lado mas estrecho del seto (el bloqueo sigue siendo ancho x alto). Mas de 1 = mas imagenes, mas pequenas y mas solapadas. Se regenera al cambiarlo.")]
    [Range(0.25f, 4f)] public float densidad = 1f;

    [Tooltip("ORDEN DE DIBUJO de los bloques del visual (sortingOrder). -1 = automatico por material: rocas por encima (7) del resto (6), asi un muro de rocas tapa al de arena donde se cruzan (Quararel, 2-sep). Cualquier otro valor se usa tal cual. Los bichos van siempre por delante (35).")]
    public int ordenDibujo = -1;

    // Lo que había LA ÚLTIMA VEZ que se generó (-1 = todavía no se ha hecho).
    [HideInInspector] public float anchoGenerado = -1f;
    /// <summary>
    /// Record of the last build. A -1 in either size means nothing has been built yet;
    /// densidadGenerada starts at 1, the same as the default densidad.
    /// </summary>
    [HideInInspector] public float altoGenerado = -1f;
    [HideInInspector] public float densidadGenerada = 1f;
    [HideInInspector] public float rotacionGenerada;
}
