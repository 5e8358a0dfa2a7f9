using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Menú de pausa accesible con botón Start o Escape.
/// Permite continuar, abrir ajustes, reiniciar nivel, volver a niveles o al menú principal.
/// Usa Time.timeScale = 0 para congelar el juego y navega con teclado o mando.
/// </summary>
public class MenuPausa : MonoBehaviour
{
    /// <summary>Opciones del menú; la navegación las recorre en orden.</summary>
    private readonly string[] _opciones = { "continuar", "ajustes", "reiniciar_nivel", "niveles", "menu_principal" };

    private GameObject _panel;              // Panel visual que contiene el texto
    private Text[] _textos;                 // Un Text por cada opción
    private Text _titulo;
    private int _idiomaPistas;              // Idioma en que se construyeron las pistas de botones
    private int _indice;                    // Opción actualmente resaltada
    private float _bloqueoNavegacion;       // Evita pasar varias opciones con un tirón del stick
    private RectTransform _botonPausa;

    // Botones esquineros: pausa (Start / Escape) y toggle de la ayuda (Select / Tab).
    private RectTransform _botonInfo;

    // Tamaño de los iconos de las esquinas: un poco mayor que el habitual para que se vean bien.
    private const float TamanoIconos = 40f;

    // Margen del icono respecto a la esquina de la pantalla.
    private const float HuecoEsquina = 20f;

    // Color del texto normal y del resaltado (amarillo del tema).
    private static readonly Color ColorNormal = new Color(0.72f, 0.75f, 0.83f, 0.85f);
    private static readonly Color ColorResaltado = new Color(1f, 0.84f, 0.4f);

    private CanvasGroup _grupo;               // Permite fundir el menú con fade in/out
    private const float VelocidadFundido = 5f;


    /// <summary>True mientras el juego está en pausa.</summary>
    public bool Pausado { get; private set; }

    /// <summary>
    /// True si alguna pantalla de pausa está abierta en la escena.
    /// El menú de ayuda contextual consulta este valor para no mostrarse encima.
    /// </summary>
    public static bool HayPausa
    {
        get
        {
            // Searches the scene on every read and checks only the first active instance found.
            MenuPausa menu = Object.FindFirstObjectByType<MenuPausa>();
            return menu != null && menu.Pausado;
        }
    }

    /// <summary>
    /// Devuelve el menú de ayuda contextual, también si está apagado.
    /// FindFirstObjectByType no encuentra objetos desactivados.
    /// </summary>
    private static AyudaContextual Ayuda()
    {
        AyudaContextual ayuda = AyudaContextual.Instancia;
        if (ayuda != null)
        {
            return ayuda;
        }

        // Include finds a help menu even on an inactive object. It is switched on before
        // returning, so AlternarInfo works on it.
        ayuda = Object.FindFirstObjectByType<AyudaContextual>(FindObjectsInactive.Include);
        if (ayuda == null)
        {
            return null;
        }

        ayuda.enabled = true;
        ayuda.gameObject.SetActive(true);
        // After activation, prefers Instancia if it is now set and otherwise falls back to the
        // component found.
        return AyudaContextual.Instancia != null ? AyudaContextual.Instancia : ayuda;
    }

    private void Awake()
    {
        ConstruirUI();                      // Crea el panel y los textos por código
        _panel.SetActive(false);            // El menú empieza oculto
    }

    private void OnDestroy()
    {
        // Por seguridad, nunca deja el tiempo congelado si se destruye el menú en pausa.
        Time.timeScale = 1f;
    }

    /// <summary>True si se ha pulsado el botón izquierdo de las esquinas (teclado o mando).</summary>
    private bool PulsadoMenos()
    {
        bool pulsado = UiBotonVolver.Pulsado(_botonInfo);

        Gamepad pad = Gamepad.current;
        if (pad != null && pad.selectButton.wasPressedThisFrame) { pulsado = true; }

        Keyboard teclado = Keyboard.current;
        if (teclado != null && teclado.tabKey.wasPressedThisFrame) { pulsado = true; }

        return pulsado;
    }

