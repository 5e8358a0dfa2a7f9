/*
 * Shows a full-screen how-to-play panel, created on demand and kept as a single static instance,
 * with a controller tab and a Joy-Con tab whose localized text is split into pages that fit the
 * body box. Mostrar adds the component, whose Awake builds the canvas, one shared 3D studio and
 * four animations, sets EntradaJoyCon.Bloqueada and opens the controller tab. Each frame Update
 * checks in order for a close request, a tab change under a repeat lock, a page turn and a pointer
 * tap. Solapa re-paginates, tints the tab labels and enables only the chosen tab's animations.
 * Destroying the object clears Instancia and the input flag.
 */
using System.Text;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// COMO SE JUEGA LUMI.
///
/// - Izquierda/derecha (cruceta, stick o teclado) cambia de solapa.
/// - Aceptar, Enter o Espacio pasa página.
/// - Tocando una solapa se cambia; tocando en otro sitio, pasa página.
/// - Cancelar, la B del Joy-Con, B o Escape cierra.
/// </summary>
public class ComoSeJuegaLumi : MonoBehaviour
{
    /// <summary>
    /// Canvas units for the studio image; also passed to EstudioJoycon.Configurar so the image and
    /// the studio agree on size.
    /// </summary>
    private const int AnchoEstudio = 580;
    private const int AltoEstudio  = 620;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points to that object.
    /// </summary>
    public static ComoSeJuegaLumi Instancia { get; private set; }
    public static bool Abierta => Instancia != null;

    /// <summary>
    /// A call while the panel is open does nothing. AddComponent runs Awake immediately, so Awake
    /// has already set Instancia before this assignment.
    /// </summary>
    public static void Mostrar()
    {
        if (Instancia != null) return;
        var go = new GameObject("ComoSeJuega");
        Instancia = go.AddComponent<ComoSeJuegaLumi>();
    }

    private GameObject _canvas;
    private TMP_Text _cuerpo;
    private TMP_Text _rotuloMando;
    private TMP_Text _rotuloJoycon;
    private RectTransform _cajaMando;
    private RectTransform _cajaJoycon;
    private EstudioJoycon _estudio;
    private AnimacionPalanca _palancaIzq;
    private AnimacionPalanca _palancaDcha;
    private AnimacionJoycon3D _gestoIzq;
    private AnimacionJoycon3D _gestoDcha;
    private TMP_Text _pie;
    private bool _enMando = true;
    /// <summary>
    /// Seconds until another tab change is accepted; it keeps counting below zero, which only means
    /// unlocked.
    /// </summary>
    private float _bloqueoCambio;
    private string[] _paginas;
    private int _pagina;

    private void Awake()
    {
        Instancia = this;
        Construir();
        // Set after the UI exists and cleared in OnDestroy, so it stays raised for the panel's
        // whole lifetime.
        EntradaJoyCon.Bloqueada = true;
        // Must come after Construir, since it needs _cuerpo and the animations.
        Solapa(true);
    }

    private void OnDestroy()
    {
        // Stops a second, discarded instance from clearing the state of the live one.
        if (Instancia == this)
        {
            Instancia = null;
            EntradaJoyCon.Bloqueada = false;
        }
    }

