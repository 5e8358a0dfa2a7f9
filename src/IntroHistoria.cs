using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// La historia del juego antes de jugar. Si en StreamingAssets está la
/// película (narrada o muda con subtítulos), se reproduce esa; si no está
/// o falla, se enseñan las láminas dibujadas con su texto, una tras otra
/// con fundidos, y se pasa de una a otra con Aceptar o un toque.
/// SALTAR (o cancelar) la cierra en cualquier momento.
/// El final de la partida usa la misma pantalla para su propia película.
/// </summary>
public class IntroHistoria : MonoBehaviour
{
    public static IntroHistoria Instancia { get; private set; }
    public static bool Abierta => Instancia != null;
    // hay película de la intro, narrada o muda
    public static bool HayPelicula =>
        File.Exists(Path.Combine(Application.streamingAssetsPath, ArchivoNarrado))
        || File.Exists(Path.Combine(Application.streamingAssetsPath, ArchivoVideo));

    // la película del desenlace y su tabla de subtítulos
    private const string ArchivoFinal = "FinalMovie_narrador.mp4";
    private const string TablaFinal = "Final/FinalMovie_subtitulos";
    private static bool _siguienteEsFinal;
    private static System.Action _siguienteAlTerminar;
    private bool _esFinal;

    public static bool HayPeliculaFinal =>
        File.Exists(Path.Combine(Application.streamingAssetsPath, ArchivoFinal));

    /// <summary>El final de la partida reproduce su propia película antes de
    /// contarse —el trozo de dibujos no hace falta— y, al terminar, llama al
    /// cierre del final.</summary>
    public static void MostrarFinal(System.Action alTerminar)
    {
        // When a screen is already open the request is dropped. The flag is not set, so it cannot
        // leak into the next opening, and this call's callback is never invoked.
        if (Instancia != null) return;
        _siguienteEsFinal = true;
        Mostrar(alTerminar);
    }

    /// <summary>Abre la historia (si no está ya abierta) y, al cerrarse,
    /// llama a alTerminar.</summary>
    public static void Mostrar(System.Action alTerminar)
    {
        if (Instancia != null) return;
        var obj = new GameObject("IntroHistoria");
        // Awake runs inside AddComponent, and the ending with no movie closes right there. So
        // anything Awake needs has to be set beforehand, which is why the final-movie request and
        // the callback travel in static fields.
        _siguienteAlTerminar = alTerminar;
        obj.AddComponent<IntroHistoria>();
    }

    private bool _estiloPelicula;
    private const string TablaNarrado = "Intro/IntroMovie_narrador_subtitulos";

    public const int Laminas = 10;
    // el título del juego sale en la última lámina
    private const int LaminaDelTitulo = 10;
    private const float DuracionFundido = 0.55f;
    private const float ZoomLento = 0.05f;
    // el zoom lento dura lo que se tarda en leer la lámina
    private const float DuracionZoom = 16f;
    private const float Deriva = 26f;

    /// <summary>Nada más abrir se mira si la película existe y se reproduce;
    /// si no, arranca la lámina 1 como siempre.</summary>
    private void Awake()
    {
        Instancia = this;
        // Consume and clear the static fields, so a later Mostrar opens the intro and not the
        // ending again, and does not call this callback.
        _esFinal = _siguienteEsFinal;
        _siguienteEsFinal = false;
        _alTerminar = _siguienteAlTerminar;
        _siguienteAlTerminar = null;
        // el final va siempre en estilo película; la intro, solo si está la
        // película narrada
        _estiloPelicula = _esFinal || File.Exists(Path.Combine(Application.streamingAssetsPath, ArchivoNarrado));
        Construir();
        // The Joy-Con is blocked while the screen is open and released in both Terminar and
        // OnDestroy.
        EntradaJoyCon.Bloqueada = true;
        // Video mode starts before the player is ready; Update waits for prepareCompleted or the
        // 20 s limit.
        _modoVideo = IniciarVideo();
        if (!_modoVideo) ArrancarLaminas();
    }

