using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Pantalla de ajustes construida por código, con el estilo del menú de pausa.
/// Vive en la escena "Ajustes" (al salir vuelve al menú principal) o se abre encima de la
/// escena actual con AbrirOverlay (al salir se cierra y el menú de pausa sigue abierto).
/// Arriba/abajo eligen la opción; izquierda/derecha cambian su valor, que se guarda al momento.
/// </summary>
public class AjustesMenu : MonoBehaviour
{
    /// <summary>Opciones en el orden de la tabla de Localizacion; cada clave es también su rótulo.</summary>
    private readonly string[] _opciones = { "sens_luz", "sens_viento", "vibracion", "vol_musica", "vol_efectos", "vol_ambiente", "idioma", "subtitulos", "postproceso", "volver" };

    // Cada idioma se muestra con su propio nombre (0 ES, 1 EN, 2 DE).
    private static readonly string[] NombresIdioma = { "Español", "English", "Deutsch" };
    private static readonly string[] ClavesVibracion = { "vib_apagada", "vib_suave", "vib_encendida" };

    // Color del texto normal y del resaltado (amarillo del tema), los del menú de pausa.
    private static readonly Color ColorNormal = new Color(0.72f, 0.75f, 0.83f, 0.85f);
    private static readonly Color ColorResaltado = new Color(1f, 0.84f, 0.4f);

    private static AjustesMenu _overlay;    // La instancia abierta con AbrirOverlay, si la hay

    private Transform _canvas;
    private Text _titulo;
    private Text[] _textos;                 // Un Text por cada opción
    private int _indice;                    // Opción actualmente resaltada
    private float _bloqueoNavegacion;       // Evita pasar varias opciones con un tirón del stick

    /// <summary>True mientras los ajustes están abiertos encima de otra escena.</summary>
    public static bool OverlayActivo => _overlay != null;

    /// <summary>Tiempo sin escala del último cierre del overlay: el menú de pausa ignora esa misma pulsación.</summary>
    public static float UltimoCierre { get; private set; } = -1f;

    /// <summary>Abre los ajustes encima de la escena actual; si ya están abiertos no hace nada.</summary>
    public static void AbrirOverlay()
    {
        if (_overlay != null)
        {
            return;
        }

        _overlay = new GameObject("AjustesOverlay").AddComponent<AjustesMenu>();
    }

    private void Awake()
    {
        ConstruirUI();
        EntradaJoyCon.Bloqueada = true;     // Mientras hay ajustes, los mandos no mueven el juego
    }

    private void OnDestroy()
    {
        EntradaJoyCon.Bloqueada = false;
    }

