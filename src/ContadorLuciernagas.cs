using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marcador de luciérnagas recogidas en el nivel (arriba a la izquierda) y
/// de flores abiertas (arriba a la derecha). Monta su propio Canvas por
/// código si no lo tiene.
/// </summary>
public class ContadorLuciernagas : MonoBehaviour
{
    [Tooltip("Sprite del icono de luciérnaga (un fotograma de Lumi).")]
    public Sprite icono;
    [Tooltip("Sprite del icono de flor menor (un fotograma de la Flor).")]
    public Sprite iconoFlor;
    [Tooltip("Mostrar el contador de luciérnagas (izquierda). En los niveles 59-69 solo va el de flores (7-dic).")]
    public bool mostrarLuciernagas = true;

    [Tooltip("Sprite de la placa de contraste tras los contadores (Glow.png teñido de oscuro).")]
    public Sprite spritePlaca;

    private Text _textoLuci;
    private Text _textoFlores;
    private Cristal[] _flores;
    private int _totalLuci;
    private string _prefijo;

    /// <summary>Monta el Canvas y el texto por código.
    /// Idempotente — si ya está montado, no hace nada.</summary>
    public void ConstruirUI()
    {
        // The canvas is found in three ways: on this object, as a child named CanvasContador, or
        // newly created. This keeps repeated calls from stacking canvases.
        GameObject canvasObj;
        if (GetComponent<Canvas>() != null)
        {
            canvasObj = gameObject;
        }
        else
        {
            var existente = transform.Find("CanvasContador");
            if (existente != null)
            {
                canvasObj = existente.gameObject;
            }
            else
            {
                canvasObj = new GameObject("CanvasContador", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
                canvasObj.transform.SetParent(transform, false);
                canvasObj.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                var scaler = canvasObj.GetComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // All the anchored positions and sizes below are in units of this 1920×1080
                // reference.
                scaler.referenceResolution = new Vector2(1920, 1080);
            }
        }
        // Existence must be read before the Obtener calls create these children, or the safe-zone
        // registration below would never happen.
        bool yaLuci = canvasObj.transform.Find("Icono") != null;
        bool yaLuciTexto = canvasObj.transform.Find("Texto") != null;
        bool yaFlor = canvasObj.transform.Find("IconoFlor") != null;
        bool yaFlorTexto = canvasObj.transform.Find("TextoFlores") != null;

        // Placas de contraste tras los contadores: el marcador flotaba sobre
        // el escenario y se perdía. Una placa suave detrás de cada lado,
        // antes que los iconos. La de luciérnagas solo si se muestra su
        // contador.
        if (mostrarLuciernagas) ObtenerPlaca(canvasObj.transform, "PlacaLuci",
            new Vector2(0, 1), new Vector2(160, -64));
        // Each plate is moved to first sibling when created, so both end up behind every icon and
        // text.
        ObtenerPlaca(canvasObj.transform, "PlacaFlores", new Vector2(1, 1), new Vector2(-160, -64));

        if (mostrarLuciernagas)
        {
            ObtenerImagen(canvasObj.transform, "Icono", new Vector2(0, 1), new Vector2(70, -64), icono, new Color(1f, 0.92f, 0.6f));
            // The icon sits at x=70 and the 220-wide text is centred at 222, so the text spans
            // about 112 to 332.
            _textoLuci = ObtenerTexto(canvasObj.transform, "Texto", new Vector2(0, 1), new Vector2(222, -64), TextAnchor.MiddleLeft);
        }
        ObtenerImagen(canvasObj.transform, "IconoFlor", new Vector2(1, 1), new Vector2(-70, -64), iconoFlor, new Color(1f, 0.82f, 0.45f));
        _textoFlores = ObtenerTexto(canvasObj.transform, "TextoFlores", new Vector2(1, 1), new Vector2(-222, -64), TextAnchor.MiddleRight);

        // Solo los elementos recién creados se registran en la zona segura.
        if (mostrarLuciernagas && !yaLuci) ZonaSegura.Meter(BuscarRect(canvasObj.transform, "Icono"));
        if (mostrarLuciernagas && !yaLuciTexto) ZonaSegura.Meter(BuscarRect(canvasObj.transform, "Texto"));
        if (!yaFlor) ZonaSegura.Meter(BuscarRect(canvasObj.transform, "IconoFlor"));
        if (!yaFlorTexto) ZonaSegura.Meter(BuscarRect(canvasObj.transform, "TextoFlores"));
    }

    private static RectTransform BuscarRect(Transform padre, string nombre)
    {
        var t = padre.Find(nombre);
        return t != null ? t as RectTransform : null;
    }

    /// <summary>Placa de contraste: un Image con el Glow suave (radial,
    /// opacidad baja) — oscurece lo de detrás sin ser un recuadro opaco.
    /// Va como PRIMER hijo (debajo de iconos y textos).</summary>
    private Image ObtenerPlaca(Transform padre, string nombre, Vector2 ancla, Vector2 pos)
    {
        var t = padre.Find(nombre);
        GameObject go;
        // An existing plate is reused as it is; its sprite and colour are not reapplied.
        if (t != null) go = t.gameObject;
        else
        {
            go = new GameObject(nombre, typeof(Image));
            go.transform.SetParent(padre, false);
            go.transform.SetAsFirstSibling();
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = ancla;
            rt.anchorMax = ancla;
            rt.anchoredPosition = pos;
            rt.sizeDelta = new Vector2(380f, 135f);
            var img = go.GetComponent<Image>();
            img.sprite = spritePlaca;
            img.color = new Color(0.010f, 0.015f, 0.050f, 0.55f);
        }
        return go.GetComponent<Image>();
    }

    private Image ObtenerImagen(Transform padre, string nombre, Vector2 ancla, Vector2 pos, Sprite sprite, Color color)
    {
        var t = padre.Find(nombre);
        // Existing elements are returned untouched, so a new icon or colour in the Inspector does
        // not reach an already-built UI.
        if (t != null) return t.GetComponent<Image>();
        var go = new GameObject(nombre, typeof(Image));
        go.transform.SetParent(padre, false);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = ancla;
        rt.anchorMax = ancla;
        rt.anchoredPosition = pos;
        rt.sizeDelta = new Vector2(56, 56);
        var img = go.GetComponent<Image>();
        img.sprite = sprite;
        img.color = color;
        img.preserveAspect = true;
        return img;
    }

    private Text ObtenerTexto(Transform padre, string nombre, Vector2 ancla, Vector2 pos, TextAnchor alineacion)
    {
        var t = padre.Find(nombre);
        if (t != null) return t.GetComponent<Text>();
        var go = new GameObject(nombre, typeof(Text));
        go.transform.SetParent(padre, false);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = ancla;
        rt.anchorMax = ancla;
        rt.anchoredPosition = pos;
        rt.sizeDelta = new Vector2(220, 70);
        var txt = go.GetComponent<Text>();
        TipografiaLumi.Aplicar(txt);
        txt.fontSize = 46;
        txt.fontStyle = FontStyle.Bold;   // se lee aunque haya un árbol detrás
        txt.color = new Color(0.96f, 0.95f, 1f, 1f);
        txt.alignment = alineacion;
        // This placeholder is replaced by the first Refrescar in Start.
        txt.text = "0/0";
        var outline = go.AddComponent<Outline>();
        outline.effectColor = new Color(0f, 0.01f, 0.06f, 0.9f);
        outline.effectDistance = new Vector2(2f, -2f);
        return txt;
    }

    private void Start()
    {
        // The celebration uses the same scene name to count its dancers.
        _prefijo = gameObject.scene.name;

        // Total = las ya guardadas con el prefijo de este nivel más las que
        // siguen en la escena sin recoger.
        int dentro = 0;
        var todas = Object.FindObjectsByType<LuciernagaEscondida>(FindObjectsSortMode.None);
        foreach (var l in todas)
            if (!SistemaGuardado.LuciernagaRecogida(l.ClaveGuardado)) dentro++;
        _totalLuci = SistemaGuardado.LuciernagasConPrefijo(_prefijo) + dentro;
        var flores = new System.Collections.Generic.List<Cristal>();
        // Only crystals marked cuentaParaElNivel enter the flower total.
        foreach (var c in Object.FindObjectsByType<Cristal>(FindObjectsSortMode.None))
            if (c.cuentaParaElNivel) flores.Add(c);
        _flores = flores.ToArray();

        ConstruirUI();
        Refrescar();
    }

    private void Update()
    {
        // The texts are rebuilt every frame, so counts show without any event.
        Refrescar();
    }

    private void Refrescar()
    {
        if (_textoLuci != null)
            _textoLuci.text = SistemaGuardado.LuciernagasConPrefijo(_prefijo).ToString() + "/" + _totalLuci.ToString();
        // When FlorHija instances exist, their counts take precedence over the crystal list.
        if (_textoFlores != null && FlorHija.Cuantas > 0)
            _textoFlores.text = FlorHija.Abiertas.ToString() + "/" + FlorHija.Cuantas.ToString();
        else if (_textoFlores != null && _flores != null)
        {
            int abiertas = 0;
            for (int i = 0; i < _flores.Length; i++)
                if (_flores[i] != null && _flores[i].Estado != EstadoCristal.Dormido) abiertas++;
            _textoFlores.text = abiertas.ToString() + "/" + _flores.Length.ToString();
        }
    }
}