    private void Update()
    {
        // Unscaled, so the lock still expires while the game is paused.
        _bloqueoCambio -= Time.unscaledDeltaTime;

        if (CerrarPedido())
        {
            GestorAudio.Confirmar();
            // Destroy takes effect at the end of the frame, so the return keeps the rest of Update
            // from acting on a closing panel.
            Destroy(gameObject);
            return;
        }

        int cambio = CambioDeSolapa();
        if (cambio != 0 && _bloqueoCambio <= 0f)
        {
            // Left (−1) means the controller tab and right (+1) the Joy-Con tab. Any held
            // direction renews the 0.28 s lock, even toward the tab already shown, so a quick
            // opposite press in that window is ignored.
            bool haciaMando = cambio < 0;
            if (haciaMando != _enMando)
            {
                Solapa(haciaMando);
                GestorAudio.Seleccionar();
            }
            _bloqueoCambio = 0.28f;
        }

        // Can also fire in the same frame as a tab change, turning the new tab's first page.
        if (PasarPedido()) PasarPagina();

        // A tap on the inactive tab's label switches tabs and returns without a page turn. A tap
        // on the active label or anywhere else turns the page.
        if (EntradaPuntero.PulsadoEsteFrame)
        {
            if (SobreLaCaja(_cajaMando) && !_enMando)
            {
                Solapa(true);
                GestorAudio.Seleccionar();
                return;
            }
            if (SobreLaCaja(_cajaJoycon) && _enMando)
            {
                Solapa(false);
                GestorAudio.Seleccionar();
                return;
            }
            PasarPagina();
        }
    }

    /// <summary>B del Joy-Con, cancelar del mando, B o Escape.</summary>
    private bool CerrarPedido()
    {
        // Any one source is enough: Joy-Con B, then gamepad cancel, then keyboard B or Escape.
        EntradaJoyCon jc = EntradaJoyCon.Instancia;
        if (jc != null && jc.BotonBJoyCon) return true;

        Gamepad mando = Gamepad.current;
        if (mando != null && BotonesMando.Cancelar(mando).wasPressedThisFrame) return true;

        Keyboard teclado = Keyboard.current;
        if (teclado != null && (teclado.bKey.wasPressedThisFrame ||
                                teclado.escapeKey.wasPressedThisFrame)) return true;
        return false;
    }

    /// <summary>Aceptar del mando, Enter o Espacio: pasa la página.</summary>
    private bool PasarPedido()
    {
        Gamepad mando = Gamepad.current;
        if (mando != null && BotonesMando.Aceptar(mando).wasPressedThisFrame) return true;

        Keyboard teclado = Keyboard.current;
        return teclado != null && (teclado.enterKey.wasPressedThisFrame ||
                                   teclado.spaceKey.wasPressedThisFrame);
    }

    /// <summary>
    /// Reads held state, not press events. The d-pad wins over the stick, and the stick over the
    /// keyboard. For example, stick x = −0.7 gives −1, while 0.5 is under the 0.6 dead zone and
    /// falls through to the keyboard.
    /// </summary>
    private int CambioDeSolapa()
    {
        Gamepad mando = Gamepad.current;
        if (mando != null)
        {
            if (mando.dpad.left.isPressed)  return -1;
            if (mando.dpad.right.isPressed) return 1;
            float ejeX = mando.leftStick.ReadValue().x;
            if (Mathf.Abs(ejeX) > 0.6f) return ejeX < 0f ? -1 : 1;
        }
        Keyboard teclado = Keyboard.current;
        if (teclado != null)
        {
            if (teclado.leftArrowKey.isPressed || teclado.aKey.isPressed)  return -1;
            if (teclado.rightArrowKey.isPressed || teclado.dKey.isPressed) return 1;
        }
        return 0;
    }

    private static bool SobreLaCaja(RectTransform caja)
    {
        if (caja == null) return false;
        // A null camera is what Unity expects for a Screen Space Overlay canvas, which is what
        // Construir creates.
        return RectTransformUtility.RectangleContainsScreenPoint(caja, EntradaPuntero.Posicion, null);
    }

    private void Solapa(bool mando)
    {
        _enMando = mando;
        // Pages are rebuilt on every tab switch, and the view always restarts at page one.
        _paginas = Paginar(Localizacion.T(mando ? "como_jugar_mando" : "como_jugar_joycon"));
        _pagina = 0;
        PintarPagina();
        Tintar(_rotuloMando,  mando);
        Tintar(_rotuloJoycon, !mando);

        // Enabling an AnimacionPalanca restarts its loop, and disabling it returns the stick to
        // rest.
        if (_palancaIzq != null) _palancaIzq.enabled = mando;
        if (_palancaDcha != null) _palancaDcha.enabled = mando;
        if (_gestoIzq != null) _gestoIzq.enabled = !mando;
        if (_gestoDcha != null) _gestoDcha.enabled = !mando;
    }

