using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// Objeto que se activa/ilumina/desbloquea cuando le da luz suficiente del haz.
/// HazDeLuz llama a RecibirLuz cada frame; tras una carga sostenida se dispara alActivar.
/// </summary>
public class LightSensitive : MonoBehaviour
{
    /// <summary>
    /// Every enabled sensor; HazDeLuz walks this list each frame.
    /// </summary>
    public static readonly List<LightSensitive> Instancias = new List<LightSensitive>();

    [Range(0f, 1f), Tooltip("Intensidad mínima del haz que ESTE objeto necesita para cargarse. Los objetos 'lejanos' usan valores altos: exigen centrar bien la luz (Nivel 2).")]
    public float intensidadMinima = 0f;
    [Tooltip("Radio del objeto, en unidades de mundo. 0 = puntual (como siempre). Con radio, el haz lo carga con tocar cualquier punto de su círculo, no solo el centro: es lo que hace quemables de verdad las zarzas GRANDES (Quararel, ago-31).")]
    public float radioObjeto = 0f;
    [Tooltip("Segundos de iluminación (a intensidad 1) necesarios para activarse.")]
    public float tiempoActivacion = 1f;
    [Tooltip("Exposición que se pierde por segundo cuando no llega luz.")]
    public float velocidadDecaimiento = 1.5f;
    [Tooltip("Si está marcado, una vez activado no se desactiva al perder la luz.")]
    public bool permanente = true;

    public bool Activado { get; private set; }

    /// <summary>Carga actual normalizada 0..1 (exposición acumulada / tiempoActivacion).</summary>
    public float Exposicion01 => Mathf.Clamp01(_exposicion / Mathf.Max(0.01f, tiempoActivacion));

    /// <summary>
    /// True si le llegó luz del haz en el último frame procesado. Con tiempoActivacion muy alto,
    /// Activado nunca pasa a true y este flag sirve de repetidor de intensidad.
    /// </summary>
    public bool IluminadoAhora { get; private set; }

    private float _exposicion;
    private bool _luzEsteFrame;

    private void OnEnable() { Instancias.Add(this); }
    private void OnDisable()
    {
        Instancias.Remove(this);
        IluminadoAhora = false;
        _luzEsteFrame = false;
    }

    /// <summary>Llamado por HazDeLuz cada frame mientras el sensor está dentro del haz.</summary>
    public void RecibirLuz(float intensidad)
    {
        // Marks light even once activated, which keeps non-permanent sensors on.
        _luzEsteFrame = true;
        if (!Activado)
            _exposicion += intensidad * Time.deltaTime;
    }

    private void LateUpdate()
    {
        // Reads this frame's RecibirLuz calls, which come from Update and so arrive before
        // LateUpdate.
        IluminadoAhora = _luzEsteFrame;

        if (!Activado)
        {
            if (!_luzEsteFrame)
            {
                // At 1.5/s a full 1-second charge drains in about 0.67 s.
                _exposicion = Mathf.Max(0f, _exposicion - velocidadDecaimiento * Time.deltaTime);
            }
            else if (_exposicion >= tiempoActivacion)
            {
                Activado = true;
                alActivar?.Invoke();
            }
        }
        else
        {
            // Permanent sensors stay active until Desactivar or Reiniciar.
            if (!permanente && !_luzEsteFrame)
                Desactivar();
        }

        // Cleared so the next frame needs a fresh RecibirLuz call.
        _luzEsteFrame = false;
    }

    /// <summary>Desactiva el sensor (desde un evento o por código) y dispara alDesactivar.</summary>
    public void Desactivar()
    {
        // Does nothing when inactive, so alDesactivar fires only once per activation.
        if (!Activado) return;
        Activado = false;
        _exposicion = 0f;
        alDesactivar?.Invoke();
    }

    /// <summary>Reinicia el estado (p. ej. al recargar el nivel sin destruir la escena).</summary>
    public void Reiniciar()
    {
        // Unlike Desactivar, this fires no event.
        Activado = false;
        _exposicion = 0f;
    }

    public UnityEvent alActivar;
    public UnityEvent alDesactivar;
}
