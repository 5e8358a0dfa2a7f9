using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Explicación detallada del nivel (ayuda_nivelN) a pantalla completa, abierta por
/// AyudaContextual. Mientras se ve, el menú de pausa queda apagado y el Joy-Con bloqueado.
/// Se cierra con Aceptar, Cancelar, Escape, Enter o Tab.
/// </summary>
public class AyudaNivel : MonoBehaviour
{
    public static AyudaNivel Instancia { get; private set; }
    public static bool Abierta => Instancia != null;

    private int _frameApertura;

    /// <summary>Abre la explicación de la clave dada; no hace nada si ya hay una abierta.</summary>
    public static void Mostrar(string clave)
    {
        if (Instancia != null) return;
        new GameObject("AyudaNivel").AddComponent<AyudaNivel>().Construir(clave);
    }

    private void Awake()
    {
        Instancia = this;
        _frameApertura = Time.frameCount;
        EntradaJoyCon.Bloqueada = true;
    }

    private void OnDestroy()
    {
        // Solo la instancia activa limpia el estado compartido.
        if (Instancia != this) return;
        Instancia = null;
        EntradaJoyCon.Bloqueada = false;
    }

    private void Update()
    {
        // La misma pulsación que la abrió no la cierra.
        if (Time.frameCount == _frameApertura) return;

        Gamepad mando = Gamepad.current;
        Keyboard teclado = Keyboard.current;
        bool cerrar = mando != null && (BotonesMando.Aceptar(mando).wasPressedThisFrame || BotonesMando.Cancelar(mando).wasPressedThisFrame);
        if (teclado != null && (teclado.escapeKey.wasPressedThisFrame || teclado.enterKey.wasPressedThisFrame || teclado.tabKey.wasPressedThisFrame)) cerrar = true;
        if (!cerrar) return;

        GestorAudio.Confirmar();
        Destroy(gameObject);
    }

    /// <summary>Construye el canvas, el telón, el título y el texto con código puro.</summary>
    private void Construir(string clave)
    {
        GameObject lienzo = new GameObject("CanvasAyudaNivel", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        lienzo.transform.SetParent(transform, false);
        Canvas canvas = lienzo.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 600;                  // Encima de la pista y del menú de pausa
        CanvasScaler escalador = lienzo.GetComponent<CanvasScaler>();
        escalador.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        escalador.referenceResolution = new Vector2(1920f, 1080f);

        // Telón casi opaco: tapa el nivel.
        GameObject telon = new GameObject("Telon", typeof(Image));
        telon.transform.SetParent(lienzo.transform, false);
        RectTransform rt = (RectTransform)telon.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        telon.GetComponent<Image>().color = new Color(0.03f, 0.04f, 0.08f, 0.96f);

        AyudaContextual.Texto(lienzo.transform, "Titulo", Localizacion.T("ayuda"), 58, new Vector2(0f, 400f), new Vector2(1200f, 80f), TextAlignmentOptions.Center);
        AyudaContextual.Texto(lienzo.transform, "Cuerpo", Localizacion.T(clave), 34, new Vector2(0f, -20f), new Vector2(1400f, 700f), TextAlignmentOptions.Center);

        UiPistasBotones.Construir(lienzo.transform, new[] { "BotonB" }, new[] { "pista_cerrar" });
    }
}
