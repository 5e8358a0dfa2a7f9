/*
 * Drives a thorn that burns while any crystal beam passes within its radius. Update raises a 0..1
 * burn level while a beam touches it and lowers it when none does, and from that level drives
 * rotation, shake, tint and a child light. At 1, Arder marks the thorn destroyed once and runs the
 * Llamarada coroutine, which swaps the sprite for an expanding glow and then destroys the object.
 * A static list of enabled thorns lets NingunoVivo report when none is left unburnt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// A thorn drawn over a wall. A crystal beam held over it burns it: each
/// second of beam spends its matter, it cools slowly when the beam leaves, and
/// when it has nothing left it flares up and goes.
/// </summary>
public class EspinoDeLaFlor : MonoBehaviour
{
    [Tooltip("Segundos de rayo encima hasta que arde del todo.")]
    public float segundosParaArder = 3.5f;
    [Tooltip("Cuánto quemado pierde por segundo cuando el rayo se aparta (se enfría despacio).")]
    public float enfriamiento = 0.3f;
    [Tooltip("Giro lento del anillo, en grados por segundo: se ve vivo, no una calcomanía.")]
    public float giro = 5f;
    [Tooltip("Latido del brillo violeta en reposo.")]
    public float brilloLuz = 0.4f;

    /// <summary>
    /// Enabled thorns join in OnEnable and leave in OnDisable.
    /// </summary>
    public static readonly List<EspinoDeLaFlor> Instancias = new List<EspinoDeLaFlor>();

    SpriteRenderer _sr;
    Light2D _luz;
    float _quemado;               // 0 = dormant, 1 = consumed
    bool _destruido;
    float _radio;
    Vector3 _posBase;

    /// <summary>
    /// True when the list is empty or every entry is null or already burning out; a thorn counts as
    /// gone as soon as Arder runs, before its flare ends.
    /// </summary>
    public static bool NingunoVivo
    {
        get
        {
            for (int i = 0; i < Instancias.Count; i++)
                if (Instancias[i] != null && !Instancias[i]._destruido) return false;
            return true;
        }
    }

    void OnEnable()
    {
        Instancias.Add(this);
    }

    void OnDisable()
    {
        Instancias.Remove(this);
    }

    void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        // The rest position is captured once; the shake is applied around it each frame, so any
        // later move of the thorn is overwritten.
        _posBase = transform.position;
        // Radius is the sprite's half width times the world x scale, or 1.2 without a sprite; it
        // is read once, so later scale changes don't affect it.
        _radio = _sr != null && _sr.sprite != null ? _sr.sprite.bounds.extents.x * Mathf.Abs(transform.lossyScale.x) : 1.2f;

        GameObject luz = new GameObject("LuzEspino");
        luz.transform.SetParent(transform, false);
        _luz = luz.AddComponent<Light2D>();
        _luz.shadowsEnabled = false;
        _luz.lightType = Light2D.LightType.Point;
        _luz.color = new Color(0.72f, 0.38f, 0.92f);
        _luz.pointLightInnerRadius = _radio * 0.5f;
        _luz.pointLightOuterRadius = _radio * 1.7f;
        _luz.intensity = brilloLuz;
    }

    void Update()
    {
        if (_destruido) return;

        // With no beam touching, the burn cools by enfriamiento per second and never goes below 0:
        // at 0.3, a burn of 0.6 is gone in 2 s.
        if (RayoTocando())
        {
            // Burn rises by dt / segundosParaArder, so 3.5 s of steady beam reaches 1; the 0.05
            // floor guards against zero or negative settings.
            _quemado += Time.deltaTime / Mathf.Max(0.05f, segundosParaArder);
            GestorAudio.Chisporroteo(_quemado);
        }
        else _quemado = Mathf.Max(0f, _quemado - enfriamiento * Time.deltaTime);

        transform.rotation = Quaternion.Euler(0f, 0f, transform.rotation.eulerAngles.z + giro * Time.deltaTime);

        // Burning: a little shake that grows with the burn.
        float shake = _quemado * 0.05f;
        // Shake radius grows to 0.05 units at full burn.
        transform.position = _posBase + (Vector3)(Random.insideUnitCircle * shake);

        // The tint only reaches 85% of the way to orange.
        if (_sr != null) _sr.color = Color.Lerp(Color.white, new Color(1f, 0.62f, 0.35f), _quemado * 0.85f);
        if (_luz != null)
        {
            float pulso = 1f + 0.15f * Mathf.Sin(Time.time * 2.1f);
            _luz.color = Color.Lerp(new Color(0.72f, 0.38f, 0.92f), new Color(1f, 0.55f, 0.2f), _quemado);
            // Intensity goes from brilloLuz up to brilloLuz + 1.1 at full burn, times a pulse of
            // 0.85 to 1.15.
            _luz.intensity = (brilloLuz + 1.1f * _quemado) * pulso;
        }

        if (_quemado >= 1f) Arder();
    }

    bool RayoTocando()
    {
        List<RayoDeCristal> rayos = RayoDeCristal.Instancias;
        for (int i = 0; i < rayos.Count; i++)
        {
            RayoDeCristal r = rayos[i];
            if (r == null) continue;
            // The thorn's current, shaken position is measured, and one beam within _radio is
            // enough.
            if (r.DistanciaAlRayo(transform.position) <= _radio) return true;
        }
        return false;
    }

    /// <summary>
    /// The thorn is done: it flares up and goes.
    /// Called from Update when it has spent all its matter.
    /// </summary>
    void Arder()
    {
        // The flag makes Arder run only once and keeps Update from touching the thorn during the
        // flare.
        if (_destruido) return;
        _destruido = true;
        GestorAudio.Fogonazo();
        GestorVibracion.Crujido();
        StartCoroutine(Llamarada());
    }

    IEnumerator Llamarada()
    {
        if (_sr != null) _sr.enabled = false;
        GameObject go = new GameObject("Llamarada", typeof(SpriteRenderer));
        go.transform.SetParent(transform, false);
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        sr.sprite = LlamaAnclaje.CrearSpriteRadial();
        sr.sortingOrder = (_sr != null ? _sr.sortingOrder : 20) + 2;

        float t = 0f;
        while (t < 0.7f)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / 0.7f);
            float eased = 1f - Mathf.Pow(1f - k, 3f);
            // Cubic ease-out: the glow grows quickly from 1.2 to 3.4 times the radius while alpha
            // falls as 1 - k squared and the color shifts from warm white to pink.
            go.transform.localScale = Vector3.one * Mathf.Lerp(_radio * 1.2f, _radio * 3.4f, eased);
            float a = 1f - k * k;
            sr.color = Color.Lerp(new Color(1f, 0.9f, 0.6f, a), new Color(0.9f, 0.35f, 0.5f, a), k);
            if (_luz != null)
            {
                _luz.intensity = 2.2f * (1f - k);
                // The light fades from 2.2 to 0 as its outer radius widens to 3.7 times the
                // radius.
                _luz.pointLightOuterRadius = _radio * (1.7f + 2f * eased);
            }
            yield return null;
        }
        Destroy(gameObject);
    }

    void OnDrawGizmosSelected()
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        // Uses the same radius rule as Awake, recomputed here so the gizmo shows the beam-contact
        // radius in the editor.
        float radio = sr != null && sr.sprite != null ? sr.sprite.bounds.extents.x * Mathf.Abs(transform.lossyScale.x) : 1.2f;
        Gizmos.color = new Color(0.8f, 0.4f, 0.95f, 0.8f);
        Gizmos.DrawWireSphere(transform.position, radio);
    }
}