    /// <summary>Las diapositivas dibujadas, cuando no hay película.</summary>
    private void ArrancarLaminas()
    {
        // el final no tiene láminas: sin su película se cierra
        if (_esFinal) { Terminar(); return; }
        _modoVideo = false;
        _pie.gameObject.SetActive(true);
        // Movie mode may have left the panel alpha and the title alphas part-way through a fade,
        // so they are reset before the slides start.
        _grupoPanel.alpha = 1f;
        _titulo.color = ColorTitulo;
        _subtitulo.color = ColorSubtitulo;
        _indice = 0;
        _fase = 1;   // fundido hacia negro
        // Starting the fade-to-black already complete means the first Update reaches full black at
        // once and loads slide 1 (_indice 0 becomes 1). It then fades in from black.
        _tFundido = DuracionFundido;
        _telon.color = Color.black;   // el fundido empieza a enseñar la 01
    }

    private void OnDestroy()
    {
        LiberarVideo();
        // Instancia and the Joy-Con block are cleared only if they still belong to this object.
        if (Instancia == this)
        {
            Instancia = null;
            EntradaJoyCon.Bloqueada = false;
        }
        // la lámina en pantalla vive en Resources: al irse, su memoria suelta
        if (_spriteActual != null) Resources.UnloadAsset(_spriteActual.texture);
    }

    /// <summary>La película desde StreamingAssets (la del final, la narrada o
    /// la muda), con su tabla de subtítulos en Resources. Devuelve false si
    /// no está la película o su tabla.</summary>
    private bool IniciarVideo()
    {
        // dos formas: la película narrada (con su guion de letra grande) o la
        // muda de siempre con subtítulos. Si no hay ninguna, las láminas.
        string ruta = Path.Combine(Application.streamingAssetsPath,
                                   _esFinal ? ArchivoFinal : ArchivoNarrado);
        if (_esFinal)
        {
            // el desenlace siempre es cine: su película, su guion y sus subtítulos
            if (!File.Exists(ruta)) return false;
            var tablaFinal = Resources.Load<TextAsset>(TablaFinal);
            if (tablaFinal == null) return false;
            _tabla = JsonUtility.FromJson<TablaPelicula>(tablaFinal.text);
            if (_tabla == null || _tabla.subtitulos == null) return false;
        }
        else if (File.Exists(ruta))
        {
            var tablaN = Resources.Load<TextAsset>(TablaNarrado);
            _tabla = tablaN != null ? JsonUtility.FromJson<TablaPelicula>(tablaN.text) : null;
            // The narrated movie plays even without a readable subtitle table; an empty array
            // simply shows no subtitles. The silent movie below needs its table, or the slides are
            // used.
            if (_tabla == null || _tabla.subtitulos == null)
                _tabla = new TablaPelicula { titulo = null, subtitulos = new CuerdaSub[0] };
        }
        else
        {
            ruta = Path.Combine(Application.streamingAssetsPath, ArchivoVideo);
            if (!File.Exists(ruta)) return false;
            var tablaMuda = Resources.Load<TextAsset>(TablaSubtitulos);
            if (tablaMuda == null) return false;
            _tabla = JsonUtility.FromJson<TablaPelicula>(tablaMuda.text);
            if (_tabla == null || _tabla.subtitulos == null) return false;
        }

        // la película a 1280x720: basta para la pantalla
        _rt = new RenderTexture(1280, 720, 0);
        _imgVideo.texture = _rt;

        _video = gameObject.AddComponent<VideoPlayer>();
        _video.playOnAwake = false;
        _video.source = VideoSource.Url;
        _video.url = ruta;
        _video.isLooping = false;
        // The movie clock uses unscaled time, so it keeps playing when Time.timeScale is zero.
        _video.timeUpdateMode = VideoTimeUpdateMode.UnscaledGameTime; // pausa al vuelo
        _video.renderMode = VideoRenderMode.RenderTexture;
        _video.targetTexture = _rt;
        _video.audioOutputMode = VideoAudioOutputMode.Direct;
        _video.prepareCompleted += _ =>
        {
            // This handler can still fire after LiberarVideo has destroyed the player (error or
            // timeout fallback). In that case it does nothing.
            if (_video == null) return;
            _videoListo = true;
            _imgVideo.enabled = true;
            // mientras suena la película, el resto del audio del juego calla
            AudioListener.pause = true;
            _video.Play();
        };
        // With looping off, reaching the end of the movie closes the screen.
        _video.loopPointReached += _ => Terminar();
        _video.errorReceived += (_, msg) =>
        {
            Debug.LogWarning("[IntroHistoria] " + msg + ": se enseñan las láminas");
            LiberarVideo();
            // For the ending, ArrancarLaminas closes the screen, because the ending has no slides.
            ArrancarLaminas();
        };
        _video.Prepare();

        // The curtain is cleared and the panel hidden until the first subtitle time is reached.
        _telon.color = Color.clear;   // el vídeo en lugar de las láminas
        _panel.SetActive(false);
        _pie.gameObject.SetActive(false);
        return true;
    }

