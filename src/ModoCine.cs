using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Modo cine (F9): oculta el HUD de pantalla para grabar y la cámara sigue a
/// Lumi con suavidad, sin salirse de los límites del nivel. Mientras dura
/// sustituye a SeguirCamara; F9 lo restaura todo.
/// </summary>
public class ModoCine : MonoBehaviour
{
    [Tooltip("Suavizado del seguimiento de Lumi (mayor = más pegado).")]
    public float suavizado = 2.2f;

    [Tooltip("Tamaño ortográfico en modo cine (0 = mantener el del juego).")]
    public float zoomCine = 4.5f;

    [Tooltip("La cámara también sigue a Lumi en VERTICAL (suave, limitado).")]
    public bool seguirVertical = true;

    private readonly List<Canvas> _ocultos = new List<Canvas>();
    private SeguirCamara _seguir;
    private float _ortoPrevio;
    private Vector3 _posPrevia;
    private Transform _lumi;

    public bool Activo { get; private set; }

    void Update()
    {
        var teclado = Keyboard.current;
        if (teclado != null && teclado.f9Key.wasPressedThisFrame)
            Alternar();

        if (!Activo) return;

        var cam = Camera.main;
        if (cam == null) return;

        // Lumi is found lazily and cached. Until one exists, the camera is left where it is.
        if (_lumi == null)
        {
            var lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (lumi == null) return;
            _lumi = lumi.transform;
        }

        // Seguimiento suave de Lumi, sin que la cámara enseñe más allá del
        // borde del nivel; en vertical, atenuado y limitado.
        float limiteX = 75.85f - cam.orthographicSize * cam.aspect - 0.1f;
        // limiteX keeps the view edge inside the level. With orthographicSize 4.5 and a 16:9 view,
        // half the visible width is 8, so limiteX = 75.85 − 8 − 0.1 = 67.75 and the target x stays
        // within ±67.75.
        float x = Mathf.Clamp(_lumi.position.x, -limiteX, limiteX);
        // The camera follows only 45 % of Lumi's height, capped at ±1.2. With seguirVertical off
        // it stays at y = 0.
        float y = seguirVertical ? Mathf.Clamp(_lumi.position.y * 0.45f, -1.2f, 1.2f) : 0f;
        var destino = new Vector3(x, y, cam.transform.position.z);
        // Using 1 − exp(−k·dt) makes the smoothing independent of frame rate. With suavizado 2.2,
        // about 89 % of the gap closes in one second at any fps.
        cam.transform.position = Vector3.Lerp(cam.transform.position, destino,
            1f - Mathf.Exp(-suavizado * Time.deltaTime));
    }

    public void Alternar()
    {
        var cam = Camera.main;
        if (!Activo)
        {
            Activo = true;
            // Only the canvases this toggle switched off are remembered, so turning cinema mode
            // off never re-enables a canvas that was already hidden.
            _ocultos.Clear();
            // Ocultamos solo los Canvas overlay de pantalla (HUD, minimapa,
            // introPrompt, controlesTactiles). No se desactivan objetos, solo
            // el renderer del Canvas.
            foreach (var cv in FindObjectsByType<Canvas>(FindObjectsSortMode.None))
                if (cv.renderMode == RenderMode.ScreenSpaceOverlay && cv.enabled)
                { cv.enabled = false; _ocultos.Add(cv); }
            if (cam != null)
            {
                _seguir = cam.GetComponent<SeguirCamara>();
                if (_seguir != null) _seguir.enabled = false;
                // Size and position are saved before zooming so that turning off restores the
                // exact game framing. A zoomCine of 0.1 or less keeps the game size.
                _ortoPrevio = cam.orthographicSize;
                _posPrevia = cam.transform.position;
                if (zoomCine > 0.1f) cam.orthographicSize = zoomCine;
            }
            Debug.Log("[Lumi] Modo cine ON (F9 para volver).");
        }
        else
        {
            Activo = false;
            // Canvases destroyed while cinema mode was on are skipped.
            foreach (var cv in _ocultos) if (cv != null) cv.enabled = true;
            _ocultos.Clear();
            if (cam != null)
            {
                cam.orthographicSize = _ortoPrevio;
                cam.transform.position = _posPrevia;
            }
            if (_seguir != null) _seguir.enabled = true;
            Debug.Log("[Lumi] Modo cine OFF.");
        }
    }
}