    /// <summary>
    /// Parte un texto en las páginas que caben en la caja. Se mete párrafo a
    /// párrafo y se abre página nueva cuando el siguiente ya no entra: así
    /// ninguna página se queda a medias ni se quita letra.
    /// </summary>
    private string[] Paginar(string texto)
    {
        // Uses the body box's size at call time, so the layout set in Construir, line and
        // paragraph spacing included, decides the page breaks.
        Rect caja = _cuerpo.rectTransform.rect;
        // Paragraphs are separated by a blank line; empty pieces are dropped.
        string[] parrafos = texto.Split(new[] { "\n\n" }, System.StringSplitOptions.RemoveEmptyEntries);

        var paginas = new List<string>();
        var actual = new StringBuilder();

        foreach (string parrafo in parrafos)
        {
            string limpio = parrafo.Trim();
            if (limpio.Length == 0) continue;

            string prueba = actual.Length == 0 ? limpio : actual + "\n\n" + limpio;
            // Height of the wrapped candidate at the box width.
            float alto = _cuerpo.GetPreferredValues(prueba, caja.width, 0f).y;

            // A page is closed only when it already holds text. For example, with a 740-high box
            // and paragraphs about 300 high each, two fit and the third starts page two. A single
            // paragraph taller than the box gets a page of its own and overflows.
            if (actual.Length > 0 && alto > caja.height)
            {
                paginas.Add(actual.ToString());
                actual.Length = 0;
                actual.Append(limpio);
            }
            else
            {
                actual.Length = 0;
                actual.Append(prueba);
            }
        }
        if (actual.Length > 0) paginas.Add(actual.ToString());
        // If no non-empty paragraph was found, the raw text becomes the only page.
        if (paginas.Count == 0) paginas.Add(texto);

        return paginas.ToArray();
    }

    private void PintarPagina()
    {
        if (_paginas == null || _paginas.Length == 0) return;
        // Keeps the index valid after a re-pagination.
        _pagina = Mathf.Clamp(_pagina, 0, _paginas.Length - 1);
        _cuerpo.text = _paginas[_pagina];

        // El número de página se dibuja aparte: así el texto que cabe es siempre el
        // completo y este dato no obliga a repartirlo distinto en cada idioma.
        _pie.text = _paginas.Length > 1
            ? $"{_pagina + 1} / {_paginas.Length}   <sprite name=\"A\">"
            : "";
    }

    private void PasarPagina()
    {
        // With one page, taps and accept do nothing and play no sound.
        if (_paginas == null || _paginas.Length <= 1) return;
        // Wraps after the last page: with three pages, index 2 goes back to 0.
        _pagina = (_pagina + 1) % _paginas.Length;
        PintarPagina();
        GestorAudio.Seleccionar();
    }

    private static readonly Color ColorSolapaViva = new Color(1f, 0.95f, 0.82f);
    private static readonly Color ColorSolapaMuerta = new Color(0.62f, 0.65f, 0.78f, 0.75f);

    private static void Tintar(TMP_Text rotulo, bool viva)
    {
        if (rotulo == null) return;
        rotulo.color = viva ? ColorSolapaViva : ColorSolapaMuerta;
        // The active label is drawn 8% larger.
        rotulo.transform.localScale = Vector3.one * (viva ? 1.08f : 1f);
    }

    // ----------------------------- construccion ------------------------------

