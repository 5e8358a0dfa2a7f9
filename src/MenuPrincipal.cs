using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

/// <summary>
/// Menú principal 3D — el comienzo de la aventura de Lumi.
///
/// El titular declara el nombre del juego y el subtítulo nombra el mundo en que Lumi vive;
/// la opción con foco se resalta con color, pulso y escala.
///
///   - El Canvas se CONSTRUYE por código si falta: así el juego nunca queda sin menú.
///   - Navegación con mando (cruceta, stick, A/Start), teclado, ratón o dedo, y con el
///     haz de luz: mantener la luz concentrada sobre una opción la confirma.
///   - Una fila de banderas permite cambiar de idioma sin ir a Ajustes.
///   - Los rótulos de las opciones son claves y cada frame se reescriben desde Localizacion.T.
/// </summary>
public class MenuPrincipal : MonoBehaviour
{
    private const string TituloJuego = "A Light for Lumi";
    private const string SubtituloJuego = "Where the Dragonflies Sleep";

    // Claves de Localizacion; el orden manda (lo usa Aceptar).
    private readonly string[] _opciones = { "empezar", "continuar", "niveles", "como_jugar", "historia", "ajustes", "salir" };

    [Tooltip("Segundos manteniendo la luz concentrada (RT) sobre una opción para confirmarla — como cargar un cristal.")]
    public float tiempoConfirmarConLuz = 0.55f;

    private Text[] _textos;
    private int _indice;
    private float _bloqueoNavegacion;
    private float _cargaConfirmacion;
    private bool _luzSobreOpcion;

    // Colores del título, subtítulo y resaltado de opciones.
    private static readonly Color ColorNormal = new Color(0.72f, 0.75f, 0.83f, 0.8f);
    private static readonly Color ColorResaltado = new Color(1f, 0.84f, 0.4f);
    private static readonly Color ColorTitulo = new Color(1f, 0.95f, 0.82f);
    private static readonly Color ColorSubtitulo = new Color(0.82f, 0.84f, 0.95f, 0.85f);
    private int _ultimaOpcionLuz = -1;

    // La película de arranque se muestra una sola vez por sesión.
    private static bool _peliculaDeArranqueVista;
    private int _indiceSonado;

    // ======================================================================
    //  BANDERAS (idioma rápido): el jugador cambia de idioma SIN irse a Ajustes.
    // ======================================================================
    // Orden visual de las banderas = EN · ES · DE.
    private static readonly string[] Banderas = { "EN", "ES", "DE" };
    /// <summary>
    /// Maps flag position to the language index stored in Ajustes.idioma. It must keep the same
    /// length and order as Banderas: the first flag, EN, writes 1.
    /// </summary>
    private static readonly int[]    IdiomaDeBandera = { 1, 0, 2 }; // EN→Ingles(1), ES→Castellano(0), DE→Aleman(2)
    private const float AnchoBandera = 84f;
    private const float AltoBandera = 56f;
    private const float PasoBandera = 116f;
    private Image[] _banderas;
    private Image _marcoFoco;        // marco dorado que envuelve la bandera con foco
    private Image _brilloFoco;       // aura detrás del marco
    private bool _enBanderas;         // true si el foco está en la fila de Banderas (modo independiente de _indice)
    private int _banderaFoco;
    private Transform _canvasMenu;    // guardado para regenerar pistas al cambiar idioma

    /// <summary>Salta la película de arranque.</summary>
    public static void SaltarPeliculaDeArranque() => _peliculaDeArranqueVista = true;

    private void Awake()
    {
        ConstruirUI();

        // Con avance ya hecho el cursor empieza en Continuar, no en Empezar.
        if (HayProgreso())
        {
            // Index 1 is "continuar" in _opciones. _indiceSonado matches it, so no selection sound
            // plays on start.
            _indice = 1;
            _indiceSonado = 1;
        }

        FondoAnimadoMenu.Crear();

        // Al arrancar se muestra la película, si existe, una sola vez.
        if (!_peliculaDeArranqueVista && IntroHistoria.HayPelicula)
        {
            // The static flag is set before Mostrar, so reloading this scene in the same session
            // does not replay the film.
            _peliculaDeArranqueVista = true;
            IntroHistoria.Mostrar(null);
        }
    }

