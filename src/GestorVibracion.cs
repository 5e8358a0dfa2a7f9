using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Vibración del mando (New Input System → Gamepad.SetMotorSpeeds).
/// Pinchazo = golpe fuerte; Cristal = pulso suave; Crujido = golpecito seco.
/// Respeta el ajuste de vibración: 0 = desactivada, 1 = media, otro valor = completa.
/// Solo actúa si hay un mando conectado. Uso: GestorVibracion.Pinchazo();
/// </summary>
public class GestorVibracion : MonoBehaviour
{
    static GestorVibracion _instancia;
    Coroutine _activa;
    // Buzón para estados continuos (se re-aporta cada fotograma): gana la intensidad mayor. Varios fuegos
    // o varios focos a la vez no se pisan, y al apagarse el último la vibración para sola.
    float _continuaGrave;
    float _continuaAguda;

    static GestorVibracion Instancia
    {
        get
        {
            if (_instancia == null)
            {
                var go = new GameObject("_GestorVibracion");
                // Without DontDestroyOnLoad the object goes with the scene. OnDisable then resets
                // the pad, and the next call creates a new instance.
                _instancia = go.AddComponent<GestorVibracion>();
            }
            return _instancia;
        }
    }

    // ----- Métodos estáticos cómodos -----

    /// <summary>Pinchazo: vibra fuerte (ambos motores al máximo) y se para sola.</summary>
    public static void Pinchazo() => Instancia.Vibrar(grave: 1f, aguda: 1f, duracion: 0.22f);

    /// <summary>Átomo recogido: pulso suave.</summary>
    public static void Cristal() => Instancia.Vibrar(grave: 0.35f, aguda: 0.5f, duracion: 0.18f);

    /// <summary>Crujido al terminar una frecuencia: un golpecito seco.</summary>
    public static void Crujido() => Instancia.Vibrar(grave: 0.4f, aguda: 0.8f, duracion: 0.1f);

    /// <summary>Aleteo del puff al saltar: un breve rebote suave.</summary>
    public static void Puff() => Instancia.Vibrar(grave: 0.7f, aguda: 0.2f, duracion: 0.15f);

    /// <summary>Golpe a medida: el ajuste de intensidad lo atenúa.</summary>
    public static void Vibracion(float grave, float aguda, float duracion) =>
        Instancia.Vibrar(grave, aguda, duracion);

    /// <summary>Vibración continua de esta intensidad: hay que llamarla cada fotograma mientras dure el estado.</summary>
    public static void VibracionContinua(float grave, float aguda)
    {
        var inst = Instancia;
        // The strongest contributor of the frame wins, clamped to 0..1.
        inst._continuaGrave = Mathf.Max(inst._continuaGrave, Mathf.Clamp01(grave));
        inst._continuaAguda = Mathf.Max(inst._continuaAguda, Mathf.Clamp01(aguda));
    }

    static float FactorAjuste()
    {
        switch (SistemaGuardado.Ajustes.vibracion)
        {
            case 0: return 0f;   // desactivada
            case 1: return 0.5f; // media
            // Any value other than 0 or 1, for example 2, counts as full.
            default: return 1f;  // completa
        }
    }

    void LateUpdate()
    {
        // Si ningún pulso corto está tirando del mando, se aporta la vibración continua acumulada del frame.
        if (_activa == null)
        {
            var pad = Gamepad.current;
            if (pad != null)
            {
                float factor = FactorAjuste();
                // With nothing buffered, this sends zero every frame, which also stops the motors.
                pad.SetMotorSpeeds(_continuaGrave * factor, _continuaAguda * factor);
            }
        }
        // The buffer is emptied every frame, so a continuous state that stops calling drops to
        // zero on the next LateUpdate. Calls made in Update count in the same frame.
        _continuaGrave = 0f;
        _continuaAguda = 0f;
    }

    void Vibrar(float grave, float aguda, float duracion)
    {
        // Si ya había una vibración activa, se sustituye por la nueva.
        if (_activa != null) StopCoroutine(_activa);
        _activa = StartCoroutine(RutinaVibrar(grave, aguda, duracion));
    }

    IEnumerator RutinaVibrar(float grave, float aguda, float duracion)
    {
        var pad = Gamepad.current;
        if (pad == null) { _activa = null; yield break; } // sin mando, no pasa nada

        // The factor is read once, so a setting change does not reach a pulse already running. At
        // medium, Cristal gives 0.175 and 0.25.
        float factor = FactorAjuste();
        pad.SetMotorSpeeds(Mathf.Clamp01(grave) * factor, Mathf.Clamp01(aguda) * factor);
        // A realtime wait lets the pulse end during pause.
        yield return new WaitForSecondsRealtime(duracion);
        pad.ResetHaptics();
        _activa = null;
    }

    /// <summary>Corta cualquier vibración al salir o morir.</summary>
    public static void DetenerTodo()
    {
        if (_instancia == null) return;
        if (_instancia._activa != null)
        {
            _instancia.StopCoroutine(_instancia._activa);
            _instancia._activa = null;
        }
        _instancia._continuaGrave = 0f;
        _instancia._continuaAguda = 0f;
        if (Gamepad.current != null) Gamepad.current.ResetHaptics();
    }

    void OnDisable()
    {
        // Si el mando sigue vivo al desactivarse este objeto, se deja de vibrar.
        if (Gamepad.current != null) Gamepad.current.ResetHaptics();
    }
}
