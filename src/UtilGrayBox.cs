using UnityEngine;

/// <summary>
/// Materiales de color plano para los renderers gray-box (mallas y discos hechos por código).
/// </summary>
public static class UtilGrayBox
{
    /// <summary>
    /// Material nuevo, propio de quien lo pide, de color plano. Admite componentes por encima de
    /// 1 (HDR, para el bloom) y muestra los colores de vértice con su alfa (la malla del haz).
    /// </summary>
    public static Material CrearMaterial(Color color)
    {
        var material = new Material(Shader.Find("Sprites/Default"));
        material.color = color;
        return material;
    }

    /// <summary>Cambia el color de un material hecho con <see cref="CrearMaterial"/>.</summary>
    public static void CambiarColor(Material material, Color color)
    {
        material.color = color;
    }
}
