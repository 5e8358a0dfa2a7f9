using UnityEngine;

/// <summary>
/// Cámara de scroll lateral: nace sobre la luz (o sobre Lumi si no hay luz) y hace
/// travelling horizontal cuando el foco de la luz o el cursor del viento entran en la
/// franja de borde de la pantalla. No se adelanta a Lumi más de `holguraLumi` y queda
/// dentro de los márgenes del nivel. Scroll lateral puro: no se mueve en Y salvo
/// en un encuadre fijado con Fijar(..., true).
/// </summary>
public class SeguirCamara : MonoBehaviour
{
    [Tooltip("Mitad del ancho del nivel en unidades. 0 = medirlo del sprite de FondoNivel automáticamente.")]
    public float mitadNivel;

    [Range(0.05f, 0.45f)]
    [Tooltip("Anchura de la franja de borde que dispara el scroll (fracción de pantalla).")]
    public float margenBorde = 0.18f;

    [Tooltip("Velocidad máxima de travelling (unidades/s) con la luz pegada al borde.")]
    public float velocidadScroll = 8f;

    [Tooltip("Suavizado de la velocidad (mayor = responde más rápido).")]
    public float suavizado = 5f;

    [Tooltip("Holgura máxima entre cámara y Lumi (media pantalla ≈ 8.9): Lumi NUNCA sale de plano — para avanzar hay que esperarla.")]
    public float holguraLumi = 7.4f;

    [Tooltip("La palanca del viento también hace travelling: su cursor en la franja de borde mueve la cámara — recentrar la vista sin mover a Lumi (la luz queda quieta).")]
    public bool vientoMueveCamara = true;

    [Tooltip("Deflexión mínima de la palanca para que su cursor haga scroll: SOLTAR la palanca = cámara quieta aunque el cursor duerma en el borde.")]
    public float deflexionMinimaScroll = 0.1f;

    /// <summary>Instancia activa de la cámara.</summary>
    public static SeguirCamara Instancia { get; private set; }

    /// <summary>Fija la cámara en un punto y la mantiene allí saltándose
    /// todo el seguimiento (luz, viento, Lumi). Con `tambienY` en false solo fija la X.</summary>
    public void Fijar(Vector2 pos, bool tambienY)
    {
        _fija = true;
        _posFija = pos;
        _fijaY = tambienY;
        // Clearing the speed stops scroll momentum from carrying into the fixed framing or out of
        // it.
        _velocidad = 0f;
    }

    /// <summary>Vuelve al seguimiento automático.</summary>
    public void Liberar()
    {
        _fija = false;
        _velocidad = 0f;
    }

    public bool EstaFija => _fija;

    float _velocidad;
    Camera _cam;
    Transform _lumi;
    bool _fija;                 // encuadre manual: ignora luz y viento
    Vector2 _posFija;
    bool _fijaY;

    void Awake()
    {
        Instancia = this;
        _cam = GetComponent<Camera>();
        // Nace encima de la luz (o de Lumi si no hay luz), recortado a los márgenes del nivel.
        HazDeLuz luz = FindFirstObjectByType<HazDeLuz>();
        float x = transform.position.x;
        if (luz != null) x = luz.transform.position.x;
        else
        {
            ComportamientoLumi lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (lumi != null) x = lumi.transform.position.x;
        }
        float limite = LimiteEfectivo();
        x = Mathf.Clamp(x, -limite, limite);
        transform.position = new Vector3(x, transform.position.y, transform.position.z);
    }

    /// <summary>Margen de scroll: la mitad del nivel (medida una vez del sprite de
    /// FondoNivel si no se dio) menos media anchura de la vista.</summary>
    float LimiteEfectivo()
    {
        if (mitadNivel <= 0f)
        {
            GameObject fondo = GameObject.Find("FondoNivel");
            if (fondo != null)
            {
                SpriteRenderer sr = fondo.GetComponent<SpriteRenderer>();
                if (sr != null) mitadNivel = sr.bounds.extents.x;
            }
            // The fallback is also written to the field, so the search for FondoNivel runs only
            // until a width is known.
            if (mitadNivel <= 0f) mitadNivel = 75.85f;
        }
        // Example: size 5 at 16:9 gives a half view of about 8.89, so 75.85 leaves a limit near
        // 66.86. A level narrower than the view pins the camera at x = 0.
        return Mathf.Max(0f, mitadNivel - _cam.orthographicSize * _cam.aspect - 0.1f);
    }