    private void Construir()
    {
        _canvas = new GameObject("CanvasComoSeJuega",
            typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        // The canvas is a child of this object, so destroying the object removes the whole panel.
        _canvas.transform.SetParent(transform, false);
        var canvas = _canvas.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Draws above overlay canvases with a lower sorting order.
        canvas.sortingOrder = 700;
        var escala = _canvas.GetComponent<CanvasScaler>();
        escala.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // All sizes and offsets below are in this 1920×1080 reference space.
        escala.referenceResolution = new Vector2(1920f, 1080f);

        // Telón opaco: tapa lo que haya debajo.
        var fondo = Imagen(_canvas.transform, "Telon", Color.black);
        var telon = fondo.GetComponent<RectTransform>();
        telon.anchorMin = Vector2.zero; telon.anchorMax = Vector2.one;
        // Full-range anchors with zero offsets make the backdrop fill the canvas.
        telon.offsetMin = telon.offsetMax = Vector2.zero;
        fondo.raycastTarget = true; // Se come los toques de debajo.

        Texto(_canvas.transform, "Titulo", Localizacion.T("como_jugar"), 58,
            new Vector2(0.5f, 1f), new Vector2(0, -78), new Vector2(1200, 80),
            TextAlignmentOptions.Center, ColorSolapaViva);

        _rotuloMando = Texto(_canvas.transform, "SolapaMando", Localizacion.T("solapa_mando"), 40,
            new Vector2(0.5f, 1f), new Vector2(-230, -168), new Vector2(400, 60),
            TextAlignmentOptions.Center, ColorSolapaViva);
        _rotuloJoycon = Texto(_canvas.transform, "SolapaJoycon", Localizacion.T("solapa_joycon"), 40,
            new Vector2(0.5f, 1f), new Vector2(230, -168), new Vector2(400, 60),
            TextAlignmentOptions.Center, ColorSolapaMuerta);
        // The label rectangles double as tap areas for SobreLaCaja.
        _cajaMando  = _rotuloMando.GetComponent<RectTransform>();
        _cajaJoycon = _rotuloJoycon.GetComponent<RectTransform>();

        // Raya horizontal bajo las solapas.
        var raya = Imagen(_canvas.transform, "Raya", new Color(1f, 1f, 1f, 0.14f));
        var rectRaya = raya.GetComponent<RectTransform>();
        rectRaya.anchorMin = rectRaya.anchorMax = new Vector2(0.5f, 1f);
        rectRaya.sizeDelta = new Vector2(900, 2);
        rectRaya.anchoredPosition = new Vector2(0, -206);
        raya.raycastTarget = false;

        // Estudio 3D de la izquierda: el mando con la palanca moviéndose.
        var pantalla = new GameObject("Estudio3D", typeof(RawImage));
        pantalla.transform.SetParent(_canvas.transform, false);
        var imagen = pantalla.GetComponent<RawImage>();
        imagen.raycastTarget = false;
        var rectPantalla = pantalla.GetComponent<RectTransform>();

        rectPantalla.anchorMin = rectPantalla.anchorMax = new Vector2(0.5f, 0.5f);
        rectPantalla.sizeDelta = new Vector2(AnchoEstudio, AltoEstudio);
        // Centres the studio 570 units left of centre, opposite the body at +310.
        rectPantalla.anchoredPosition = new Vector2(-570f, -70f);

        // Cuerpo y pie van en cajas separadas, cada una en su sitio.
        _cuerpo = Texto(_canvas.transform, "Cuerpo", "",
            30, new Vector2(0.5f, 0.5f), new Vector2(310, -60), new Vector2(1060, 740),
            TextAlignmentOptions.TopLeft, new Color(0.92f, 0.91f, 0.98f));
        // Set before the first Solapa call, so Paginar already measures with this spacing.
        _cuerpo.lineSpacing = 18f;
        _cuerpo.paragraphSpacing = 22f;

        // The body spans y −430 to +310 (centre −60, height 740); the footer spans −477 to −433,
        // just below it.
        _pie = Texto(_canvas.transform, "Pie", "",
            26, new Vector2(0.5f, 0.5f), new Vector2(310, -455), new Vector2(1060, 44),
            TextAlignmentOptions.Right, new Color(0.82f, 0.84f, 0.95f, 0.8f));

        UiBotonVolver.Construir(_canvas.transform, "BotonB", "BotonB", "pista_cerrar");

        UiPistasBotones.Construir(_canvas.transform,
            new[] { "BotonStick" },
            new[] { "pista_cambiar_control" },
            1.35f);
        UiPistasBotones.PonerFlechas(_canvas.transform, "BotonStick", false);

        ZonaSegura.Meter(_cuerpo.GetComponent<RectTransform>());
        ZonaSegura.Meter(_pie.GetComponent<RectTransform>());
        ZonaSegura.Meter(rectPantalla);
        ZonaSegura.Meter(_cajaMando);
        ZonaSegura.Meter(_cajaJoycon);

        // Un estudio para las dos solapas.
        var go = new GameObject("Estudio3D");
        go.transform.SetParent(transform, false);
        go.SetActive(false); // Se configura antes de que lo recojan los que miran _estudio.
        // The object is inactive, so Unity delays EstudioJoycon's Awake and OnEnable until
        // SetActive(true), after Configurar has run.
        _estudio = go.AddComponent<EstudioJoycon>();
        _estudio.Configurar(pantalla.GetComponent<RawImage>(), AnchoEstudio, AltoEstudio);
        go.SetActive(true);

        // The studio must exist first, because each animation receives _estudio.
        _palancaIzq = Animacion<AnimacionPalanca>(true, rectPantalla);
        _palancaDcha = Animacion<AnimacionPalanca>(false, rectPantalla);
        _gestoIzq = Animacion<AnimacionJoycon3D>(true, rectPantalla);
        _gestoDcha = Animacion<AnimacionJoycon3D>(false, rectPantalla);
    }

    /// <summary>
    /// Same inactive, configure, activate sequence as the studio. The component is also disabled,
    /// so activation runs only Awake; Solapa later enables the pair for the shown tab.
    /// </summary>
    private T Animacion<T>(bool izquierdo, RectTransform pantalla) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name + (izquierdo ? "Izq" : "Dcha"));
        go.transform.SetParent(transform, false);
        go.SetActive(false);
        var componente = go.AddComponent<T>();
        componente.enabled = false;

