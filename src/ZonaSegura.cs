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

        // Recorte de cada borde: abajo-izquierda es la esquina de la zona segura; arriba-derecha,
        // lo que queda entre su otra esquina y el borde de la pantalla.
        Vector2 inicio = segura.position;
        Vector2 fin = new Vector2(Screen.width, Screen.height) - (segura.position + segura.size);
        Vector2 mover = Vector2.zero;
        if (rt.anchorMax.x <= 0f) mover.x += inicio.x;   // borde izquierdo
        if (rt.anchorMin.x >= 1f) mover.x -= fin.x;      // borde derecho
        if (rt.anchorMax.y <= 0f) mover.y += inicio.y;   // borde inferior
        if (rt.anchorMin.y >= 1f) mover.y -= fin.y;      // borde superior
        rt.anchoredPosition += mover * escala;
    }
}
