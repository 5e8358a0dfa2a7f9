using UnityEngine;

/// <summary>
/// Luciérnaga extra escondida. Flota y pulsa, destella de vez en cuando como
/// pista y, cuando Lumi se acerca lo bastante, se recoge y queda guardada.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class LuciernagaEscondida : MonoBehaviour
{
    [Tooltip("Distancia a la que Lumi la recoge.")]
    public float radioRecogida = 0.7f;
    [Tooltip("Identificador único dentro de la escena (niveles con VARIAS luciérnagas, como el N8). Vacío = clave clásica por escena.")]
    public string idUnico = "";

    [Header("Destello periódico (para llamar la atención)")]
    [Tooltip("Segundos entre destellos de pista.")]
    public float intervaloDestello = 7f;
    [Tooltip("Duración de cada destello.")]
    public float duracionDestello = 0.9f;

    private Renderer[] _renderizadores;
    private Material _material;
    private LightSensitive _sensor;
    private ComportamientoLumi _lumi;
    private Vector3 _escalaBase;
    private bool _visible;
    private static readonly Color ColorLuciernaga = new Color(1f, 0.95f, 0.6f);
    /// <summary>Clave estable para el guardado (escena + idUnico, si lo hay).</summary>
    public string ClaveGuardado => gameObject.scene.name + (string.IsNullOrEmpty(idUnico) ? "" : "#" + idUnico);
    public bool Recogida { get; private set; }

    // Pista periódica
    private SpriteRenderer _glowPista;
    private Color _glowColorBase;
    private Vector3 _glowEscalaBase;
    private Sprite _spriteHalo;
    private float _proximoDestello;
    private Vector3 _posBase;

    void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        // The base scale is captured before Update starts pulsing, so the pulse never compounds.
        _escalaBase = transform.localScale;

        SpriteRenderer sprite = GetComponentInChildren<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.color = ColorLuciernaga;
        }
        else
        {
            Renderer r = GetComponentInChildren<Renderer>();
            if (r != null)
            {
                _material = UtilGrayBox.CrearMaterial(ColorLuciernaga * 0.85f);
                r.sharedMaterial = _material;
            }
        }
        _renderizadores = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in _renderizadores) r.enabled = true;   // siempre visible en el mundo

        _visible = true;
        // The float is applied as an offset from this point and written every frame, so moving the
        // transform later has no lasting effect.
        _posBase = transform.position;

        // El "Glow" se reserva para el DESTELLO DE PISTA (centelleo periódico): nace
        // invisible y, cada intervaloDestello, brilla unos instantes para que el
        // jugador sepa dónde hay una luciérnaga.
        foreach (Renderer r in _renderizadores)
            if (r.gameObject.name == "Glow") { _glowPista = r as SpriteRenderer; break; }
        if (_glowPista != null)
        {
            _glowColorBase = _glowPista.color;
            _glowEscalaBase = _glowPista.transform.localScale;
            _spriteHalo = _glowPista.sprite;
            _glowPista.enabled = false;
        }
        // This fallback supplies the sprite for the burst in Recoger when there is no Glow.
        if (_spriteHalo == null)
        {
            SpriteRenderer any = GetComponentInChildren<SpriteRenderer>();
            if (any != null) _spriteHalo = any.sprite;
        }
        Vector3 p = transform.position;
        // The position-based offset staggers fireflies so they do not flash together. For p = (1,
        // 2): |3.7 + 3.8| % 3 = 1.5, so the first flash comes 4.0 s in. The range is 2.5 to 5.5 s.
        _proximoDestello = Time.time + 2.5f + Mathf.Abs(p.x * 3.7f + p.y * 1.9f) % 3f;
    }

    /// <summary>Destello de pista periódico: el "Glow" se enciende, crece y
    /// brilla durante duracionDestello, se apaga y se reprograma.</summary>
    private void ActualizarPista()
    {
        if (_glowPista == null || Recogida) return;
        float ahora = Time.time;
        if (ahora < _proximoDestello) return;
        float t = (ahora - _proximoDestello) / Mathf.Max(0.1f, duracionDestello);
        if (t >= 1f)                                  // fin del destello: apagar y reprogramar
        {
            _glowPista.enabled = false;
            _glowPista.color = _glowColorBase;
            _glowPista.transform.localScale = _glowEscalaBase;
            // The next flash is counted from the end of this one, so the period is intervalo +
            // duración, 7.9 s by default.
            _proximoDestello = ahora + intervaloDestello;
            return;
        }
        // The sound plays only on the frame the glow turns on, once per flash.
        if (!_glowPista.enabled) { _glowPista.enabled = true; GestorAudio.DestelloPista(); }   // al activar, suena
        // Mid-flash the glow peaks at alpha 0.55 and 1.6 times its base scale.
        float pico = Mathf.Sin(t * Mathf.PI);                       // 0 -> 1 -> 0
        _glowPista.color = new Color(1f, 0.92f, 0.6f, 0.55f * pico);
        _glowPista.transform.localScale = _glowEscalaBase * (1f + 0.6f * pico);
    }

    void Start()
    {
        _lumi = Object.FindFirstObjectByType<ComportamientoLumi>();
        // Si ya estaba recogida en una partida anterior, que no esté.
        if (SistemaGuardado.LuciernagaRecogida(ClaveGuardado))
        {
            Object.Destroy(gameObject);
        }
    }

    private void Aparecer()
    {
        if (_visible) return;
        _visible = true;
        if (_renderizadores != null)
            foreach (Renderer r in _renderizadores) if (r != null) r.enabled = true;
        if (_glowPista != null) { _glowPista.color = _glowColorBase; _glowPista.transform.localScale = _glowEscalaBase; }
    }

    void Update()
    {
        ActualizarPista();
        // Once collected, movement and the pickup check stop, so Recoger runs only once.
        if (Recogida) return;

        // Movimiento de luciérnaga viva: flota suave y pulsa un poco.
        float t = Time.time;
        float ox = Mathf.Sin(t * 2.3f) * 0.06f;
        float oy = Mathf.Sin(t * 1.7f + 0.6f) * 0.11f;
        transform.position = _posBase + new Vector3(ox, oy, 0f);
        float pulso = 1f + Mathf.Sin(t * 2.2f) * 0.12f;
        transform.localScale = _escalaBase * pulso;

        // Distance is measured in 2D, so z is ignored.
        if (_lumi != null && Vector2.Distance(_lumi.transform.position, transform.position) <= radioRecogida)
        {
            Recoger();
        }
    }

    private void Recoger()
    {
        Recogida = true;
        GestorVibracion.Vibracion(0.2f, 0.6f, 0.25f);
        GestorAudio.Chispa();
        // Celebración de la recogida: un fogonazo dorado que reusa el halo
        // para no crear sprites nuevos.
        DestelloLuciernaga.Lanzar(transform.position, new Color(1f, 0.95f, 0.6f, 0.9f), _spriteHalo, 7);
        // The key is saved before the delayed destroy, so Start removes this firefly on any later
        // load.
        SistemaGuardado.MarcarLuciernaga(ClaveGuardado);
        Debug.Log("[Lumi] ¡Luciérnaga escondida recogida! Total: " + SistemaGuardado.TotalLuciernagas);
        Object.Destroy(gameObject, 0.1f);
    }
}
