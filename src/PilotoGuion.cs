using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Piloto automático para las TOMAS DE VÍDEO: mueve la luz y el viento de Lumi solos,
/// paso a paso, y al terminar se detiene. Solo actúa tras llamar a Arrancar; no afecta
/// al juego normal.
/// </summary>
public class PilotoGuion : MonoBehaviour
{
    /// <summary>
    /// One step of the take. The light travels to luz; a maximo of zero or less falls back to 6
    /// seconds in Update.
    /// </summary>
    [System.Serializable]
    public struct Paso
    {
        public Vector2 luz;
        public bool concentrar;
        public float brisa;
        public Vector2 viento;
        /// <summary>Tiempo máximo para este paso antes de forzar el siguiente (calibración).</summary>
        public float maximo;
    }

    /// <summary>
    /// Steps run in list order. With an empty list Update does nothing, and Muestrear returns the
    /// light position with no concentration and no breeze.
    /// </summary>
    public List<Paso> pasos = new List<Paso>();

    [Tooltip("Velocidad de la luz entre objetivos (unidades/s).")]
    public float velocidadLuz = 10f;
    [Tooltip("Multiplica la velocidad de Lumi durante la toma (1 = la del juego).")]
    public float multiplicadorLumi = 1f;
    [Tooltip("Segundos que sigue tras el último objetivo.")]
    public float colaFinal = 2f;
    [Tooltip("Distancia a la que Lumi 'ha llegado' a un punto sin flor.")]
    public float radioLlegada = 0.6f;

    [Header("Cámara para vídeo vertical")]
    [Tooltip("Sigue a Lumi en horizontal mostrando TODA la altura del nivel y oculta la interfaz (para clips verticales 9:16). Los topes salen del fondo del nivel: nunca asoma el negro.")]
    public bool camaraVertical;
    public float suavizadoCamara = 3f;

    private readonly List<Canvas> _canvasOcultos = new List<Canvas>();
    /// <summary>Bounds del fondo del nivel: el encuadre real. Defecto si no se encuentra fondo.</summary>
    private Bounds _fondo = new Bounds(Vector3.zero, new Vector3(17.8f, 10f, 0f));

    public static PilotoGuion Instancia { get; private set; }
    private int _indice;
    /// <summary>
    /// A negative value means Arrancar has not run: Tiempo reads 0 and Update and LateUpdate do
    /// nothing.
    /// </summary>
    private float _inicio = -1f;
    private float _inicioPaso;
    /// <summary>
    /// Set once the last step is met or times out; Terminado turns true colaFinal seconds later.
    /// </summary>
    private float _finEn = -1f;
    private Vector2 _luz;
    private Transform _lumi;

    public float Tiempo => _inicio < 0f ? 0f : Time.time - _inicio;
    public bool Terminado => _finEn >= 0f && Time.time >= _finEn;
    /// <summary>
    /// One-based, so the first of five steps reads "1/5". After the end it stays at "N/N", because
    /// the last step never advances _indice.
    /// </summary>
    public string Progreso => (_indice + 1) + "/" + pasos.Count;

    private void OnEnable() { Instancia = this; }
    private void OnDisable() { if (Instancia == this) Instancia = null; }

    /// <summary>Arranca el piloto y empieza a dirigir toda la toma.</summary>
    public void Arrancar()
    {
        var lumi = FindFirstObjectByType<ComportamientoLumi>();
        if (lumi != null)
        {
            // Scales Lumi's fields in place, once per Lumi, so starting the take again does not
            // compound them.
            bool nueva = _lumi != lumi.transform;
            _lumi = lumi.transform;
            // The light starts on Lumi, so the first step's movement begins there.
            _luz = _lumi.position;
            if (nueva)
            {
                lumi.velocidadMaxima *= multiplicadorLumi;
                lumi.aceleracion *= multiplicadorLumi;
            }
        }
        // Runs after _lumi is set so the camera can be placed on Lumi at once.
        if (camaraVertical) PrepararCamara();
        _inicio = _inicioPaso = Time.time;
        _indice = 0;
        _finEn = -1f;
        // Re-enables the component so Update and LateUpdate run, and OnEnable sets Instancia
        // again.
        enabled = true;
    }

    private void Update()
    {
        if (_inicio < 0f || _finEn >= 0f || pasos.Count == 0) return;
        var paso = pasos[_indice];
        _luz = Vector2.MoveTowards(_luz, paso.luz, velocidadLuz * Time.deltaTime);
        float maximo = paso.maximo > 0f ? paso.maximo : 6f;
        // A step that can never be met still ends after its maximum. At 10 units/s the light
        // covers 60 units within the default 6 seconds.
        if (Cumplido(paso) || (Time.time - _inicioPaso) > maximo)
        {
            if (_indice + 1 < pasos.Count) { _indice++; _inicioPaso = Time.time; }
            else _finEn = Time.time + colaFinal;
        }
    }