    private void Update()
    {
        // Tiempo sin escala: el overlay se usa con el juego en pausa (timeScale = 0).
        _bloqueoNavegacion -= Time.unscaledDeltaTime;

        int moverIndice = 0;
        int cambio = 0;
        bool confirmar = false;
        bool salir = false;

        // La B del Joy-Con se sigue leyendo con EntradaJoyCon bloqueada.
        EntradaJoyCon joy = EntradaJoyCon.Instancia;
        if (joy != null && joy.BotonBJoyCon) { salir = true; }

        Gamepad mando = Gamepad.current;
        if (mando != null)
        {
            if (mando.dpad.down.wasPressedThisFrame) { moverIndice = 1; }
            if (mando.dpad.up.wasPressedThisFrame) { moverIndice = -1; }
            if (mando.dpad.right.wasPressedThisFrame) { cambio = 1; }
            if (mando.dpad.left.wasPressedThisFrame) { cambio = -1; }
            Vector2 stick = mando.leftStick.ReadValue();
            if (_bloqueoNavegacion <= 0f && Mathf.Abs(stick.y) > 0.6f)
            {
                moverIndice = stick.y < 0f ? 1 : -1;
                _bloqueoNavegacion = 0.32f;
            }
            else if (_bloqueoNavegacion <= 0f && Mathf.Abs(stick.x) > 0.6f)
            {
                cambio = stick.x > 0f ? 1 : -1;
                _bloqueoNavegacion = 0.32f;
            }
            if (BotonesMando.Aceptar(mando).wasPressedThisFrame) { confirmar = true; }
            if (BotonesMando.Cancelar(mando).wasPressedThisFrame) { salir = true; }
        }

        Keyboard teclado = Keyboard.current;
        if (teclado != null)
        {
            if (teclado.downArrowKey.wasPressedThisFrame || teclado.sKey.wasPressedThisFrame) { moverIndice = 1; }
            if (teclado.upArrowKey.wasPressedThisFrame || teclado.wKey.wasPressedThisFrame) { moverIndice = -1; }
            if (teclado.rightArrowKey.wasPressedThisFrame || teclado.dKey.wasPressedThisFrame) { cambio = 1; }
            if (teclado.leftArrowKey.wasPressedThisFrame || teclado.aKey.wasPressedThisFrame) { cambio = -1; }
            if (teclado.enterKey.wasPressedThisFrame || teclado.spaceKey.wasPressedThisFrame) { confirmar = true; }
            if (teclado.escapeKey.wasPressedThisFrame || teclado.bKey.wasPressedThisFrame) { salir = true; }
        }

        if (EntradaPuntero.PulsadoEsteFrame)
        {
            // Un clic elige la opción; sobre "volver", además, sale.
            int indice = EntradaPuntero.TextoBajoPuntero(_textos, 400f, 30f);
            if (indice != -1)
            {
                _indice = indice;
                confirmar = true;
            }
        }

        if (salir || (confirmar && _opciones[_indice] == "volver"))
        {
            Salir();
            return;
        }

        if (moverIndice != 0)
        {
            _indice = (_indice + moverIndice + _opciones.Length) % _opciones.Length;
            GestorAudio.Seleccionar();
        }

        if (cambio != 0)
        {
            Cambiar(cambio);
        }

        // Rótulos y valores se localizan cada frame: un cambio de idioma se ve al instante.
        _titulo.text = Localizacion.T("ajustes");
        for (int i = 0; i < _textos.Length; i++)
        {
            bool elegida = i == _indice;
            string valor = Valor(_opciones[i]);
            _textos[i].text = valor == null ? Localizacion.T(_opciones[i]) : Localizacion.T(_opciones[i]) + ":  " + valor;
            _textos[i].color = elegida ? ColorResaltado : ColorNormal;

            // Pequeña pulsación de escala en la opción elegida
            float escala = elegida ? 1f + 0.04f * Mathf.Sin(Time.unscaledTime * 4f) : 1f;
            _textos[i].transform.localScale = Vector3.one * escala;
        }
    }

    /// <summary>Sale: el overlay se cierra y la escena de ajustes vuelve al menú principal.</summary>
    private void Salir()
    {
        GestorAudio.Confirmar();
        if (_overlay == this)
        {
            UltimoCierre = Time.unscaledTime;
            Destroy(gameObject);
        }
        else
        {
            SceneManager.LoadScene(0);      // Escena del menú principal
        }
    }

    /// <summary>Cambia un paso el valor de la opción elegida, lo guarda y lo aplica.</summary>
    private void Cambiar(int direccion)
    {
        AjustesUsuario ajustes = SistemaGuardado.Ajustes;
        switch (_opciones[_indice])
        {
            case "sens_luz": ajustes.sensibilidadLuz = Paso(ajustes.sensibilidadLuz, direccion, 0.5f, 2f); break;
            case "sens_viento": ajustes.sensibilidadViento = Paso(ajustes.sensibilidadViento, direccion, 0.5f, 2f); break;
            case "vibracion": ajustes.vibracion = Mathf.Clamp(ajustes.vibracion + direccion, 0, 2); break;
            // Los volúmenes los recoge GestorAudio en su siguiente lectura.
            case "vol_musica": ajustes.volumenMusica = Paso(ajustes.volumenMusica, direccion, 0f, 1f); break;
            case "vol_efectos": ajustes.volumenEfectos = Paso(ajustes.volumenEfectos, direccion, 0f, 1f); break;
            case "vol_ambiente": ajustes.volumenAmbiente = Paso(ajustes.volumenAmbiente, direccion, 0f, 1f); break;
            case "idioma":
                ajustes.idioma = Mathf.Clamp(ajustes.idioma + direccion, 0, 2);
                ConstruirPistas();          // Las pistas de botones se regeneran en el idioma nuevo
                break;
            case "subtitulos": ajustes.subtitulosSonoros = !ajustes.subtitulosSonoros; break;
            case "postproceso":
                ajustes.postProcesado = !ajustes.postProcesado;
                PostProceso.Aplicar();
                break;
            default: return;                // "volver" no tiene valor
        }
        GestorAudio.Seleccionar();
        SistemaGuardado.GuardarAjustes();
    }