        switch (componente)
        {
            case AnimacionPalanca palanca:
                palanca.Configurar(_estudio, izquierdo, pantalla); break;
            case AnimacionJoycon3D gesto:
                gesto.Configurar(_estudio, izquierdo, null, null, null, null); break;
        }
        go.SetActive(true);
        return componente;
    }

    private static Image Imagen(Transform padre, string nombre, Color color)
    {
        var go = new GameObject(nombre, typeof(Image));
        go.transform.SetParent(padre, false);
        var img = go.GetComponent<Image>();
        img.color = color;
        return img;
    }

    private static TMP_Text Texto(Transform padre, string nombre, string contenido,
        float tamano, Vector2 ancla, Vector2 desplazamiento, Vector2 medida,
        TextAlignmentOptions alineacion, Color color)
    {
        var go = new GameObject(nombre, typeof(TextMeshProUGUI));
        go.transform.SetParent(padre, false);
        var texto = go.GetComponent<TMP_Text>();
        // The font is applied before the text, size and colour.
        TipografiaLumi.Aplicar(texto);
        texto.text = contenido;
        texto.fontSize = tamano;
        texto.color = color;
        texto.alignment = alineacion;
        // Normal wrapping makes Paginar's width-based measurement match what is drawn.
        texto.textWrappingMode = TextWrappingModes.Normal;
        texto.raycastTarget = false;
        var rect = go.GetComponent<RectTransform>();
        // A point anchor: anchoredPosition is the offset from it and sizeDelta is the full size.
        rect.anchorMin = rect.anchorMax = ancla;
        rect.sizeDelta = medida;
        rect.anchoredPosition = desplazamiento;
        return texto;
    }
}