    // --- cámara vertical y encuadre de vídeo ---

    /// <summary>
    /// Encuadre de grabación: desactiva el seguimiento normal de la cámara, oculta la interfaz
    /// y ajusta el tamaño ortográfico a la altura del fondo del nivel.
    /// </summary>
    private void PrepararCamara()
    {
        var cam = Camera.main;
        if (cam == null) return;
        var seguir = cam.GetComponent<SeguirCamara>();
        if (seguir != null) seguir.enabled = false;
        foreach (var canvas in FindObjectsByType<Canvas>(FindObjectsSortMode.None))
        {
            // Only overlay canvases that are enabled now are hidden and recorded. Ones already
            // hidden are left alone.
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay && canvas.enabled)
            {
                canvas.enabled = false;
                _canvasOcultos.Add(canvas);
            }
        }
        // El fondo es el sprite de menor orden (-100 o menos). Se toma el MAYOR de ellos, no el primero.
        SpriteRenderer fondo = null;
        foreach (var sr in FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None))
            if (sr.sprite != null && sr.sortingOrder <= -100 && (fondo == null || sr.bounds.size.x > fondo.bounds.size.x)) fondo = sr;
        if (fondo != null) _fondo = fondo.bounds;
        // La altura visible no supera la del fondo: nunca asoma el negro arriba ni abajo.
        cam.orthographicSize = Mathf.Min(cam.orthographicSize, _fondo.extents.y);
        // Snaps into place at the start instead of easing in from the old position.
        if (_lumi != null) cam.transform.position = Destino(cam);
    }

    private Vector3 Destino(Camera cam)
    {
        // Half the visible width. Size 5 at a 9:16 aspect (0.5625) gives about 2.81.
        float media = cam.orthographicSize * cam.aspect;
        float izq = _fondo.min.x + media, der = _fondo.max.x - media;
        // When the view is wider than the background, izq passes der and the camera centres on the
        // background.
        float x = izq <= der ? Mathf.Clamp(_lumi.position.x, izq, der) : _fondo.center.x;
        // Height is fixed to the background's centre; z is kept so the camera stays at its depth.
        return new Vector3(x, _fondo.center.y, cam.transform.position.z);
    }

    private void LateUpdate()
    {
        if (!camaraVertical || _inicio < 0f || _lumi == null) return;
        var cam = Camera.main;
        if (cam == null) return;
        // Frame-rate independent easing. At 3/s about 95% of the gap closes in one second (1 -
        // e^-3).
        cam.transform.position = Vector3.Lerp(cam.transform.position, Destino(cam),
            1f - Mathf.Exp(-suavizadoCamara * Time.deltaTime));
    }

    private bool Cumplido(Paso p)
    {
        // The light must first be within 0.05 of the target.
        if (Vector2.Distance(_luz, p.luz) > 0.05f) return false;
        // Junto a la flor hogar el paso nunca se da por cumplido.
        foreach (var mata in FindObjectsByType<FlorHogar>(FindObjectsSortMode.None))
            if (Vector2.Distance(mata.transform.position, p.luz) < 1f) return false;
        // El punto es de flor: hay que ABRIR la flor más cercana.
        FlorHija cerca = null; float mejor = 0.9f;
        foreach (var f in FindObjectsByType<FlorHija>(FindObjectsSortMode.None))
        {
            float d = Vector2.Distance(f.transform.position, p.luz);
            // Picks the nearest child flower closer than 0.9.
            if (d < mejor) { mejor = d; cerca = f; }
        }
        // A flower target is met only once that flower is open, wherever Lumi is.
        if (cerca != null) return cerca.Abierta;
        // With no flower nearby, Lumi must be within radioLlegada. Without Lumi, only time ends
        // the step.
        return _lumi != null && Vector2.Distance(_lumi.position, p.luz) < radioLlegada;
    }

    /// <summary>Devuelve la luz, la concentración, el viento y la brisa del paso actual.</summary>
    public void Muestrear(out Vector2 luz, out bool concentrar, out Vector2 viento, out float brisa)
    {
        // Defaults: the wind points at the light and there is no breeze. After the end the light
        // simply stays put.
        luz = _luz; concentrar = false; viento = _luz; brisa = 0f;
        if (pasos.Count == 0 || _finEn >= 0f) return;
        var paso = pasos[_indice];
        // Concentration waits until the light is within 0.3 of its target, so it stays wide while
        // travelling.
        concentrar = paso.concentrar && Vector2.Distance(_luz, paso.luz) < 0.3f;
        brisa = paso.brisa;
        if (paso.viento != Vector2.zero) viento = paso.viento;
    }
}
