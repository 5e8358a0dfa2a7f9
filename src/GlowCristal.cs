using UnityEngine;

/// <summary>
/// Halo sencillo del cristal: un disco suave y translúcido alrededor
/// del cristal.
///   · dormido: invisible (o un rescoldo); aparece progresivamente con el sensor de luz.
///   · activo: latido visible (respira alrededor de una opacidad alta).
///   · completado: opacidad serena y constante.
/// Va como hijo del cristal, con un SpriteRenderer propio.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class GlowCristal : MonoBehaviour
{
    [Tooltip("Cristal al que pertenece. Si se deja vacío lo busca en el padre.")]
    public Cristal cristal;
    [Tooltip("Color del halo (dorado cálido).")]
    public Color color = new Color(1f, 0.85f, 0.45f);

    [Header("Opacidad por estado")]
    [Tooltip("Opacidad máxima mientras se carga el sensor (dormido).")]
    public float alfaCarga = 0.35f;
    [Tooltip("Opacidad base con el cristal activo (pulsa alrededor de este valor).")]
    public float alfaActivo = 0.7f;
    [Tooltip("Opacidad serena del cristal completado.")]
    public float alfaCompletado = 0.5f;
    [Tooltip("Opacidad mínima en reposo (dormido sin carga): un rescoldo para que se vea que ahí hay " +
             "un cristal. 0 = invisible hasta iluminarlo (comportamiento clásico).")]
    public float alfaDormido = 0f;

    SpriteRenderer _sr;
    LightSensitive _sensor;

    void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        if (cristal == null) cristal = GetComponentInParent<Cristal>();
        if (cristal != null) _sensor = cristal.GetComponent<LightSensitive>();
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the halo reads the crystal's state as it stands this
    /// frame.
    /// </summary>
    void LateUpdate()
    {
        // With no crystal, the halo stays hidden every frame.
        if (cristal == null) { _sr.enabled = false; return; }   // huérfano: sin halo

        float alfa = 0f;
        switch (cristal.Estado)
        {
            case EstadoCristal.Dormido:
                // Without a LightSensitive the charge reads 0, and only alfaDormido applies.
                float carga = _sensor != null ? _sensor.Exposicion01 : 0f;
                // Example: exposure 0.5 × alfaCarga 0.35 = 0.175. That value is used unless the
                // ember alfaDormido is higher.
                alfa = Mathf.Max(alfaDormido, carga * alfaCarga);   // rescoldo base + carga del sensor
                break;
            case EstadoCristal.Activo:
                // latido ranges from 0.5 to 1, so with alfaActivo 0.7 the alpha runs from 0.35 up
                // to 0.7.
                float latido = 0.75f + 0.25f * Mathf.Sin(Time.time * 5f);
                alfa = alfaActivo * latido;
                break;
            case EstadoCristal.Completado:
                alfa = alfaCompletado;
                break;
        }

        // Below 0.01 the renderer is switched off. enabled is only written when it changes.
        bool visible = alfa > 0.01f;
        if (_sr.enabled != visible) _sr.enabled = visible;
        if (visible)
            _sr.color = new Color(color.r, color.g, color.b, alfa);
    }
}
