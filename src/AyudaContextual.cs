using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Ventana de la pista contextual del nivel.
/// Al empezar la escena la pista sale como introducción del nivel, hasta Aceptar o el botón
/// de la ayuda (Select / Tab, que lee MenuPausa). Después, ese botón abre la explicación
/// detallada del nivel (AyudaNivel) si la hay, o muestra y oculta la pista.
/// Los obeliscos de ayuda enseñan aquí su texto, sin confirmar; un salto de página (\u000C)
/// lo parte en páginas que se ven una tras otra.
/// </summary>
public class AyudaContextual : MonoBehaviour
{
    [Tooltip("Clave de Localizacion de la pista de este nivel (ctx_*).")]
    public string clave = "ctx_vacio";

    /// <summary>Segundos que se ve cada página del texto de un obelisco.</summary>
    private const float SegundosPorPagina = 6f;

    public static AyudaContextual Instancia { get; private set; }

    /// <summary>True mientras la pista del nivel se enseña como introducción.</summary>
    public static bool IntroActiva { get; private set; }

    /// <summary>True si está la introducción o la ventana enseña algún texto.</summary>
    public bool HayIntroOAlgo => IntroActiva || _ventana.activeSelf;

    private GameObject _lienzo;
    private GameObject _ventana;
    private TMP_Text _cuerpo;
    private GameObject _pie;
    private ObeliscoAyuda _dueno;
    private string[] _paginas;
    private float _desde;

    private void Awake()
    {
        Instancia = this;
        Construir();
    }

    /// <summary>La pista del nivel sale como introducción al empezar la escena.</summary>
    private void Start()
    {
        IntroActiva = true;
        EntradaJoyCon.Bloqueada = true;
        Mostrar(null, Localizacion.T(clave));
    }

    private void OnDestroy()
    {
        // Solo la instancia activa limpia el estado compartido.
        if (Instancia != this) return;
        Instancia = null;
        if (IntroActiva) EntradaJoyCon.Bloqueada = false;
        IntroActiva = false;
    }

    private void Update()
    {
        // Con el juego en pausa la ventana no se ve encima del menú.
        _lienzo.SetActive(!MenuPausa.HayPausa);

        if (IntroActiva)
        {
            if (Aceptado()) TerminarIntro();
            return;
        }

        // Cada página se ve unos segundos, una tras otra, y vuelta a empezar.
        if (_ventana.activeSelf && _paginas.Length > 1)
            _cuerpo.text = _paginas[(int)((Time.unscaledTime - _desde) / SegundosPorPagina) % _paginas.Length];
    }

    /// <summary>Aceptar del mando, Enter, Espacio o un toque.</summary>
    private static bool Aceptado()
    {
        Gamepad mando = Gamepad.current;
        if (mando != null && BotonesMando.Aceptar(mando).wasPressedThisFrame) return true;

        Keyboard teclado = Keyboard.current;
        if (teclado != null && (teclado.enterKey.wasPressedThisFrame || teclado.spaceKey.wasPressedThisFrame)) return true;

        return EntradaPuntero.PulsadoEsteFrame;
    }

    private void TerminarIntro()
    {
        IntroActiva = false;
        EntradaJoyCon.Bloqueada = false;
        _ventana.SetActive(false);
        GestorAudio.Confirmar();
    }

    /// <summary>
    /// Botón de la ayuda: termina la introducción; si no, abre la explicación del nivel
    /// si la hay, o muestra u oculta la pista.
    /// </summary>
    public void AlternarInfo()
    {
        if (IntroActiva)
        {
            TerminarIntro();
            return;
        }

        // La escena NivelN tiene su explicación en ayuda_nivelN; sin texto, T devuelve la clave.
        string detalle = "ayuda_" + SceneManager.GetActiveScene().name.ToLower();
        if (Localizacion.T(detalle) != detalle)
        {
            AyudaNivel.Mostrar(detalle);
            return;
        }

        if (_ventana.activeSelf) _ventana.SetActive(false);
        else Mostrar(null, Localizacion.T(clave));
    }

    /// <summary>Enseña un texto sin pedir confirmación; el obelisco queda como dueño.</summary>
    public void Mostrar(ObeliscoAyuda dueno, string texto)
    {
        _dueno = dueno;
        _paginas = texto.Split('\u000C');
        _desde = Time.unscaledTime;
        _cuerpo.text = _paginas[0];
        _pie.SetActive(IntroActiva);
        _ventana.SetActive(true);
    }

    /// <summary>Oculta la ventana solo si es de ese obelisco.</summary>
    public void Ocultar(ObeliscoAyuda dueno)
    {
        if (!EsDueno(dueno)) return;
        _dueno = null;
        _ventana.SetActive(false);
    }

    public bool EsDueno(ObeliscoAyuda obelisco) => _dueno == obelisco;

    /// <summary>Construye el canvas y la ventana de abajo con código puro.</summary>
    private void Construir()
    {
        _lienzo = new GameObject("CanvasAyuda", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        _lienzo.transform.SetParent(transform, false);
        Canvas canvas = _lienzo.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 450;                  // Por debajo del menú de pausa (500)
        CanvasScaler escalador = _lienzo.GetComponent<CanvasScaler>();
        escalador.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        escalador.referenceResolution = new Vector2(1920f, 1080f);

        // Ventana abajo, en el centro, sobre un velo azul oscuro.
        _ventana = new GameObject("Ventana", typeof(Image));
        _ventana.transform.SetParent(_lienzo.transform, false);
        RectTransform rt = (RectTransform)_ventana.transform;
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
        rt.anchoredPosition = new Vector2(0f, 190f);
        rt.sizeDelta = new Vector2(1400f, 260f);
        _ventana.GetComponent<Image>().color = new Color(0.010f, 0.015f, 0.050f, 0.8f);

        _cuerpo = Texto(_ventana.transform, "Cuerpo", "", 32, new Vector2(0f, 15f), new Vector2(1320f, 210f), TextAlignmentOptions.Center);
        // Pista de Aceptar, solo durante la introducción.
        _pie = Texto(_ventana.transform, "Pie", "<sprite name=\"A\"> " + Localizacion.T("pista_aceptar"), 26,
            new Vector2(0f, -105f), new Vector2(1320f, 40f), TextAlignmentOptions.Right).gameObject;
        _ventana.SetActive(false);
    }

    /// <summary>Crea un texto TMP centrado en su padre (también para AyudaNivel).</summary>
    internal static TMP_Text Texto(Transform padre, string nombre, string contenido, float tamano,
        Vector2 desplazamiento, Vector2 medida, TextAlignmentOptions alineacion)
    {
        GameObject go = new GameObject(nombre, typeof(TextMeshProUGUI));
        go.transform.SetParent(padre, false);
        TMP_Text texto = go.GetComponent<TMP_Text>();
        TipografiaLumi.Aplicar(texto);
        texto.text = contenido;
        texto.fontSize = tamano;
        texto.color = new Color(0.92f, 0.91f, 0.98f);
        texto.alignment = alineacion;
        texto.textWrappingMode = TextWrappingModes.Normal;
        texto.raycastTarget = false;
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.anchoredPosition = desplazamiento;
        rect.sizeDelta = medida;
        return texto;
    }
}
