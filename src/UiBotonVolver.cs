using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Botón de volver atrás construido por código en una esquina del canvas, metido en la zona
/// segura y, opcionalmente, con una pista de texto a su lado. Su pulsación se lee con
/// EntradaPuntero.
/// </summary>
public static class UiBotonVolver
{
    /// <summary>Botón de la esquina inferior derecha con la pista "pista_volver".</summary>
    public static RectTransform Construir(Transform canvas)
        => Construir(canvas, "BotonVolver", "BotonB", "pista_volver");

    /// <summary>Variante de la esquina inferior derecha con nombre y sprite propios y,
    /// opcional, su pista junto al botón.</summary>
    public static RectTransform Construir(Transform canvas, string nombre, string recursoSprite, string claveEtiqueta = null)
        => Construir(canvas, nombre, recursoSprite, new Vector2(1f, 0f), new Vector2(-72f, 64f), claveEtiqueta);

    /// <summary>Variante con ancla y desplazamiento propios (p. ej. un botón en la
    /// esquina inferior-izquierda, con la pista a su derecha).</summary>
    public static RectTransform Construir(Transform canvas, string nombre, string recursoSprite,
        Vector2 ancla, Vector2 desplazamiento, string claveEtiqueta = null)
    {
        // Reuses an object with the same name so that calling again does not duplicate the button.
        // Anchor, position and size are set only when the button is created.
        Transform previo = canvas.Find(nombre);
        GameObject go = previo != null ? previo.gameObject : new GameObject(nombre, typeof(Image));
        if (previo == null)
        {
            go.transform.SetParent(canvas, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = ancla;
            rt.anchorMax = ancla;
            // The default places the button 72 units left of and 64 units above the bottom-right
            // corner.
            rt.anchoredPosition = desplazamiento;
            // The button is 56x56, but Pulsado accepts points within 52 units of the pivot, which
            // gives a hit area of about 104x104.
            rt.sizeDelta = new Vector2(56f, 56f);
        }
        ZonaSegura.Meter(go.GetComponent<RectTransform>());

        // Quita la letra vieja si venía de antes.
        Transform etiqueta = go.transform.Find("Letra");
        if (etiqueta != null)
        {
            // Destroy is deferred and only allowed in play mode, so edit mode uses
            // DestroyImmediate.
            if (Application.isPlaying) Object.Destroy(etiqueta.gameObject);
            else Object.DestroyImmediate(etiqueta.gameObject);
        }

        Image imagen = go.GetComponent<Image>();
        imagen.sprite = Resources.Load<Sprite>(recursoSprite);
        imagen.preserveAspect = true;
        imagen.color = new Color(1f, 1f, 1f, 0.75f); // blanco semitransparente

        // An anchor with x above 0.5 means the button is on the right, so the hint goes to its
        // left. For example, (1, 0) places it on the left.
        Etiquetar(go.transform, claveEtiqueta, ancla.x > 0.5f);
        return go.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Une la pista de texto al botón, a su izquierda o a su derecha según la esquina. Si
    /// la clave viene null o vacía la pista se quita.
    /// </summary>
    public static void Etiquetar(Transform boton, string clave, bool aLaIzquierda)
    {
        Transform previo = boton.Find("Etiqueta");
        if (previo != null)
        {
            // The old hint is removed first, so repeated calls leave at most one.
            if (Application.isPlaying) Object.Destroy(previo.gameObject);
            else Object.DestroyImmediate(previo.gameObject);
        }
        // A null or empty key only removes the hint.
        if (string.IsNullOrEmpty(clave)) return;

        GameObject t = new GameObject("Etiqueta", typeof(Text));
        t.transform.SetParent(boton, false);
        var txt = t.GetComponent<Text>();
        txt.text = Localizacion.T(clave);
        TipografiaLumi.Aplicar(txt);
        txt.fontSize = 22;
        txt.color = new Color(0.85f, 0.87f, 0.95f, 0.7f);
        txt.alignment = aLaIzquierda ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
        txt.horizontalOverflow = HorizontalWrapMode.Overflow;
        // The hint ignores raycasts so it never blocks presses.
        txt.raycastTarget = false;
        RectTransform rt = t.GetComponent<RectTransform>();
        // The hint is anchored to the button's near edge with its pivot on the far side, so the
        // 200-wide box grows away from the button with a 10-unit gap.
        rt.anchorMin = rt.anchorMax = new Vector2(aLaIzquierda ? 0f : 1f, 0.5f);
        rt.pivot = new Vector2(aLaIzquierda ? 1f : 0f, 0.5f);
        rt.sizeDelta = new Vector2(200f, 34f);
        rt.anchoredPosition = new Vector2(aLaIzquierda ? -10f : 10f, -1f);
    }

    /// <summary>Pulsación justo este frame sobre el rectángulo del botón.</summary>
    public static bool Pulsado(RectTransform boton)
    {
        // A null or inactive button never reports a press, and only a press that started this
        // frame counts.
        if (boton == null || !boton.gameObject.activeInHierarchy || !EntradaPuntero.PulsadoEsteFrame) return false;
        // A null camera treats the canvas as screen-space overlay. The local point is measured
        // from the button's pivot.
        return RectTransformUtility.ScreenPointToLocalPointInRectangle(boton,
                EntradaPuntero.Posicion, null, out Vector2 local)
            && Mathf.Abs(local.x) < 52f && Mathf.Abs(local.y) < 52f;
    }
}
