using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fila de pistas de botones al pie del canvas: cada pista es el icono del botón del mando con
/// su etiqueta traducida al lado. Construir otra vez sobre el mismo canvas (p. ej. tras cambiar
/// de idioma) rehace la fila en su sitio, sin añadir otra.
/// </summary>
public static class UiPistasBotones
{
    const string NombreFila = "PistasBotones";
    /// <summary>Hueco de cada pista en la fila (icono de 56 + etiqueta de hasta 200).</summary>
    const float AnchoPista = 300f;

    /// <summary>
    /// Construye (o rehace) la fila: el botón <paramref name="sprites"/>[i] (un Sprite de
    /// Resources) con la etiqueta Localizacion.T(<paramref name="claves"/>[i]).
    /// </summary>
    public static void Construir(Transform canvas, string[] sprites, string[] claves, float escala = 1f)
    {
        Transform fila = canvas.Find(NombreFila);
        if (fila == null)
        {
            fila = new GameObject(NombreFila, typeof(RectTransform)).transform;
            fila.SetParent(canvas, false);
            RectTransform rt = fila.GetComponent<RectTransform>();
            // Centrada al pie, a la altura del botón de volver (UiBotonVolver).
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = new Vector2(0f, 64f);
            ZonaSegura.Meter(rt);
        }
        fila.localScale = Vector3.one * escala;

        // Las pistas de antes se esconden; las pedidas se reutilizan por el nombre de su botón.
        foreach (Image previa in fila.GetComponentsInChildren<Image>(true)) previa.gameObject.SetActive(false);
        for (int i = 0; i < sprites.Length; i++)
        {
            Transform pista = fila.Find(sprites[i]);
            if (pista == null)
            {
                pista = new GameObject(sprites[i], typeof(Image)).transform;
                pista.SetParent(fila, false);
                Image icono = pista.GetComponent<Image>();
                icono.sprite = Resources.Load<Sprite>(sprites[i]);
                icono.preserveAspect = true;
                icono.raycastTarget = false;
                pista.GetComponent<RectTransform>().sizeDelta = new Vector2(56f, 56f);
            }
            pista.gameObject.SetActive(true);
            // Fila centrada: con tres pistas los huecos van en -300, 0 y 300; el icono, a la
            // izquierda de su hueco y la etiqueta a su derecha.
            float x = (i - (sprites.Length - 1) * 0.5f) * AnchoPista - 100f;
            pista.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0f);
            UiBotonVolver.Etiquetar(pista, claves[i], false);
        }
    }

    /// <summary>
    /// Pone flechitas junto al icono de <paramref name="boton"/> en la fila: arriba y abajo si
    /// <paramref name="vertical"/> (los menús), izquierda y derecha si no (las solapas).
    /// </summary>
    public static void PonerFlechas(Transform canvas, string boton, bool vertical)
    {
        Transform icono = canvas.Find(NombreFila)?.Find(boton);
        if (icono == null) return;
        for (int i = 0; i < 2; i++)
        {
            Transform flecha = icono.Find("Flecha" + i);
            if (flecha == null)
            {
                flecha = new GameObject("Flecha" + i, typeof(Text)).transform;
                flecha.SetParent(icono, false);
                Text nueva = flecha.GetComponent<Text>();
                TipografiaLumi.Aplicar(nueva);
                nueva.fontSize = 16;
                nueva.color = new Color(0.85f, 0.87f, 0.95f, 0.7f);
                nueva.alignment = TextAnchor.MiddleCenter;
                nueva.raycastTarget = false;
                flecha.GetComponent<RectTransform>().sizeDelta = new Vector2(20f, 20f);
            }
            flecha.GetComponent<Text>().text = vertical ? (i == 0 ? "▲" : "▼") : (i == 0 ? "◀" : "▶");
            Vector2 lado = vertical ? (i == 0 ? Vector2.up : Vector2.down) : (i == 0 ? Vector2.left : Vector2.right);
            flecha.GetComponent<RectTransform>().anchoredPosition = lado * 38f;
        }
        // De lado, la flecha derecha ocupa el hueco de la etiqueta: esta se corre un poco.
        Transform etiqueta = icono.Find("Etiqueta");
        if (etiqueta != null) etiqueta.GetComponent<RectTransform>().anchoredPosition = new Vector2(vertical ? 10f : 34f, -1f);
    }
}
