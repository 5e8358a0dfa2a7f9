using UnityEngine;

/// <summary>
/// Capa VISUAL de una escena o prefab: marca cuál es la capa del escenario y
/// reordena TODOS sus sprites de una vez (manteniendo las diferencias entre
/// ellos). Sustituye a mover uno por uno: cambiar objetos de capa sin retocar
/// la física.
///
/// MAPA DE CAPAS VISUALES:
///   6 = nivel, tramos, elementos del escenario (flores, cristales…), Lumi
///       y sus hijos, letreros, UI.
///   5 = capas profundas (un fondo de transición, si hiciera falta).
///   0 = fondos de la escena: se quedan ATRÁS de todo.
///   1 = escudo del fondo.
/// Para un objeto que deba dibujarse por detrás de otro, dejar la capa en 6
/// y ajustar el orden desde el Inspector.
/// </summary>
public class CapaVisual : MonoBehaviour
{
    [Tooltip("Orden de dibujo del objeto: mayor = más delante. Ver el mapa de capas en el código.")]
    public int capa = 6;

    /// <summary>
    /// Because the shift is relative to the current maximum, repeated validation calls change
    /// nothing once the maximum already equals capa.
    /// </summary>
    private void OnValidate() => Aplicar();

    /// <summary>Aplica la capa a todos los sprites del objeto y sus hijos,
    /// desplazándolos a la vez para no aplanar los órdenes que ya tuvieran.</summary>
    public void Aplicar()
    {
        // The true argument includes inactive children in the shift.
        var sprites = GetComponentsInChildren<SpriteRenderer>(true);
        if (sprites.Length == 0) return;
        // Every sprite is shifted by the same amount so that the highest order becomes capa.
        // Example: orders 2 and 4 with capa 6 become 4 and 6.
        int max = int.MinValue;
        for (int i = 0; i < sprites.Length; i++)
            if (sprites[i].sortingOrder > max) max = sprites[i].sortingOrder;
        int d = capa - max;
        if (d == 0) return;
        for (int i = 0; i < sprites.Length; i++)
            sprites[i].sortingOrder += d;
    }
}
