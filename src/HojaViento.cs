using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hoja que el puff de Lumi empuja y el sustain arrastra. Decide la dirección radial
/// desde el cursor de viento al recibir el impulso. Vive con Rigidbody2D dinámico.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class HojaViento : MonoBehaviour
{
    public static readonly List<HojaViento> Instancias = new List<HojaViento>();

    [Header("Respuesta al viento")]
    [Tooltip("Impulso que recibe con cada puff (radial desde el cursor de viento).")]
    public float impulsoPuff = 4.5f;

    [Tooltip("Fuerza continua durante el sustain (radial desde el cursor).")]
    public float fuerzaSustain = 9f;

    [Tooltip("Fracción de la fuerza de sustain que aplica la BRISA a tope (empuje suave y continuo: así las semillas se llevan con el gesto suave, sin manotazos).")]
    [Range(0f, 1f)] public float factorBrisa = 0.5f;

    [Tooltip("Alcance extra del viento además del radioAccion (≈ radio de la hoja).")]
    public float radioViento = 1f;

    [Header("Muelle de retorno")]
    [Tooltip("Si está activo, un muelle suave la devuelve a su posición de casa. DESACTIVADO por defecto (decisión de Marta, ago-12): la hoja se queda donde el viento la deje — mejora la experiencia. El frenado lo pone el damping del Rigidbody2D.")]
    public bool volverACasa = false;
    [Tooltip("Fuerza por unidad de distancia con la que vuelve a su posición de casa (solo si 'volver a casa' está activo).")]
    public float fuerzaMuelle = 1.8f;
    [Tooltip("Distancia a partir de la cual el muelle deja de crecer.")]
    public float distanciaMuelleMax = 3f;

    [Header("Caída")]
    [Tooltip("Gravedad del cuerpo (0 = flota como las hojas gigantes; ~0.05 = desciende despacio como un vilano).")]
    public float gravedad = 0f;

    [Tooltip("SOLO BRISA (Marta, 1-sep): la hoja ignora la ráfaga (el puff) y solo la mueven el viento mantenido y la brisa suave. Para las hojas de puzzle (la placa de peso), que con una ráfaga se iban volando fuera del nivel.")]
    public bool soloBrisa = false;

    [Tooltip("Tope de velocidad, en unidades por segundo (0 = sin tope). Con soloBrisa da la precisión que pide la placa: la hoja se lleva, no se lanza.")]
    public float velocidadMaxima = 0f;

    [Tooltip("EMPUJE SÓLIDO (Marta, 1-sep: \"la semilla no debe atravesar el viento\"): mientras se sopla, el cursor del viento no puede quedar a menos de esta distancia de la hoja; si la alcanza, la hoja se aparta como empujada por una escoba. 0 = solo fuerzas.")]
    public float radioEmpuje = 0f;

    Rigidbody2D _rb;
    Vector2 _casa;
    Vector2 _sustainOrigen;
    float _sustainHasta;
    Vector2 _brisaOrigen;
    float _brisaIntensidad;
    float _brisaHasta;
    CogibleConViento _cogible;   // si la hoja es cogible, mientras esté cogida no la mueve el viento
    bool _cogibleBuscado;

    void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        // Gravity is read only here, so later edits to gravedad have no effect.
        _rb.gravityScale = gravedad;
        // Home is the world position at Awake.
        _casa = transform.position;
        // Las hojas cuyo nombre empieza por HojaRoja son cogibles: el componente se añade
        // en runtime si no lo traen ya.
        if (name.StartsWith("HojaRoja") && GetComponent<CogibleConViento>() == null)
            gameObject.AddComponent<CogibleConViento>();
    }

    void OnEnable() { Instancias.Add(this); }
    void OnDisable() { Instancias.Remove(this); }

    void FixedUpdate()
    {
        // The lookup happens once, on the first physics step. A CogibleConViento added later is
        // never seen.
        if (!_cogibleBuscado) { _cogible = GetComponent<CogibleConViento>(); _cogibleBuscado = true; }
        // Cogida: el resto de fuerzas quedan fuera mientras dure el agarre.
        if (_cogible != null && _cogible.Cogido) return;

        if (volverACasa)
        {
            Vector2 hacia = _casa - _rb.position;
            float dist = hacia.magnitude;
            // The 0.03 dead zone avoids jitter near home. Force grows with distance up to the cap.
            // Example: dist 5, max 3, fuerzaMuelle 1.8 gives 5.4.
            if (dist > 0.03f)
                _rb.AddForce(hacia / dist * (fuerzaMuelle * Mathf.Min(dist, distanciaMuelleMax)));
        }
        // Sustain wins over breeze. Each lasts 0.1 s after its last call, so the caller must keep
        // calling to hold the wind.
        if (Time.time < _sustainHasta)
        {
            _rb.AddForce(DireccionDesde(_sustainOrigen) * fuerzaSustain);
        }
        else if (Time.time < _brisaHasta)
        {
            // Viento suave: caudal continuo a factorBrisa de su fuerza, escalado por la
            // intensidad de la brisa.
            _rb.AddForce(DireccionDesde(_brisaOrigen) * (fuerzaSustain * factorBrisa * _brisaIntensidad));
        }
        // Tope de velocidad: el viento MUEVE la hoja, no la lanza.
        if (velocidadMaxima > 0f && _rb.linearVelocity.sqrMagnitude > velocidadMaxima * velocidadMaxima)
            _rb.linearVelocity = _rb.linearVelocity.normalized * velocidadMaxima;

        // Empuje sólido: el viento es una escoba, no un imán — la hoja no se deja atravesar.
        if (radioEmpuje > 0f && (Time.time < _sustainHasta || Time.time < _brisaHasta))
        {
            Vector2 origen = Time.time < _sustainHasta ? _sustainOrigen : _brisaOrigen;
            Vector2 desde = _rb.position - origen;
            float d = desde.magnitude;
            if (d < radioEmpuje)
            {
                // Puts the leaf on the radioEmpuje circle around the cursor. When the cursor is on
                // the leaf, it is pushed straight up.
                Vector2 fuera = origen + (d > 0.01f ? desde / d : Vector2.up) * radioEmpuje;
                _rb.MovePosition(fuera);
            }
        }
    }

    public void RecibirPuff(Vector2 origen)
    {
        // Sustain and breeze still move soloBrisa leaves.
        if (soloBrisa) return;   // hojas de puzzle: solo mueve la BRISA, no la ráfaga
        _rb.WakeUp();
        _rb.AddForce(DireccionDesde(origen) * impulsoPuff, ForceMode2D.Impulse);
        // Adds a random spin of up to ±1.2 per puff.
        _rb.AddTorque(Random.Range(-1.2f, 1.2f), ForceMode2D.Impulse);
    }

    public void RecibirSustain(Vector2 origen)
    {
        _rb.WakeUp();
        _sustainOrigen = origen;
        _sustainHasta = Time.time + 0.1f;
    }

    public void RecibirBrisa(Vector2 origen, float intensidad)
    {
        _rb.WakeUp();
        _brisaOrigen = origen;
        _brisaIntensidad = Mathf.Clamp01(intensidad);
        _brisaHasta = Time.time + 0.1f;
    }

    Vector2 DireccionDesde(Vector2 origen)
    {
        Vector2 dir = _rb.position - origen;
        float dist = dir.magnitude;
        // Within 0.01 the direction is undefined, so it defaults to up instead of dividing by near
        // zero.
        if (dist <= 0.01f) return Vector2.up;
        return dir / dist;
    }
}