    private void Update()
    {
        // Con un panel abierto encima, el menú no lee entrada.
        if (ComoSeJuegaLumi.Abierta || IntroHistoria.Abierta || ListaNivelesDemo.Abierta) return;

        // La ventana de confirmación de Empezar caduca (tiempo sin escalar).
        if (_confirmarEmpezarHasta > 0f && Time.unscaledTime> _confirmarEmpezarHasta) _confirmarEmpezarHasta = 0f;

        // Durante la introducción contextual el menú queda pasivo: solo se diluyen las opciones.
        if (AyudaContextual.IntroActiva)
        {
            for (int k = 0; k < _textos.Length; k++)
            {
                if (_textos[k] == null) continue;
                Color c = _textos[k].color;
                // Alpha fades at 6 per second with no input read. Full colour comes back on the
                // first normal frame, when the loop below rewrites it.
                _textos[k].color = new Color(c.r, c.g, c.b, Mathf.MoveTowards(c.a, 0f, 6f * Time.deltaTime));
            }
            return;
        }

        ActualizarBanderas();
        LeerNavegacion();
        SeleccionarConLaLuz();
        ConfirmarConcentrando();
        LeerPuntero();

        // One selection sound per change of _indice, whatever moved it. Moves inside the flag row
        // call Seleccionar themselves, since _indice stays put there.
        if (_indice != _indiceSonado)
        {
            GestorAudio.Seleccionar();
            _indiceSonado = _indice;
        }

        // Charge fraction from 0 to 1. The 0.05 floor keeps a zero or negative
        // tiempoConfirmarConLuz from dividing by zero. With the default 0.55 s, holding for 0.275
        // s gives 0.5: halfway to white and 0.09 extra scale.
        float carga = Mathf.Clamp01(_cargaConfirmacion / Mathf.Max(0.05f, tiempoConfirmarConLuz));
        for (int i = 0; i < _textos.Length; i++)
        {
            bool focoMando = i == _indice && !_enBanderas;
            Color c = focoMando ? ColorResaltado : ColorNormal;
            // The pulse is ±4 % at 4 rad/s, about 1.57 s per cycle.
            float escala = focoMando
                ? 1f + 0.04f * Mathf.Sin(Time.time * 4f)
                : 1f;
            if (focoMando && carga > 0f)
            {
                c = Color.Lerp(ColorResaltado, Color.white, carga);
                escala += carga * 0.18f;
            }
            // Rewriting every frame makes a language change from the flags show at once. Option 0
            // shows the confirmation key while the window is armed.
            _textos[i].text = (i == 0 && _confirmarEmpezarHasta > 0f)
                ? Localizacion.T("empezar_seguro")
                : Localizacion.T(_opciones[i]);
            _textos[i].color = c;
            _textos[i].transform.localScale = Vector3.one * escala;
        }
    }

    // Mantener la luz (RT) concentrada sobre la opción activa la CARGA y se confirma como si
    // se aceptase con A. Soltar o apuntar a otro sitio descarga: el gesto hay que sostenerlo.
    private void ConfirmarConcentrando()
    {
        // Charging needs EntradaJoyCon, the beam on the focused option and Concentracion above
        // 0.55. If any is missing, the charge drains instead.
        if (EntradaJoyCon.Instancia != null && _luzSobreOpcion && EntradaJoyCon.Instancia.Concentracion > 0.55f)
        {
            _cargaConfirmacion += Time.deltaTime;
            if (_cargaConfirmacion >= tiempoConfirmarConLuz)
            {
                // The charge is reset before Aceptar, so a panel or scene opened by the option
                // never starts with a full charge. The return skips the drain branch.
                _cargaConfirmacion = 0f;
                GestorVibracion.Cristal(); // confirmación con luz
                Aceptar();
                return;
            }
        }
        else
        {
            // Draining runs 2.5 times faster than filling, so a full 0.55 s charge empties in 0.22
            // s once the beam leaves or concentration drops.
            _cargaConfirmacion = Mathf.Max(0f, _cargaConfirmacion - Time.deltaTime * 2.5f);
        }
    }