    /// <summary>
    /// Muestra u oculta los dos iconos de las esquinas.
    /// Pausa y ayuda funcionan igual en todas las escenas: el icono
    /// solo confirma que están ahí.
    /// Se ocultan mientras hay una pantalla abierta encima de ellos.
    /// </summary>
    private void ActualizarIconos()
    {
        // Icons stay hidden while any screen (pause, intro or Ajustes) covers them.
        bool visible = !Pausado && !AyudaContextual.IntroActiva && !AjustesMenu.OverlayActivo;

        // Calls SetActive only when the state changes, since this runs every frame.
        if (_botonPausa != null && _botonPausa.gameObject.activeSelf != visible)
        {
            _botonPausa.gameObject.SetActive(visible);
        }

        if (_botonInfo != null && _botonInfo.gameObject.activeSelf != visible)
        {
            _botonInfo.gameObject.SetActive(visible);
        }
    }

    private void Update()
    {
        ActualizarIconos();

        // Durante la explicación detallada el menú de pausa queda apagado.
        if (AyudaNivel.Abierta)
        {
            ActualizarFundido();
            return;
        }

        if (AyudaContextual.IntroActiva)
        {
            // During the intro only the help toggle is handled. Pause, navigation and confirm are
            // ignored.
            if (PulsadoMenos() && Ayuda() != null)
            {
                Ayuda().AlternarInfo();
            }

            ActualizarFundido();
            return;
        }

        // Ajustes es un submenú del menú de pausa: mientras está abierto no escucha
        // Escape/Start. Así Escape cierra Ajustes y vuelve aquí, y el soltar el mismo
        // botón en el menú de pausa no salta sin querer a Ajustes.
        if (AjustesMenu.OverlayActivo || (Time.unscaledTime - AjustesMenu.UltimoCierre) < 0.2f)
        {
            ActualizarFundido();
            return;
        }

        // Start, Escape o el icono de la esquina pausan; Select / Tab alternan la ayuda.

        // Al montarse en pausa por código, la UI puede estar apagada pese a ser el
        // menú activo: lo enciende para que se vea y para mandar en la escena.
        if (Pausado && _panel != null && !_panel.activeSelf)
        {
            _panel.SetActive(true);
        }

        bool alternar = false;
        int moverIndice = 0;
        bool confirmar = false;
        bool alternarAyuda = false;

        Gamepad mando = Gamepad.current;
        Keyboard teclado = Keyboard.current;

        if (mando != null)
        {
            if (mando.startButton.wasPressedThisFrame) { alternar = true; }
            if (Pausado)
            {
                if (mando.dpad.down.wasPressedThisFrame) { moverIndice = 1; }
                if (mando.dpad.up.wasPressedThisFrame) { moverIndice = -1; }
                float y = mando.leftStick.ReadValue().y;
                if (_bloqueoNavegacion <= 0f && Mathf.Abs(y) > 0.6f)
                {
                    // A stick push overrides a d-pad press read in the same frame. Negative y is
                    // down, which moves forward in the list.
                    moverIndice = y < 0f ? 1 : -1;
                    _bloqueoNavegacion = 0.32f;
                }
                if (BotonesMando.Aceptar(mando).wasPressedThisFrame) { confirmar = true; }
                // Cancel works like Start: it closes the menu rather than going back a level.
                if (BotonesMando.Cancelar(mando).wasPressedThisFrame) { alternar = true; }
            }
        }

        if (teclado != null)
        {
            if (teclado.escapeKey.wasPressedThisFrame) { alternar = true; }
            if (Pausado)
            {
                if (teclado.downArrowKey.wasPressedThisFrame || teclado.sKey.wasPressedThisFrame) { moverIndice = 1; }
                if (teclado.upArrowKey.wasPressedThisFrame || teclado.wKey.wasPressedThisFrame) { moverIndice = -1; }
                if (teclado.enterKey.wasPressedThisFrame || teclado.spaceKey.wasPressedThisFrame) { confirmar = true; }
            }
        }

        // Icono de la esquina superior derecha: igual que Escape y Start.
        if (UiBotonVolver.Pulsado(_botonPausa)) { alternar = true; }

        if (PulsadoMenos()) { alternarAyuda = true; }

        // The help overlay toggles only while not paused. While paused, Select and Tab do nothing.
        if (alternarAyuda && !Pausado && Ayuda() != null)
        {
            Ayuda().AlternarInfo();
        }

        if (alternar)
        {
            AlternarPausa();
        }

        ActualizarFundido();

        // Movement and confirm were read only if already paused, so the frame that opens the menu
        // never navigates or confirms. If this frame closed it, nothing below runs.
        if (!Pausado)
        {
            return;
        }

        // The lock only counts down while paused and in unscaled time. After the stick passes 0.6,
        // another step needs 0.32 s, so holding it steps about three options per second.
        _bloqueoNavegacion -= Time.unscaledDeltaTime;

        // Navega entre opciones; el resto del juego está pausado (timeScale = 0)
        if (moverIndice != 0)
        {
            // Adding the length before the modulo keeps the operand non-negative, because C# %
            // keeps the sign of the dividend. From index 0 moving up: (0 - 1 + 5) % 5 = 4, so it
            // wraps to the last option.
            _indice = (_indice + moverIndice + _opciones.Length) % _opciones.Length;
            GestorAudio.Seleccionar();
        }

        if (confirmar)
        {
            Aceptar();
        }

        if (EntradaPuntero.PulsadoEsteFrame)
        {
            // -1 means no option is under the pointer. A hit selects and confirms in one click.
            int indice = EntradaPuntero.TextoBajoPuntero(_textos, 260f, 42f);
            if (indice != -1)
            {
                _indice = indice;
                Aceptar();
            }
        }

        _titulo.text = Localizacion.T("pausa");
        if (_idiomaPistas != SistemaGuardado.Ajustes.idioma) ConstruirPistas();
        // Resalta la opción actual y atenúa las demás
        for (int i = 0; i < _textos.Length; i++)
        {
            bool elegida = i == _indice;
            // Text is re-localized every frame, so a language change made in Ajustes shows as soon
            // as the menu returns.
            _textos[i].text = Localizacion.T(_opciones[i]);
            _textos[i].color = elegida ? ColorResaltado : ColorNormal;

            // Pequeña pulsación de escala en la opción elegida
            float escala = elegida ? 1f + 0.04f * Mathf.Sin(Time.unscaledTime * 4f) : 1f;
            _textos[i].transform.localScale = Vector3.one * escala;
        }
    }

