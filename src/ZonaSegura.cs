using UnityEngine;

/// <summary>
/// Mete los elementos de la interfaz en la zona segura de la pantalla (Screen.safeArea): un
/// elemento anclado a un borde se desplaza hacia dentro lo que ese borde recorta, en unidades
/// del canvas. Cada elemento se registra una sola vez.
/// </summary>
public static class ZonaSegura
{
    /// <summary>Desplaza <paramref name="rt"/> hacia dentro según los bordes a los que va anclado.</summary>
    public static void Meter(RectTransform rt)
    {
        if (rt == null) return;
        Rect segura = Screen.safeArea;
        // Píxeles de pantalla a unidades del canvas (el canvas mide lo que su escalador decida).
        Canvas canvas = rt.GetComponentInParent<Canvas>();
        RectTransform lienzo = canvas != null ? canvas.GetComponent<RectTransform>() : null;
        float escala = lienzo != null ? lienzo.rect.width / Screen.width : 1f;

        Vector2 mover = Vector2.zero;
        if (rt.anchorMax.x <= 0f) mover.x += segura.xMin;                  // borde izquierdo
        if (rt.anchorMin.x >= 1f) mover.x -= Screen.width - segura.xMax;   // borde derecho
        if (rt.anchorMax.y <= 0f) mover.y += segura.yMin;                  // borde inferior
        if (rt.anchorMin.y >= 1f) mover.y -= Screen.height - segura.yMax;  // borde superior
        rt.anchoredPosition += mover * escala;
    }
}