    /// <summary>Suelta la película y su textura y devuelve el audio del
    /// juego.</summary>
    private void LiberarVideo()
    {
        if (_rt != null) { _rt.Release(); Destroy(_rt); _rt = null; }
        if (_video != null) { _video.Stop(); Destroy(_video); _video = null; }
        if (_imgVideo != null) _imgVideo.enabled = false;
        _modoVideo = false;
        _videoListo = false;
        AudioListener.pause = false;   // nunca se deja el audio parado
    }

    /// <summary>Cada frame: cerrar si se pide, esperar o seguir la película,
    /// o el zoom lento y los fundidos entre láminas.</summary>
    private void Update()
    {
        if (_cerrando) return;
        // Unscaled time keeps the fades and zoom running when Time.timeScale is zero.
        float dt = Time.unscaledDeltaTime;   // corre aunque no avance el juego
        if (CerrarPedido()) { Terminar(); return; }
        if (_modoVideo)
        {
            if (!_videoListo)
            {
                // Each frame adds at most 0.1 s, so one long stall cannot use up the 20 s wait.
                // Only about 200 frames' worth of capped time triggers the fallback.
                _tEspera += Mathf.Min(dt, 0.1f);
                if (_tEspera > 20f)
                {
                    Debug.LogWarning("[IntroHistoria] la película no se preparó en 20 s: se enseñan las láminas");
                    LiberarVideo();
                    ArrancarLaminas();
                }
                return;
            }
            ActualizarVideo();
            return;
        }
        // Input advances only while a slide is fully shown (phase 0). Presses during either fade
        // are ignored.
        if (_fase == 0 && (PasarPedido() || EntradaPuntero.PulsadoEsteFrame)) Siguiente();
        _tLamina += dt;
        // Worked example over 16 s: the smoothstep t goes 0 to 1, the scale goes 1.00 to 1.05, and
        // x drifts from -13 to +13 on even slides (26 × (t − 0.5)). Odd slides drift the opposite
        // way.
        float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_tLamina / DuracionZoom));
        float dir = (_indice % 2 == 0) ? 1f : -1f;   // deriva alternada
        _rLamina.localScale = Vector3.one * (1f + ZoomLento * t);
        _rLamina.anchoredPosition = new Vector2(dir * Deriva * (t - 0.5f), 0f);
        if (_fase == 1)
        {
            _tFundido += dt;
            float opaco = Mathf.Clamp01(_tFundido / DuracionFundido);
            _telon.color = new Color(0f, 0f, 0f, opaco);
            if (opaco >= 1f)
            {
                // _indice runs 1..Laminas. After the last slide, the black fade closes the screen
                // instead of loading slide 11.
                if (_indice >= Laminas) Terminar();   // era la última lámina
                else { Cargar(_indice + 1); _fase = 2; _tFundido = 0f; }
            }
        }
        else if (_fase == 2)
        {
            _tFundido += dt;
            float opaco = 1f - Mathf.Clamp01(_tFundido / DuracionFundido);
            _telon.color = new Color(0f, 0f, 0f, opaco);
            if (opaco <= 0f) _fase = 0;   // a leer la diapositiva nueva
        }
    }

    private void Siguiente()
    {
        GestorAudio.Seleccionar();
        _fase = 1;
        _tFundido = 0f;
    }

    private void Terminar()
    {
        // The close can be requested twice in one frame, so _cerrando makes it run once and also
        // stops Update for the rest of this object's life.
        if (_cerrando) return;   // un botón y la terminación de la película a la vez
        _cerrando = true;
        AudioListener.pause = false;
        GestorAudio.Confirmar();
        // The callback is copied before Destroy. Destroy only takes effect at the end of the
        // frame, so the Joy-Con block is lifted here rather than waiting for OnDestroy. Then the
        // callback runs.
        var alTerminar = _alTerminar;
        Destroy(gameObject);
        EntradaJoyCon.Bloqueada = false;
        alTerminar?.Invoke();
    }

    /// <summary>Cerrar: botón SALTAR, B del Joy-Con, cancelar del mando,
    /// B o Escape del teclado.</summary>
    private bool CerrarPedido()
    {
        if (UiBotonVolver.Pulsado(_botonSaltar)) return true;
        var joy = EntradaJoyCon.Instancia;
        if (joy != null && joy.BotonBJoyCon) return true;
        var pad = Gamepad.current;
        if (pad != null && BotonesMando.Cancelar(pad).wasPressedThisFrame) return true;
        var teclado = Keyboard.current;
        if (teclado != null && (teclado.bKey.wasPressedThisFrame || teclado.escapeKey.wasPressedThisFrame)) return true;
        return false;
    }

    /// <summary>Paso a paso entre diapositivas: Aceptar del mando, Enter,
    /// Espacio o la flecha derecha; el toque en pantalla lo mira Update por
    /// su cuenta.</summary>
    private bool PasarPedido()
    {
        var pad = Gamepad.current;
        if (pad != null && BotonesMando.Aceptar(pad).wasPressedThisFrame) return true;
        var teclado = Keyboard.current;
        if (teclado != null && (teclado.enterKey.wasPressedThisFrame
                || teclado.spaceKey.wasPressedThisFrame
                || teclado.rightArrowKey.wasPressedThisFrame)) return true;
        return false;
    }

    private void Cargar(int n)
    {
        _indice = n;
        _tLamina = 0f;
        var anterior = _spriteActual;
        // Slide n loads from "Intro/Intro" plus two digits, e.g. n = 3 gives "Intro/Intro03". A
        // missing sprite disables the image so no white box shows.
        _spriteActual = Resources.Load<Sprite>("Intro/Intro" + n.ToString("00"));
        _lamina.sprite = _spriteActual;
        _lamina.enabled = _spriteActual != null;
        // The previous texture is unloaded only when it differs from the one now on screen.
        if (anterior != null && anterior != _spriteActual)
            Resources.UnloadAsset(anterior.texture);
        // la historia de la diapositiva; sin traducción, el panel no sale
        string texto = Localizacion.T("intro_" + n).Trim();
        // A result that is empty or equal to the key is treated as untranslated.
        bool hay = texto.Length > 0 && texto != "intro_" + n;
        _panel.SetActive(hay);
        _cuerpo.text = texto;   // sin truncar: el panel crece con el texto
        _titulo.gameObject.SetActive(n == LaminaDelTitulo);
        _subtitulo.gameObject.SetActive(n == LaminaDelTitulo);
        // For example "3 / 10" followed by the A button sprite.
        _pie.text = n + " / " + Laminas + "   <sprite name=\"A\">";
    }

    private void Construir()
    {
        _canvas = new GameObject("CanvasIntroHistoria");
        _canvas.transform.SetParent(transform, false);
        var canvas = _canvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 700;   // por encima del resto de la interfaz
        var scaler = _canvas.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        _canvas.AddComponent<GraphicRaycaster>();

        var telon = Imagen(_canvas.transform, "Fondo", Color.black);   // telón de carga y base
        ASangre(telon.rectTransform);
        // As a full-screen raycast target on a canvas with sorting order 700, it keeps clicks from
        // reaching interface underneath.
        telon.raycastTarget = true;   // toda la pantalla es del pase a la siguiente

        _lamina = Imagen(_canvas.transform, "Lamina", Color.white);    // el sprite se pone al cargar
        _rLamina = _lamina.rectTransform;
        ASangre(_rLamina);
        _lamina.preserveAspect = true;   // la foto no se aplasta
        _lamina.raycastTarget = false;

        // sin preserveAspect: la película ya se reproduce al ratio de pantalla
        var objVideo = new GameObject("Pelicula", typeof(RawImage));
        objVideo.transform.SetParent(_canvas.transform, false);
        _imgVideo = objVideo.GetComponent<RawImage>();
        ASangre(_imgVideo.rectTransform);
        _imgVideo.raycastTarget = false;
        _imgVideo.enabled = false;

        _titulo = Texto(_canvas.transform, "Titulo", "A Light for Lumi", 88f,
            new Vector2(0.5f, 1f), new Vector2(0f, -150f), new Vector2(1600f, 110f),
            TextAlignmentOptions.Center, ColorTitulo);
        _subtitulo = Texto(_canvas.transform, "Subtitulo", "Where the Dragonflies Sleep", 34f,
            new Vector2(0.5f, 1f), new Vector2(0f, -232f), new Vector2(1400f, 50f),
            TextAlignmentOptions.Center, ColorSubtitulo);
        _titulo.gameObject.SetActive(false);
        _subtitulo.gameObject.SetActive(false);

        // La historia se lee abajo, sobre la foto, en un panel casi opaco.
        _panel = new GameObject("Panel", typeof(Image));
        _panel.transform.SetParent(_canvas.transform, false);
        var panelRect = _panel.GetComponent<RectTransform>();
        panelRect.anchorMin = panelRect.anchorMax = new Vector2(0.5f, 0f);
        panelRect.pivot = new Vector2(0.5f, 0f);
        panelRect.anchoredPosition = new Vector2(0f, 120f);
        // The height is overwritten by the ContentSizeFitter from the text's preferred height.
        panelRect.sizeDelta = new Vector2(1400f, 120f);   // el alto lo dice el texto
        var fondoPanel = _panel.GetComponent<Image>();
        fondoPanel.sprite = Resources.Load<Sprite>("PanelRedondeado");
        fondoPanel.type = Image.Type.Sliced;
        fondoPanel.color = new Color(0.03f, 0.04f, 0.10f, 0.78f);
        fondoPanel.raycastTarget = false;    // el toque lo ve el telón de atrás
        _grupoPanel = _panel.AddComponent<CanvasGroup>();   // el fundido en la película
        var cajaCuerpo = _panel.AddComponent<VerticalLayoutGroup>();
        cajaCuerpo.padding = new RectOffset(48, 48, 26, 26);
        cajaCuerpo.childAlignment = TextAnchor.MiddleCenter;
        cajaCuerpo.childControlWidth = cajaCuerpo.childControlHeight = true;
        cajaCuerpo.childForceExpandWidth = cajaCuerpo.childForceExpandHeight = false;
        var encajeCuerpo = _panel.AddComponent<ContentSizeFitter>();
        encajeCuerpo.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        encajeCuerpo.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        // el texto de la historia, centrado en el panel
        _cuerpo = Texto(_panel.transform, "Cuerpo", "", 29f,
            new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1304f, 60f),
            TextAlignmentOptions.Center, ColorCuerpo);
        _cuerpo.lineSpacing = 10f;          // aire entre versos
        _cuerpo.paragraphSpacing = 18f;
        if (_estiloPelicula)
        {
            // estilo película: letra grande, sin caja, más abajo y con contorno
            // oscuro para que se lea sobre las imágenes
            fondoPanel.color = Color.clear;
            cajaCuerpo.padding = new RectOffset(0, 0, 0, 0);
            panelRect.anchoredPosition = new Vector2(0f, 70f);
            panelRect.sizeDelta = new Vector2(1620f, 120f);
            _cuerpo.fontSize = 60f;
            _cuerpo.color = new Color(0.9843137f, 0.9647059f, 0.9098039f);
            _cuerpo.lineSpacing = 0f;
            // el contorno y la sombra los da el material de la propia fuente
            var matCuerpo = _cuerpo.fontMaterial;
            matCuerpo.SetFloat(ShaderUtilities.ID_FaceDilate, 0.18f);
            matCuerpo.EnableKeyword("OUTLINE_ON");
            matCuerpo.SetColor(ShaderUtilities.ID_OutlineColor, new Color(0.02f, 0.02f, 0.08f, 0.95f));
            matCuerpo.SetFloat(ShaderUtilities.ID_OutlineWidth, 0.16f);
            // The underlay is set only when the font's shader has that property.
            if (matCuerpo.HasProperty(ShaderUtilities.ID_UnderlayColor))
                matCuerpo.SetColor(ShaderUtilities.ID_UnderlayColor, new Color(0f, 0f, 0.08f, 0.85f));
            _cuerpo.rectTransform.sizeDelta = new Vector2(1620f, 60f);
        }

        _pie = Texto(_canvas.transform, "Pie", "", 26f,
            new Vector2(0.5f, 0f), new Vector2(0f, 74f), new Vector2(1400f, 40f),
            TextAlignmentOptions.Center, new Color(0.82f, 0.84f, 0.95f, 0.8f));

        // Added after the slide, movie, titles, panel and footer, so the fade covers all of them.
        // It comes before the skip button, so the button stays visible over black.
        _telon = Imagen(_canvas.transform, "TelonFundido", Color.black);
        ASangre(_telon.rectTransform);
        _telon.raycastTarget = false;

        // botón para saltar la historia en cualquier momento
        _botonSaltar = UiBotonVolver.Construir(_canvas.transform, "BotonB", "BotonB", "saltar_pelicula");
        _botonSaltar.sizeDelta = new Vector2(72f, 72f);
        _botonSaltar.GetComponent<Image>().color = Color.white;
        var etiqSaltar = _botonSaltar.Find("Etiqueta");
        if (etiqSaltar != null)
        {
            var txSaltar = etiqSaltar.GetComponent<Text>();
            txSaltar.text = "Skip movie\nSaltar película\nFilm überspringen";   // en los tres idiomas
            txSaltar.fontSize = 24;
            txSaltar.lineSpacing = 0.95f;
            txSaltar.verticalOverflow = VerticalWrapMode.Overflow;
            txSaltar.color = new Color(1f, 0.97f, 0.9f, 0.95f);
            ((RectTransform)etiqSaltar).sizeDelta = new Vector2(320f, 96f);
        }
        // Keeps the panel, footer and titles inside the screen's safe area.
        ZonaSegura.Meter(panelRect);
        ZonaSegura.Meter(_pie.rectTransform);     // zona segura
        ZonaSegura.Meter(_titulo.rectTransform);
        ZonaSegura.Meter(_subtitulo.rectTransform);
    }

    private static void ASangre(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
    }

    private static Image Imagen(Transform padre, string nombre, Color color)
    {
        var obj = new GameObject(nombre, typeof(Image));
        obj.transform.SetParent(padre, false);
        var img = obj.GetComponent<Image>();
        img.color = color;
        return img;
    }

    private static TMP_Text Texto(Transform padre, string nombre, string contenido,
        float tamano, Vector2 ancla, Vector2 desplazamiento, Vector2 medida,
        TextAlignmentOptions alineacion, Color color)
    {
        var obj = new GameObject(nombre, typeof(TextMeshProUGUI));
        obj.transform.SetParent(padre, false);
        TMP_Text txt = obj.GetComponent<TMP_Text>();
        TipografiaLumi.Aplicar(txt);
        txt.text = contenido;
        txt.fontSize = tamano;
        txt.color = color;
        txt.alignment = alineacion;
        txt.textWrappingMode = TextWrappingModes.Normal;
        txt.raycastTarget = false;
        var rect = obj.GetComponent<RectTransform>();
        rect.anchorMin = rect.anchorMax = ancla;
        rect.sizeDelta = medida;
        rect.anchoredPosition = desplazamiento;
        return txt;
    }

    [System.Serializable]
    private class CuerdaSub
    {
        public string clave;
        public float inicio;
        public float fin;
    }

    [System.Serializable]
    private class TituloPelicula
    {
        public float inicio;
    }

    [System.Serializable]
    private class TablaPelicula
    {
        public TituloPelicula titulo;
        public CuerdaSub[] subtitulos;
    }

    /// <summary>Al ritmo del reloj de la propia película: subtítulos con su
    /// fundido y la marca "A Light for Lumi".</summary>
    private void ActualizarVideo()
    {
        if (!_videoListo || _video == null) return;
        float t = (float)_video.time;

        // cuerda en pantalla (con su fundido corto) o ninguna
        int cuerda = -1;
        // Subtitles are active over [inicio, fin). If entries overlap, the first one in the table
        // wins.
        for (int i = 0; i < _tabla.subtitulos.Length; i++)
        {
            if (t >= _tabla.subtitulos[i].inicio && t < _tabla.subtitulos[i].fin)
            {
                cuerda = i;
                break;
            }
        }
        // The text and localization lookup are redone only when the active subtitle changes, not
        // every frame.
        if (cuerda != _subActual)
        {
            _subActual = cuerda;
            if (cuerda >= 0)
            {
                string s = Localizacion.T(_tabla.subtitulos[cuerda].clave).Trim();
                _cuerpo.text = s;
                _panel.SetActive(s.Length > 0 && s != _tabla.subtitulos[cuerda].clave);
            }
            else _panel.SetActive(false);
        }
        if (_subActual >= 0)
        {
            var s = _tabla.subtitulos[_subActual];
            // Worked example with inicio 10, fin 14 and a 0.5 s fade: alpha is 0.5 at t = 10.25, 1
            // from 10.5 to 13.5, and 0.2 at 13.9.
            _grupoPanel.alpha = Mathf.Clamp01(Mathf.Min(t - s.inicio, s.fin - t) / FundidoTexto);
        }

        // marca del juego: aparece fundida y ya no se va
        bool marca = _tabla.titulo != null && t >= _tabla.titulo.inicio;
        if (_titulo.gameObject.activeSelf != marca)
        {
            _titulo.gameObject.SetActive(marca);
            _subtitulo.gameObject.SetActive(marca);
        }
        if (marca)
        {
            // The title fades in over 1.2 s. The subtitle peaks at 0.9, so at inicio + 0.6 the
            // title is at 0.5 and the subtitle at 0.45.
            float f = Mathf.Clamp01((t - _tabla.titulo.inicio) / 1.2f);
            Color c = _titulo.color; c.a = f; _titulo.color = c;
            c = _subtitulo.color; c.a = f * 0.9f; _subtitulo.color = c;
        }
    }
    private const string ArchivoNarrado = "IntroMovie_narrador.mp4";
    private const string ArchivoVideo = "IntroMovie_sin.mp4";
    private const string TablaSubtitulos = "Intro/IntroMovie_subtitulos";

    /// <summary>Segundos del fundido de entrada y salida de cada
    /// subtítulo.</summary>
    private const float FundidoTexto = 0.5f;

    private bool _modoVideo;
    private bool _videoListo;
    private VideoPlayer _video;
    private RenderTexture _rt;
    private RawImage _imgVideo;
    private TablaPelicula _tabla;
    private float _tEspera;
    private int _subActual = -1;
    private CanvasGroup _grupoPanel;
    private System.Action _alTerminar;
    private static readonly Color ColorTitulo = new Color(1f, 0.95f, 0.82f);
    private static readonly Color ColorSubtitulo = new Color(0.82f, 0.86f, 1f, 0.9f);
    private static readonly Color ColorCuerpo = new Color(0.92f, 0.91f, 0.98f);
    private RectTransform _botonSaltar;
    private GameObject _canvas;
    private Image _lamina;
    private Image _telon;
    private RectTransform _rLamina;
    private GameObject _panel;
    private TMP_Text _cuerpo;
    private TMP_Text _pie;
    private TMP_Text _titulo;
    private TMP_Text _subtitulo;
    private Sprite _spriteActual;
    private int _indice;
    private int _fase;
    private float _tFundido;
    private float _tLamina;
    private bool _cerrando;
}