    // El haz de luz selecciona la opción sobre la que pasa su punto de foco.
    // La navegación con stick/flechas sigue intacta.
    private void SeleccionarConLaLuz()
    {
        _luzSobreOpcion = false;
        HazDeLuz haz = HazDeLuz.Instancia;
        if (haz == null || Camera.main == null || !haz.Encendido)
        {
            _ultimaOpcionLuz = -1;
            return;
        }

        // Proyección a pantalla del punto de foco del haz.
        Vector2 puntaScreen = Camera.main.WorldToScreenPoint(haz.PuntoFoco);

        int opcion = -1;
        for (int i = 0; i < _textos.Length; i++)
        {
            // The 260 x 42 half-extents around the text pivot are the same box LeerPuntero uses.
            // The null camera matches the overlay canvas.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_textos[i].rectTransform, puntaScreen, null, out Vector2 local)
                && Mathf.Abs(local.x) < 260f && Mathf.Abs(local.y) < 42f)
            {
                opcion = i;
                break;
            }
        }

        // Focus moves only when the beam enters a different option. If the stick moves focus away,
        // a beam resting on the old option neither takes focus back nor charges it.
        if (opcion != -1 && opcion != _ultimaOpcionLuz)
        {
            _indice = opcion;
            _enBanderas = false; // mismo criterio que el ratón: la mano (luz o dedo) manda en el menú
        }
        _luzSobreOpcion = opcion != -1 && opcion == _indice;
        _ultimaOpcionLuz = opcion;
    }

    /// <summary>Navegación agnóstica del dispositivo de entrada:
    /// - Mando: cruceta o stick izquierdo; confirmar A o Start.
    /// - Teclado: WASD y flechas; confirmar Espacio o Enter.</summary>
    private void LeerNavegacion()
    {
        _bloqueoNavegacion -= Time.deltaTime;

        int pasos = 0;               // navegación vertical por las opciones
        int pasoLateral = 0;         // navegación horizontal por la fila de banderas
        bool confirmar = false;

        Gamepad mando = Gamepad.current;
        Keyboard teclado = Keyboard.current;

        if (mando != null)
        {
            if (mando.dpad.down.wasPressedThisFrame) pasos = 1;
            if (mando.dpad.up.wasPressedThisFrame)   pasos = -1;
            if (mando.dpad.right.wasPressedThisFrame) pasoLateral = 1;   // → a la siguiente bandera
            if (mando.dpad.left.wasPressedThisFrame)  pasoLateral = -1;  // ← a la anterior

            // Stick izquierdo con bloqueo de repetición.
            Vector2 stick = mando.leftStick.ReadValue();
            if (_bloqueoNavegacion <= 0f && Mathf.Abs(stick.y) > 0.6f)
            {
                pasos = stick.y < 0f ? 1 : -1;
                // The 0.32 s block only throttles the stick; d-pad and keys fire once per press.
                // When both axes pass 0.6, vertical wins.
                _bloqueoNavegacion = 0.32f;
            }
            else if (_bloqueoNavegacion <= 0f && Mathf.Abs(stick.x) > 0.6f)
            {
                pasoLateral = stick.x > 0f ? 1 : -1;
                _bloqueoNavegacion = 0.32f;
            }

            if (BotonesMando.Aceptar(mando).wasPressedThisFrame || mando.startButton.wasPressedThisFrame)
            {
                confirmar = true;
            }
        }

        if (teclado != null)
        {
            // The keyboard is read after the pad, so its direction overrides the pad's when both
            // are pressed in the same frame.
            if (teclado.downArrowKey.wasPressedThisFrame || teclado.sKey.wasPressedThisFrame) pasos = 1;
            if (teclado.upArrowKey.wasPressedThisFrame || teclado.wKey.wasPressedThisFrame)   pasos = -1;
            if (teclado.rightArrowKey.wasPressedThisFrame || teclado.dKey.wasPressedThisFrame) pasoLateral = 1;
            if (teclado.leftArrowKey.wasPressedThisFrame || teclado.aKey.wasPressedThisFrame)  pasoLateral = -1;
            if (teclado.enterKey.wasPressedThisFrame || teclado.spaceKey.wasPressedThisFrame)  confirmar = true;
        }

        // Modo "en la fila de banderas": solo navegación horizontal + confirmar; arriba/abajo
        // sale de la fila y vuelve al menú principal.
        if (_enBanderas)
        {
            if (pasoLateral != 0 && _banderas != null)
            {
                // The row clamps at its ends instead of wrapping.
                _banderaFoco = Mathf.Clamp(_banderaFoco + pasoLateral, 0, _banderas.Length - 1);
                GestorAudio.Seleccionar();
            }
            if (pasos != 0)
            {
                _enBanderas = false;
                // The flag row sits at both ends of the option loop. Leaving it upward lands on
                // the last visible option, downward on the first.
                _indice = pasos < 0 ? UltimaVisible() : PrimeraVisible();
            }
            if (confirmar)
            {
                CambiarIdioma(IdiomaDeBandera[_banderaFoco]);
            }
            return;
        }

        // Modo "en las opciones principales": los extremos comunican con las banderas.
        // Al bajar desde la última opción visible o subir desde la primera, la selección
        // pasa a la fila de banderas en lugar de dar la vuelta.
        if (pasos != 0)
        {
            // Only when no flag row exists does an end fall through to the wrapping step below.
            bool irABanderas = (pasos > 0 && _indice == UltimaVisible())
                            || (pasos < 0 && _indice == PrimeraVisible());
            if (_banderas != null && irABanderas)
            {
                _enBanderas = true;
                // Entering the row focuses the flag of the current language, or the first flag if
                // none matches.
                _banderaFoco = BanderaDelIdioma(SistemaGuardado.Ajustes.idioma);
                GestorAudio.Seleccionar();
            }
            else
            {
                // Se salta las opciones no visibles.
                for (int salto = 0; salto < _opciones.Length; salto++)
                {
                    // Adding the length keeps the modulo non-negative: stepping up from 0 gives (0
                    // - 1 + 7) % 7 = 6.
                    _indice = (_indice + pasos + _opciones.Length) % _opciones.Length;
                    if (Visible(_indice)) break;
                }
            }
        }
        if (confirmar) Aceptar();
    }

    private bool Visible(int i) => _textos[i] != null && _textos[i].gameObject.activeInHierarchy;
    /// <summary>
    /// Falls back to 0 or the last index when no option is visible.
    /// </summary>
    private int PrimeraVisible() { for (int i = 0; i < _textos.Length; i++) if (Visible(i)) return i; return 0; }
    private int UltimaVisible()  { for (int i = _textos.Length - 1; i >= 0; i--) if (Visible(i)) return i; return _textos.Length - 1; }

    /// <summary>Ratón y dedo en pantalla táctil.</summary>
    private void LeerPuntero()
    {
        if (!EntradaPuntero.PulsadoEsteFrame) return;
        // Same hit box as the beam. A press selects and confirms in one go and pulls focus out of
        // the flag row.
        int i = EntradaPuntero.TextoBajoPuntero(_textos, 260f, 42f);
        if (i == -1) return;
        _indice = i;
        _enBanderas = false;
        Aceptar();
    }

    private void Aceptar()
    {
        GestorAudio.Confirmar();
        // Case numbers are positions in _opciones; reordering the keys means reordering these
        // cases.
        switch (_indice)
        {
            case 0:
                Empezar();
                break;
            case 1:
                Continuar();
                break;
            case 2:
                // Lista de niveles de la demo.
                ListaNivelesDemo.Mostrar();
                break;
            case 3:
                ComoSeJuegaLumi.Mostrar();
                break;
            case 4:
                IntroHistoria.Mostrar(null);
                break;
            case 5:
                SceneManager.LoadScene("Ajustes");
                break;
            case 6:
                Salir();
                break;
        }
    }

    /// <summary>Hay avance que vaya a perderse: algún nivel completado o alguna
    /// luciérnaga recogida. Con el guardado vacío "Empezar" es inofensivo y no pregunta.</summary>
    private static bool HayProgreso()
        => SistemaGuardado.Datos.nivelesCompletados.Count > 0
           || SistemaGuardado.Datos.luciernagasRecogidas.Count > 0;

    // Hasta cuándo se espera el segundo click de confirmación (tiempo sin escalar).
    private float _confirmarEmpezarHasta;

    private void Empezar()
    {
        // With progress, the first press only arms a 3 s window and the label switches to
        // "empezar_seguro". A second press inside the window resets, and Update disarms it once
        // the window expires.
        if (HayProgreso() && _confirmarEmpezarHasta <= 0f)
        {
            // Primer click con avance: el rótulo del botón pasa a pedir confirmación y solo
            // un segundo click dentro de la ventana reinicia. Esperar la ventana lo deja como estaba.
            _confirmarEmpezarHasta = Time.unscaledTime + 3f;
            return;
        }
        _confirmarEmpezarHasta = 0f;
        // Empezar = intento NUEVO; el progreso viejo se borra, conservando si la intro ya se vio.
        bool introYaVista = SistemaGuardado.Datos.introVista;
        SistemaGuardado.BorrarProgreso();
        SistemaGuardado.Datos.introVista = introYaVista;
        SistemaGuardado.GuardarAjustes();
        Continuar();
    }

    private void Continuar()
    {
        // Si hay película de arranque, la intro ya se presentó: se marca como vista.
        // Si no, la presentación se muestra la primera vez y al terminar se va al selector.
        if (!SistemaGuardado.Datos.introVista && IntroHistoria.HayPelicula)
        {
            SistemaGuardado.Datos.introVista = true;
            SistemaGuardado.GuardarAjustes();
        }
        else if (!SistemaGuardado.Datos.introVista)
        {
            // The scene load waits for the story to close. While IntroHistoria.Abierta holds,
            // Update reads no menu input.
            IntroHistoria.Mostrar(() =>
            {
                SistemaGuardado.Datos.introVista = true;
                SistemaGuardado.GuardarAjustes();
                SceneManager.LoadScene("SeleccionNiveles");
            });
            return;
        }
        SceneManager.LoadScene("SeleccionNiveles");
    }

    /// <summary>Carga la primera escena de la build (salvo la de pruebas) cuyo nivel no esté
    /// completado; si todos lo están, la escena 1.</summary>
    private void CargarSiguienteNivel()
    {
        int total = SceneManager.sceneCountInBuildSettings;
        // Build index 0 is never considered, and neither is any path containing "PruebaSistemas".
        for (int i = 1; i < total; i++)
        {
            string ruta = SceneUtility.GetScenePathByBuildIndex(i);
            if (ruta.Contains("PruebaSistemas")) continue;
            if (!SistemaGuardado.NivelCompletado(Path.GetFileNameWithoutExtension(ruta)))
            {
                SceneManager.LoadScene(i);
                return;
            }
        }
        SceneManager.LoadScene(1);
    }

    private void Salir()
    {
        Debug.Log("[Lumi] Saliendo del juego.");
        Application.Quit();
    }

    /// <summary>Construye (o reutiliza) el Canvas del menú: título, subtítulo, opciones,
    /// pistas de botones y fila de banderas.</summary>
    public void ConstruirUI()
    {
        // Every element is looked up by name before being created, so a scene canvas is reused and
        // a second call adds no duplicates. Reused elements get the same layout as new ones.
        GameObject canvas = GameObject.Find("CanvasMenu");
        if (canvas == null)
        {
            canvas = new GameObject("CanvasMenu", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler escalador = canvas.GetComponent<CanvasScaler>();
            escalador.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            escalador.referenceResolution = new Vector2(1920f, 1080f);
        }

        Transform tituloT = canvas.transform.Find("Titulo");
        Text titulo = tituloT != null
            ? tituloT.GetComponent<Text>()
            : CrearTexto(canvas.transform, "Titulo", TituloJuego, 88, ColorTitulo, new Vector2(0.5f, 1f), new Vector2(0f, -140f), FontStyle.Bold);
        if (titulo != null)
        {
            titulo.text = TituloJuego;
            titulo.fontSize = 88;
            titulo.horizontalOverflow = HorizontalWrapMode.Overflow;
            RectTransform rt = titulo.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(1400f, 120f);
            rt.anchoredPosition = new Vector2(0f, -140f);
        }

        Transform subtituloT = canvas.transform.Find("Subtitulo");
        Text subtitulo = subtituloT != null
            ? subtituloT.GetComponent<Text>()
            : CrearTexto(canvas.transform, "Subtitulo", SubtituloJuego, 34, ColorSubtitulo, new Vector2(0.5f, 1f), new Vector2(0f, -218f), FontStyle.Normal);
        if (subtitulo != null)
        {
            subtitulo.text = SubtituloJuego;
            subtitulo.fontSize = 34;
            subtitulo.color = ColorSubtitulo;
            subtitulo.horizontalOverflow = HorizontalWrapMode.Overflow;
            RectTransform rt = subtitulo.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(1400f, 50f);
            rt.anchoredPosition = new Vector2(0f, -218f);
        }

        _textos = new Text[_opciones.Length];
        for (int i = 0; i < _opciones.Length; i++)
        {
            Transform existente = canvas.transform.Find("Opcion_" + _opciones[i]);
            if (existente != null)
            {
                _textos[i] = existente.GetComponent<Text>();
            }
            else
            {
                // Options step 75 units downward: option 0 sits at y 175, option 6 at y -275.
                _textos[i] = CrearTexto(canvas.transform, "Opcion_" + _opciones[i], Localizacion.T(_opciones[i]), 42, ColorNormal,
                    new Vector2(0.78f, 0.5f), new Vector2(-55f, 175f - i * 75f), FontStyle.Normal);
            }
            RectTransform rt = _textos[i].rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.78f, 0.5f);
            rt.sizeDelta = new Vector2(460f, 110f);
            rt.anchoredPosition = new Vector2(-55f, 175f - i * 75f);
            _textos[i].alignment = TextAnchor.MiddleRight;
        }

        if (titulo != null) ZonaSegura.Meter(titulo.GetComponent<RectTransform>());
        if (subtitulo != null) ZonaSegura.Meter(subtitulo.GetComponent<RectTransform>());
        foreach (Text texto in _textos)
        {
            if (texto != null) ZonaSegura.Meter(texto.GetComponent<RectTransform>());
        }

        // The same arguments are repeated in CambiarIdioma; keep both in step.
        UiPistasBotones.Construir(canvas.transform, new[] { "BotonStick", "BotonA" }, new[] { "pista_navegar", "pista_aceptar" }, 1.35f);
        UiPistasBotones.PonerFlechas(canvas.transform, "BotonStick", true);
        ConstruirBanderas(canvas.transform);
        // Kept so CambiarIdioma can rebuild the hints on the same canvas.
        _canvasMenu = canvas.transform;
    }

    /// <summary>Rectángulo (marco o aura) que sigue a la bandera con foco; nace transparente.</summary>
    private static Image CrearRectFoco(Transform fila, string nombre, float extra)
    {
        Transform t = fila.Find(nombre);
        if (t == null)
        {
            t = new GameObject(nombre, typeof(Image)).transform;
            t.SetParent(fila, false);
        }
        RectTransform rt = (RectTransform)t;
        rt.anchorMin = rt.anchorMax = new Vector2(0f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(AnchoBandera + extra, AltoBandera + extra);
        Image imagen = t.GetComponent<Image>();
        imagen.sprite = null;
        // Starts transparent. Only ActualizarBanderas raises alpha, and only while focus is in the
        // row.
        imagen.color = new Color(1f, 0.86f, 0.45f, 0f);
        // Frames and flags do not block raycasts; flag clicks are tested by rectangle in
        // ActualizarBanderas.
        imagen.raycastTarget = false;
        return imagen;
    }

    private static int BanderaDelIdioma(int idioma)
    {
        for (int i = 0; i < IdiomaDeBandera.Length; i++)
        {
            if (IdiomaDeBandera[i] == idioma) return i;
        }
        return 0;
    }

    private void ConstruirBanderas(Transform canvas)
    {
        Transform fila = canvas.Find("Banderas");
        if (fila == null)
        {
            fila = new GameObject("Banderas", typeof(RectTransform)).transform;
            fila.SetParent(canvas, false);
        }
        RectTransform rtFila = (RectTransform)fila;
        rtFila.pivot = new Vector2(1f, 0f);
        rtFila.anchorMin = rtFila.anchorMax = new Vector2(1f, 0f);
        // Three flags give 116 * 2 + 84 = 316 units. With a bottom-right pivot, the row grows
        // leftward from the corner offset.
        rtFila.sizeDelta = new Vector2(PasoBandera * (Banderas.Length - 1) + AnchoBandera, AltoBandera);
        rtFila.anchoredPosition = new Vector2(-100f, 60f);

        _brilloFoco = CrearRectFoco(fila, "BrilloFoco", 26f);
        _marcoFoco = CrearRectFoco(fila, "MarcoFoco", 10f);
        // Later siblings draw on top, so the aura goes first, the frame second, then the flags.
        _brilloFoco.transform.SetAsFirstSibling();
        _marcoFoco.transform.SetSiblingIndex(1);

        _banderas = new Image[Banderas.Length];
        for (int i = 0; i < Banderas.Length; i++)
        {
            Transform t = fila.Find("Bandera" + Banderas[i]);
            if (t == null)
            {
                t = new GameObject("Bandera" + Banderas[i], typeof(Image)).transform;
                t.SetParent(fila, false);
            }
            RectTransform rt = (RectTransform)t;
            rt.pivot = new Vector2(0f, 0.5f);
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 0.5f);
            rt.sizeDelta = new Vector2(AnchoBandera, AltoBandera);
            rt.anchoredPosition = new Vector2(i * PasoBandera, 0f);
            Image imagen = t.GetComponent<Image>();
            imagen.sprite = Resources.Load<Sprite>("Bandera" + Banderas[i]);
            imagen.preserveAspect = true;
            imagen.raycastTarget = false;
            _banderas[i] = imagen;
        }
    }

    /// <summary>Resalta la bandera del idioma actual y la que tiene foco, atiende el clic
    /// sobre una bandera y anima marco y aura alrededor de la bandera con foco.</summary>
    private void ActualizarBanderas()
    {
        if (_banderas == null) return;

        int idiomaActual = SistemaGuardado.Ajustes.idioma;
        for (int i = 0; i < _banderas.Length; i++)
        {
            Image bandera = _banderas[i];
            if (bandera == null) continue;

            bool activa = IdiomaDeBandera[i] == idiomaActual;
            bool conFoco = _enBanderas && i == _banderaFoco;
            bandera.color = new Color(1f, 1f, 1f, activa || conFoco ? 1f : 0.45f);
            float objetivo = activa ? 1.12f : 1f;
            // The active flag eases to 1.12 at 2 units per second, so the 0.12 step takes 0.06 s.
            float escala = Mathf.MoveTowards(bandera.transform.localScale.x, objetivo, 2f * Time.unscaledDeltaTime);
            bandera.transform.localScale = Vector3.one * escala;

            // A click on the current flag is ignored and nothing is saved again. Clicks work even
            // when focus is not in the row.
            if (EntradaPuntero.PulsadoEsteFrame && !activa
                && RectTransformUtility.RectangleContainsScreenPoint(bandera.rectTransform, EntradaPuntero.Posicion, null))
            {
                CambiarIdioma(IdiomaDeBandera[i]);
            }
        }

        if (_marcoFoco != null && _brilloFoco != null)
        {
            float pulso = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 4f);
            float escalaFoco = _banderas[_banderaFoco].transform.localScale.x;
            // Flags pivot on their left edge and scale from it, while the frame pivots on its
            // centre. The centre is therefore half the scaled width in: a focused flag at 1.12
            // sits 84 * 1.12 / 2 = 47.04 from its left edge.
            Vector2 posicion = new Vector2(_banderaFoco * PasoBandera + AnchoBandera * escalaFoco * 0.5f, 0f);
            // Frame alpha pulses between 0.85 and 1, the aura between 0.18 and 0.35.
            foreach ((Image imagen, float alfa) in new[] { (_marcoFoco, 0.85f + 0.15f * pulso), (_brilloFoco, 0.18f + 0.17f * pulso) })
            {
                Color c = imagen.color;
                // Outside the row both fade to 0 at 6 per second, so they vanish when focus
                // returns to the options.
                c.a = Mathf.MoveTowards(c.a, _enBanderas ? alfa : 0f, 6f * Time.unscaledDeltaTime);
                imagen.color = c;
                imagen.rectTransform.anchoredPosition = posicion;
                imagen.rectTransform.localScale = Vector3.one * escalaFoco;
            }
        }
    }

    private void CambiarIdioma(int idioma)
    {
        SistemaGuardado.Ajustes.idioma = idioma;
        SistemaGuardado.GuardarAjustes();
        GestorAudio.Confirmar();
        // Las pistas de botones se regeneran en el idioma nuevo.
        if (_canvasMenu != null)
        {
            UiPistasBotones.Construir(_canvasMenu, new[] { "BotonStick", "BotonA" }, new[] { "pista_navegar", "pista_aceptar" }, 1.35f);
            UiPistasBotones.PonerFlechas(_canvasMenu, "BotonStick", true);
        }
    }

    private Text CrearTexto(Transform padre, string nombre, string contenido, int tamano, Color color, Vector2 ancla, Vector2 desplazamiento, FontStyle estilo)
    {
        GameObject go = new GameObject(nombre, typeof(Text));
        go.transform.SetParent(padre, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = ancla;
        rt.anchorMax = ancla;
        rt.anchoredPosition = desplazamiento;
        rt.sizeDelta = new Vector2(700f, 110f);
        Text texto = go.GetComponent<Text>();
        texto.text = contenido;
        TipografiaLumi.Aplicar(texto);
        texto.fontSize = tamano;
        texto.fontStyle = estilo;
        texto.color = color;
        texto.alignment = TextAnchor.MiddleCenter;
        return texto;
    }
}