    /// <summary>Sube o baja un valor continuo una décima, dentro de su rango.</summary>
    private static float Paso(float valor, int direccion, float minimo, float maximo)
        => Mathf.Clamp((Mathf.RoundToInt(valor * 10f) + direccion) / 10f, minimo, maximo);

    /// <summary>Texto del valor actual de una opción, o null si no tiene ("volver").</summary>
    private static string Valor(string clave)
    {
        AjustesUsuario ajustes = SistemaGuardado.Ajustes;
        switch (clave)
        {
            case "sens_luz": return Porcentaje(ajustes.sensibilidadLuz);
            case "sens_viento": return Porcentaje(ajustes.sensibilidadViento);
            case "vibracion": return Localizacion.T(ClavesVibracion[Mathf.Clamp(ajustes.vibracion, 0, 2)]);
            case "vol_musica": return Porcentaje(ajustes.volumenMusica);
            case "vol_efectos": return Porcentaje(ajustes.volumenEfectos);
            case "vol_ambiente": return Porcentaje(ajustes.volumenAmbiente);
            case "idioma": return NombresIdioma[Mathf.Clamp(ajustes.idioma, 0, 2)];
            case "subtitulos": return Localizacion.T(ajustes.subtitulosSonoros ? "si" : "no");
            case "postproceso": return Localizacion.T(ajustes.postProcesado ? "si" : "no");
            default: return null;
        }
    }

    private static string Porcentaje(float valor) => Mathf.RoundToInt(valor * 100f) + "%";

    /// <summary>Construye el canvas, el velo, el título, las opciones y las pistas de botones con código puro.</summary>
    private void ConstruirUI()
    {
        GameObject canvasObj = new GameObject("CanvasAjustes", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        canvasObj.transform.SetParent(transform, false);
        Canvas canvas = canvasObj.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 600;                  // Por encima del menú de pausa (500)
        CanvasScaler escalador = canvasObj.GetComponent<CanvasScaler>();
        escalador.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        escalador.referenceResolution = new Vector2(1920f, 1080f);
        _canvas = canvasObj.transform;

        // Velo casi opaco: los ajustes tapan lo que haya detrás.
        GameObject velo = new GameObject("Velo", typeof(Image));
        velo.transform.SetParent(_canvas, false);
        RectTransform veloRT = velo.GetComponent<RectTransform>();
        veloRT.anchorMin = Vector2.zero;
        veloRT.anchorMax = Vector2.one;
        veloRT.offsetMin = Vector2.zero;
        veloRT.offsetMax = Vector2.zero;
        velo.GetComponent<Image>().color = new Color(0.010f, 0.015f, 0.050f, 0.9f);

        _titulo = CrearTexto("Titulo", 64, new Vector2(0.5f, 1f), new Vector2(0f, -140f), FontStyle.Bold);

        // Opciones apiladas en el centro, de arriba abajo: de y = 290 a y = -268.
        _textos = new Text[_opciones.Length];
        for (int i = 0; i < _opciones.Length; i++)
        {
            _textos[i] = CrearTexto("Opcion_" + i, 36, new Vector2(0.5f, 0.5f), new Vector2(0f, 290f - i * 62f), FontStyle.Normal);
        }

        ConstruirPistas();
    }

    /// <summary>Pistas del mando abajo del todo: navegar, aceptar y volver.</summary>
    private void ConstruirPistas()
    {
        UiPistasBotones.Construir(_canvas, new[] { "BotonStick", "BotonA", "BotonB" }, new[] { "pista_navegar", "pista_aceptar", "pista_volver" }, 1.45f);
    }

    /// <summary>Crea un objeto de texto (Text) centrado en su ancla y lo mete en la zona segura.</summary>
    private Text CrearTexto(string nombre, int tamano, Vector2 ancla, Vector2 desplazamiento, FontStyle estilo)
    {
        GameObject obj = new GameObject(nombre, typeof(Text));
        obj.transform.SetParent(_canvas, false);

        RectTransform rt = obj.GetComponent<RectTransform>();
        rt.anchorMin = ancla;
        rt.anchorMax = ancla;
        rt.anchoredPosition = desplazamiento;
        rt.sizeDelta = new Vector2(1000, 70);
        ZonaSegura.Meter(rt);

        Text txt = obj.GetComponent<Text>();
        TipografiaLumi.Aplicar(txt);
        txt.fontSize = tamano;
        txt.fontStyle = estilo;
        txt.color = ColorNormal;
        txt.alignment = TextAnchor.MiddleCenter;
        return txt;
    }
}