    /// <summary>
    /// Pausa o reanuda el juego congelando o restaurando Time.timeScale.
    /// Se usa timeScale = 0 para parar todo el tiempo del juego a la vez.
    /// </summary>
    private void AlternarPausa()
    {
        Pausado = !Pausado;
        // Both opening and closing reset the selection, so every opening starts on the first
        // option.
        _indice = 0;                                    // El menú se abre en "Continuar"
        Time.timeScale = Pausado ? 0f : 1f;             // Congela o reanuda el tiempo
        GestorAudio.Pausa(Pausado);
        // The panel is enabled at once while alpha starts from its current value.
        // ActualizarFundido does the visible transition and the later switch-off.
        if (Pausado) { _panel.SetActive(true); }    // El panel se muestra por fundido suave

        if (Pausado)
        {
            GestorVibracion.DetenerTodo();   // No queremos seguir vibrando con el juego parado
        }
    }

    /// <summary>
    /// Funde el panel con CanvasGroup en vez de mostrarlo y ocultarlo de golpe.
    /// Usa tiempo sin escala, así que funciona aunque el juego esté pausado (timeScale = 0).
    /// Tras cerrar, desactiva el panel para no dejarlo ocupando el árbol de UI.
    /// </summary>
    private void ActualizarFundido()
    {
        if (_panel == null)
        {
            return;
        }

        if (_grupo == null)
        {
            _grupo = _panel.GetComponent<CanvasGroup>();
        }

        if (_grupo == null)
        {
            _grupo = _panel.AddComponent<CanvasGroup>();
            // A freshly added group starts transparent, so the first opening fades in instead of
            // popping up.
            _grupo.alpha = 0f;
        }

        float objetivo = Pausado ? 1f : 0f;
        // At speed 5 a full fade takes 0.2 s. At 60 fps alpha moves about 0.083 per frame.
        _grupo.alpha = Mathf.MoveTowards(_grupo.alpha, objetivo, Time.unscaledDeltaTime * VelocidadFundido);

        // The panel is switched off only once fully faded out. Re-pausing during the fade-out
        // raises alpha again from where it was.
        if (!Pausado && _grupo.alpha <= 0f && _panel.activeSelf)
        {
            _panel.SetActive(false);
        }
    }

