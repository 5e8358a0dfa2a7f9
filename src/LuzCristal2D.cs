using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Light2D del cristal: aporta LUZ REAL de escena (no es un shader).
/// Toma su brillo del estado del cristal y, si éste tiene LightSensitive,
/// de su carga: los cristales dormidos se avivan bajo el haz.
/// Requiere el paquete 2D URP.
/// </summary>
[RequireComponent(typeof(Light2D))]
public class LuzCristal2D : MonoBehaviour
{
    [Tooltip("Cristal al que pertenece. Si se deja vacío lo busca en el padre.")]
    public Cristal cristal;

    [Header("Intensidades por estado")]
    [Tooltip("Brillo máximo extra mientras se carga el sensor (dormido).")]
    public float intensidadCarga = 0.5f;
    [Tooltip("Brillo base con el cristal activo (pulsa alrededor de este valor).")]
    public float intensidadActivo = 1.1f;
    [Tooltip("Brillo sereno del cristal completado.")]
    public float intensidadCompletado = 0.9f;
    [Tooltip("Brillo mínimo en reposo (dormido sin carga): rescoldo visible. 0 = apagado hasta iluminarlo (comportamiento clásico).")]
    public float intensidadDormido = 0f;
    /// <summary>
    /// Dormant crystals never go below 0.3, so an intensidadDormido under 0.3 has no effect.
    /// </summary>
    private const float SueloDormido = 0.3f;

    private Light2D _luz;
    private LightSensitive _sensor;

    private void Awake()
    {
        _luz = GetComponent<Light2D>();
        if (cristal == null)
            cristal = GetComponentInParent<Cristal>();
        if (cristal != null)
            _sensor = cristal.GetComponent<LightSensitive>();
    }

    private void LateUpdate()
    {
        if (cristal == null)
        {
            _luz.enabled = false;
            return;
        }

        float objetivo = 0f;
        switch (cristal.Estado)
        {
            case EstadoCristal.Dormido:
                // Rescoldo constante + realce por carga.
                float carga = _sensor != null ? _sensor.Exposicion01 : 0f;
                // A charge of 0.5 with intensidadCarga 0.5 gives 0.3 + 0.25 = 0.55.
                objetivo = Mathf.Max(intensidadDormido, SueloDormido + carga * intensidadCarga);
                break;
            case EstadoCristal.Activo:
                // The pulse swings between 0.5 and 1 times the base, about every 1.26 s (2π/5).
                float pulso = 0.75f + 0.25f * Mathf.Sin(Time.time * 5f);
                objetivo = intensidadActivo * pulso;
                break;
            case EstadoCristal.Completado:
                objetivo = intensidadCompletado;
                break;
        }

        // Values of 0.01 or less switch the light off instead of drawing it near zero.
        bool encender = objetivo > 0.01f;
        if (_luz.enabled != encender) _luz.enabled = encender;
        if (encender) _luz.intensity = objetivo;
    }
}