    void Start()
    {
        if (_lumi == null)
        {
            ComportamientoLumi l = FindFirstObjectByType<ComportamientoLumi>();
            if (l != null) _lumi = l.transform;
        }
    }

    void OnDestroy()
    {
        if (Instancia == this) Instancia = null;
    }

    void LateUpdate()
    {
        HazDeLuz luz = HazDeLuz.Instancia;
        if (luz == null || _cam == null || Time.timeScale == 0f) return; // pausa: el encuadre no se mueve

        // Encuadre fijado a mano: ignora luz y viento. Vuelve al seguimiento con Liberar().
        if (_fija)
        {
            float lim = LimiteEfectivo();
            float tx = Mathf.Clamp(_posFija.x, -lim, lim);
            float ty = _fijaY ? _posFija.y : transform.position.y;
            // The exponential factor makes the approach independent of frame rate. The 0.6 makes
            // the fixed framing ease in slower than the scroll.
            float a = 1f - Mathf.Exp(-suavizado * 0.6f * Time.deltaTime);
            transform.position = new Vector3(Mathf.Lerp(transform.position.x, tx, a),
                                             Mathf.Lerp(transform.position.y, ty, a), transform.position.z);
            return;
        }

        // Manda el foco de la luz, solo mientras la palanca de apuntado esté deflectada.
        EntradaJoyCon entrada = EntradaJoyCon.Instancia;
        float objetivo = 0f;
        // With no EntradaJoyCon instance the deflection check is skipped and the light's focus
        // always drives the scroll.
        if (entrada == null || entrada.DeflexionApuntado.magnitude > deflexionMinimaScroll)
        {
            Vector3 vp = _cam.WorldToViewportPoint(luz.PuntoFoco);
            objetivo = ObjetivoDeBorde(vp.x);
        }
        // La palanca del viento también hace travelling: su cursor en la
        // franja de borde mueve la cámara (solo con la palanca deflectada).
        // Se suma al de la luz; manda el que pida más velocidad.
        SistemaViento viento = SistemaViento.Instancia;
        if (vientoMueveCamara && viento != null)
        {
            // Con la palanca quieta el cursor puede quedarse en el borde
            // y la cámara no debe moverse sola.
            if (entrada == null || entrada.DeflexionViento.magnitude > deflexionMinimaScroll)
            {
                Vector3 vpv = _cam.WorldToViewportPoint(viento.PosicionViento);
                float objetivoViento = ObjetivoDeBorde(vpv.x);
                // The request with the larger magnitude wins, sign included, so opposite edges
                // don't cancel out.
                if (Mathf.Abs(objetivoViento) > Mathf.Abs(objetivo)) objetivo = objetivoViento;
            }
        }

        _velocidad = Mathf.Lerp(_velocidad, objetivo, 1f - Mathf.Exp(-suavizado * Time.deltaTime));

        float limite = LimiteEfectivo();
        float pasoX = Mathf.Clamp(transform.position.x + _velocidad * Time.deltaTime, -limite, limite);

        // Nunca sale de plano: si el scroll adelantaba la cámara a Lumi, la deja esperar.
        if (_lumi != null)
        {
            // Forward motion is capped at Lumi plus `holguraLumi`. The Max with the current x
            // means a camera already past that point holds still and never jumps back. Example:
            // Lumi at 10 stops the camera at 17.4.
            if (pasoX > transform.position.x)
                pasoX = Mathf.Min(pasoX, Mathf.Max(_lumi.position.x + holguraLumi, transform.position.x));
            else if (pasoX < transform.position.x)
                pasoX = Mathf.Max(pasoX, Mathf.Min(_lumi.position.x - holguraLumi, transform.position.x));
        }
        // The Lumi cap can keep the current x, so the level limit is applied again.
        pasoX = Mathf.Clamp(pasoX, -limite, limite); // el retroceso también respeta el límite

        // Scroll lateral puro: Y y Z se quedan como están.
        transform.position = new Vector3(pasoX, transform.position.y, transform.position.z);
    }

    // Velocidad de scroll pedida por la franja del borde para un x de viewport
    // (+ a la derecha, − a la izquierda, 0 fuera de la franja).
    float ObjetivoDeBorde(float vx)
    {
        if (vx > 1f - margenBorde)
            return velocidadScroll * Mathf.Clamp01((vx - (1f - margenBorde)) / margenBorde);
        if (vx < margenBorde)
            return -velocidadScroll * Mathf.Clamp01((margenBorde - vx) / margenBorde);
        return 0f;
    }
}
