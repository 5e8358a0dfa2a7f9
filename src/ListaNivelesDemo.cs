/*
 * Shows a full-screen overlay that lists 70 levels in a grid and loads the scene of the level the
 * player picks. `Mostrar` creates the single instance. `Awake` builds the canvas, blocks Joy-Con
 * input and selects the first uncompleted level. Each frame, `Update` merges gamepad, keyboard,
 * Joy-Con and pointer input, moves `_indice`, redraws through `Refrescar`, and then either
 * destroys the object or calls `Entrar`. `OnDestroy` releases the shared static state and the
 * canvas. Every timer uses unscaled time, so the list keeps working while `Time.timeScale` is
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Lista superpuesta de los 70 niveles, para que en la demo se pueda elegir un nivel
/// concreto y entrar directamente en su escena.
///
/// Solo hay una instancia viva a la vez: `Mostrar` no hace nada si ya hay una abierta.
///
/// Se recorre con stick + cruceta, teclado o ratón. Aceptar (A, Enter, Espacio o clic)
/// carga la escena del nivel; cancelar (B, Escape o la B del Joy-Con) cierra la lista.
/// Los niveles completados se marcan con otro color y una estrella.
/// </summary>
public class ListaNivelesDemo : MonoBehaviour
{
    const int Total = 70;
    /// <summary>
    /// Index i sits in column i / 14 and row i % 14, so 70 levels fill exactly five columns. For
    /// example, i = 29 (level 30) lands in column 2, row 1.
    /// </summary>
    const int PorColumna = 14;
    const float AnchoCelda = 350f;
    const float AltoCelda = 50f;
    static readonly Color ColorNormal = new Color(0.78f, 0.80f, 0.90f, 0.9f);
    static readonly Color ColorHecho = new Color(0.62f, 0.86f, 0.70f, 0.95f);
    static readonly Color ColorResaltado = new Color(1.00f, 0.84f, 0.40f);

    /// <summary>
    /// `Awake` also assigns this, so the last object to wake becomes the instance however it was
    /// created.
    /// </summary>
    public static ListaNivelesDemo Instancia { get; private set; }
    public static bool Abierta => Instancia != null;

    GameObject _canvas;
    readonly Text[] _textos = new Text[Total];
    Text _titulo;
    int _indice;
    float _bloqueo;
    float _abiertaDesde;

    public static void Mostrar()
    {
        if (Instancia != null) return;
        Instancia = new GameObject("ListaNivelesDemo").AddComponent<ListaNivelesDemo>();
    }

    void Awake()
    {
        // `Awake` runs inside `AddComponent`, so `Instancia` is already set before `Mostrar`
        // assigns it again.
        Instancia = this;
        _abiertaDesde = Time.unscaledTime;
        Construir();
        EntradaJoyCon.Bloqueada = true;

        // El primer nivel no completado — o el 1º si no hay ninguno — como punto de partida.
        for (int i = 0; i < Total; i++)
        {
            // If every level is completed, the loop never breaks and the selection stays on index
            // 0.
            if (!SistemaGuardado.NivelCompletado("Nivel" + (i + 1)))
            {
                _indice = i;
                break;
            }
        }
    }

    void OnDestroy()
    {
        // A second object that woke and was destroyed must not clear the flag or the canvas that
        // belong to the live list.
        if (Instancia != this) return;   // solo la instancia activa limpia el estado compartido
        Instancia = null;
        EntradaJoyCon.Bloqueada = false;
        // The canvas is a separate root object and not a child of this one, so destroying this
        // object does not remove it.
        if (_canvas != null) Destroy(_canvas);
    }

    void Construir()
    {
        _canvas = new GameObject("CanvasListaNiveles", typeof(Canvas), typeof(CanvasScaler),
            typeof(GraphicRaycaster));
        var c = _canvas.GetComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        // Order 500 puts this overlay above screen-space canvases with a lower sorting order.
        c.sortingOrder = 500;
        var sc = _canvas.GetComponent<CanvasScaler>();
        sc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        sc.referenceResolution = new Vector2(1920, 1080);
        sc.matchWidthOrHeight = 0.5f;

        var fondo = new GameObject("Velo", typeof(Image));
        fondo.transform.SetParent(_canvas.transform, false);
        var fr = (RectTransform)fondo.transform;
        fr.anchorMin = Vector2.zero; fr.anchorMax = Vector2.one;
        fr.offsetMin = fr.offsetMax = Vector2.zero;
        fondo.GetComponent<Image>().color = new Color(0.03f, 0.04f, 0.08f, 0.98f);

        _titulo = CrearTexto("Titulo", 46, new Vector2(0, 470), new Vector2(1400, 70), TextAnchor.MiddleCenter);
        _titulo.color = new Color(1f, 0.95f, 0.82f);

        // With five columns, x0 = -(5 - 1) × 350 × 0.5 = -700, so the columns sit at -700, -350,
        // 0, 350 and 700, centred on the screen.
        float x0 = -(Mathf.CeilToInt(Total / (float)PorColumna) - 1) * AnchoCelda * 0.5f;
        // The rows step down by 50 from 335, so row 13 sits at 335 - 650 = -315.
        float y0 = 335f;
        for (int i = 0; i < Total; i++)
        {
            int columna = i / PorColumna;
            int linea = i % PorColumna;
            _textos[i] = CrearTexto("Nivel" + (i + 1), 26,
                new Vector2(x0 + columna * AnchoCelda, y0 - linea * AltoCelda),
                new Vector2(330, AltoCelda), TextAnchor.MiddleLeft);
            _textos[i].resizeTextForBestFit = true;
            _textos[i].resizeTextMinSize = 16;
            _textos[i].resizeTextMaxSize = 26;
        }

        // Pistas: mover con cruceta/stick, aceptar y volver.
        UiPistasBotones.Construir(_canvas.transform,
            new[] { "BotonStick", "BotonA", "BotonB" },
            new[] { "pista_navegar", "pista_aceptar", "pista_volver" });
        Refrescar();
    }

    Text CrearTexto(string nombre, int tamano, Vector2 pos, Vector2 tam, TextAnchor alineacion)
    {
        var go = new GameObject(nombre, typeof(Text));
        go.transform.SetParent(_canvas.transform, false);
        var r = (RectTransform)go.transform;
        r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
        r.anchoredPosition = pos;
        r.sizeDelta = tam;
        var t = go.GetComponent<Text>();
        TipografiaLumi.Aplicar(t);
        t.fontSize = tamano;
        t.alignment = alineacion;
        t.horizontalOverflow = HorizontalWrapMode.Wrap;
        t.verticalOverflow = VerticalWrapMode.Truncate;
        t.raycastTarget = false;
        return t;
    }

    /// <summary>
    /// Rebuilds every label on each frame, so the completion marks and the pulsing scale of the
    /// selected label stay current.
    /// </summary>
    void Refrescar()
    {
        _titulo.text = Localizacion.T("niveles_demo");
        for (int i = 0; i < Total; i++)
        {
            bool completado = SistemaGuardado.NivelCompletado("Nivel" + (i + 1));
            _textos[i].text = (i + 1) + ". " + Localizacion.T("nivel" + (i + 1))
                + (completado ? "  ✦" : "");

            bool sel = i == _indice;
            _textos[i].color = sel ? ColorResaltado : (completado ? ColorHecho : ColorNormal);
            _textos[i].transform.localScale = Vector3.one *
                (sel ? 1f + 0.03f * Mathf.Sin(Time.unscaledTime * 4f) : 1f);
        }
    }

    void Update()
    {
        // `_bloqueo` is the auto-repeat delay for the stick. A held stick moves again only after
        // 0.18 s vertically or 0.25 s horizontally, while the d-pad moves once per press.
        _bloqueo -= Time.unscaledDeltaTime;

        // Margen tras abrir: la misma pulsación que abrió la lista no entra en un nivel.
        bool margenPasado = Time.unscaledTime - _abiertaDesde > 0.2f;

        // Sources are read in order and each one overwrites these values, so in the same frame the
        // keyboard wins over the gamepad.
        int mueveSel = 0, mueveX = 0;
        bool aceptar = false, cancelar = false;

        // La B del Joy-Con también cierra la lista.
        var joy = EntradaJoyCon.Instancia;
        if (joy != null && joy.BotonBJoyCon) cancelar = true;

        var gp = UnityEngine.InputSystem.Gamepad.current;
        if (gp != null)
        {
            if (gp.dpad.down.wasPressedThisFrame) mueveSel = 1;
            if (gp.dpad.up.wasPressedThisFrame) mueveSel = -1;
            if (gp.dpad.right.wasPressedThisFrame) mueveX = 1;
            if (gp.dpad.left.wasPressedThisFrame) mueveX = -1;
            var stick = gp.leftStick.ReadValue();
            // Vertical tilt is checked first, so a diagonal stick moves only up or down.
            if (_bloqueo <= 0f && Mathf.Abs(stick.y) > 0.6f)
            { mueveSel = stick.y < 0 ? 1 : -1; _bloqueo = 0.18f; }
            else if (_bloqueo <= 0f && Mathf.Abs(stick.x) > 0.6f)
            { mueveX = stick.x > 0 ? 1 : -1; _bloqueo = 0.25f; }
            if (BotonesMando.Aceptar(gp).wasPressedThisFrame) aceptar = true;
            if (BotonesMando.Cancelar(gp).wasPressedThisFrame) cancelar = true;
        }

        var kb = UnityEngine.InputSystem.Keyboard.current;
        if (kb != null)
        {
            if (kb.downArrowKey.wasPressedThisFrame || kb.sKey.wasPressedThisFrame) mueveSel = 1;
            if (kb.upArrowKey.wasPressedThisFrame || kb.wKey.wasPressedThisFrame) mueveSel = -1;
            if (kb.rightArrowKey.wasPressedThisFrame || kb.dKey.wasPressedThisFrame) mueveX = 1;
            if (kb.leftArrowKey.wasPressedThisFrame || kb.aKey.wasPressedThisFrame) mueveX = -1;
            if (kb.enterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame) aceptar = true;
            if (kb.escapeKey.wasPressedThisFrame || kb.bKey.wasPressedThisFrame) cancelar = true;
        }

        // Cancel is handled before movement and acceptance and is not delayed by the opening
        // margin, so it wins when both are pressed.
        if (cancelar)
        {
            GestorAudio.Confirmar();
            Destroy(gameObject);
            return;
        }

        int anterior = _indice;
        // Moving down past a row's end continues into the next column. For example, i = 13 goes to
        // 14, the top of column 1. Only the first and last indices stop the movement.
        if (mueveSel != 0) _indice = Mathf.Clamp(_indice + mueveSel, 0, Total - 1);
        if (mueveX != 0)
        {
            // Moving sideways jumps 14 levels. Past the right edge the selection goes to the last
            // level, and past the left edge nothing changes.
            int idx = _indice + mueveX * PorColumna;
            if (idx >= 0 && idx < Total) _indice = idx;
            else if (mueveX > 0) _indice = Total - 1;
        }
        if (_indice != anterior) GestorAudio.Seleccionar();

        if (margenPasado && EntradaPuntero.PulsadoEsteFrame)
        {
            // The extents 165 and 25 are half of each label's 330 by 50 size, and a negative
            // result means no label was hit.
            int clicado = EntradaPuntero.TextoBajoPuntero(_textos, 165f, 25f);
            if (clicado >= 0)
            {
                _indice = clicado;
                aceptar = true;
            }
        }

        Refrescar();
        // Enter, Space, A or a click within 0.2 s of opening is ignored, so the press that opened
        // the list does not also load a level.
        if (aceptar && margenPasado) Entrar();
    }

    void Entrar()
    {
        GestorAudio.Confirmar();
        // Index 0 loads the scene "Nivel1", and so on up to "Nivel70".
        SceneManager.LoadScene("Nivel" + (_indice + 1));
    }
}