    /// <summary>Ejecuta la acción de la opción resaltada.</summary>
    private void Aceptar()
    {
        GestorAudio.Confirmar();
        switch (_indice)
        {
            case 0: // Continuar
                AlternarPausa();
                break;

            case 1: // Ajustes
                // While Ajustes is open, Update returns early. When it closes with the game still
                // paused, the check above switches this panel back on.
                if (_panel != null) { _panel.SetActive(false); }   // Apaga el menú de pausa mientras dura Ajustes
                AjustesMenu.AbrirOverlay();
                break;

            case 2: // Reiniciar nivel (recarga la escena actual)
                // Time.timeScale is global and survives a scene load, so without this the next
                // scene would start frozen.
                Time.timeScale = 1f;            // Reactiva el tiempo antes de cambiar de escena
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                break;

            case 3: // Ir a Niveles
                Time.timeScale = 1f;            // Reactiva el tiempo antes de cambiar de escena
                SceneManager.LoadScene("SeleccionNiveles");
                break;

            case 4: // Ir al Menú Principal
                Time.timeScale = 1f;            // Reactiva el tiempo antes de cambiar de escena
                SceneManager.LoadScene(0);      // Escena del menú principal
                break;
        }
    }

    /// <summary>
    /// Construye el canvas, los iconos de las esquinas, el panel y los textos del menú de pausa con código puro.
    /// Reutiliza los objetos que ya existan en la jerarquía.
    /// </summary>
    public void ConstruirUI()
    {
        // Canvas propio del menú de pausa.
        Transform canvasExistente = transform.Find("CanvasPausa");
        // Reuses a canvas already under this object, so calling ConstruirUI again does not
        // duplicate it.
        GameObject canvasObj = canvasExistente != null ? canvasExistente.gameObject : new GameObject("CanvasPausa", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        if (canvasExistente == null) { canvasObj.transform.SetParent(transform, false); }
        Canvas canvas = canvasObj.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // 500 keeps this canvas drawn above overlay canvases with lower sorting orders.
        canvas.sortingOrder = 500;                  // Por encima de todo el HUD
        CanvasScaler escalador = canvasObj.GetComponent<CanvasScaler>();
        escalador.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        escalador.referenceResolution = new Vector2(1920f, 1080f);

        // Botones de pausa y de la ayuda en las esquinas.
        _botonPausa = UiBotonVolver.Construir(canvasObj.transform, "BotonPausa", "BotonPlus", new Vector2(1f, 1f), new Vector2(-72f, -64f));
        _botonInfo = UiBotonVolver.Construir(canvasObj.transform, "BotonInfo", "BotonMinus", new Vector2(0f, 1f), new Vector2(72f, -64f));

        // Un par de pasos por encima del tamaño por defecto.
        if (_botonPausa != null) { _botonPausa.sizeDelta = new Vector2(TamanoIconos, TamanoIconos); }
        if (_botonInfo != null) { _botonInfo.sizeDelta = new Vector2(TamanoIconos, TamanoIconos); }

        // Cada uno en su esquina, con el mismo margen a los bordes.
        float hueco = TamanoIconos;
        if (_botonPausa != null) { _botonPausa.anchoredPosition = new Vector2(-hueco, -hueco); }
        if (_botonInfo != null) { _botonInfo.anchoredPosition = new Vector2(hueco, -hueco); }

        // Capa con un velo translúcido: el juego sigue visible detrás.
        Transform panelExistente = canvasObj.transform.Find("Panel");
        _panel = panelExistente != null ? panelExistente.gameObject : new GameObject("Panel", typeof(Image));
        if (panelExistente == null)
        {
            _panel.transform.SetParent(canvasObj.transform, false);

            RectTransform panelRT = _panel.GetComponent<RectTransform>();
            panelRT.anchorMin = Vector2.zero;
            panelRT.anchorMax = Vector2.one;
            panelRT.offsetMin = Vector2.zero;
            panelRT.offsetMax = Vector2.zero;
        }

        _panel.GetComponent<Image>().color = new Color(0.010f, 0.015f, 0.050f, 0.55f); // Velo azul oscuro suave

        // Título: queda fuera del menú, arriba del todo.
        _titulo = CrearTexto(_panel.transform, "Titulo", Localizacion.T("pausa"), 64, new Vector2(0.5f, 1f), new Vector2(0f, -160f), FontStyle.Bold);

        ConstruirPistas();

        // Opciones apiladas en el centro, de arriba abajo
        _textos = new Text[_opciones.Length];
        for (int i = 0; i < _opciones.Length; i++)
        {
            // The 85-unit step gives y = 110, 25, -60, -145, -230 for the five options.
            _textos[i] = CrearTexto(_panel.transform, "Opcion_" + i, _opciones[i], 42, new Vector2(0.5f, 0.5f), new Vector2(0f, 110f - i * 85f), FontStyle.Normal);
        }
    }

    /// <summary>Pistas del mando abajo del todo: este menú manda con el stick y A. Se rehacen en su
    /// sitio si el idioma cambia en Ajustes con el menú abierto.</summary>
    private void ConstruirPistas()
    {
        _idiomaPistas = SistemaGuardado.Ajustes.idioma;
        UiPistasBotones.Construir(_panel.transform, new[] { "BotonStick", "BotonA" }, new[] { "pista_navegar", "pista_aceptar" }, 1.45f);
    }

    /// <summary>Crea un objeto de texto (Text) centrado en su ancla para los menús de pausa.</summary>
    private Text CrearTexto(Transform padre, string nombre, string contenido, int tamano, Vector2 ancla, Vector2 desplazamiento, FontStyle estilo)
    {
        Transform existente = padre.Find(nombre);
        if (existente != null)
        {
            // An existing object is returned unchanged, so the content, size and position passed
            // in apply only on first creation.
            return existente.GetComponent<Text>();
        }

        GameObject obj = new GameObject(nombre, typeof(Text));
        obj.transform.SetParent(padre, false);

        RectTransform rt = obj.GetComponent<RectTransform>();
        rt.anchorMin = ancla;
        rt.anchorMax = ancla;
        rt.anchoredPosition = desplazamiento;
        rt.sizeDelta = new Vector2(800, 100);       // Un poco más alto para acomodar tamaños grandes

        Text txt = obj.GetComponent<Text>();
        txt.text = contenido;
        TipografiaLumi.Aplicar(txt);
        txt.fontSize = tamano;
        txt.fontStyle = estilo;
        txt.color = ColorNormal;
        txt.alignment = TextAnchor.MiddleCenter;  // Centrado matematico preciso
        return txt;
    }
}
