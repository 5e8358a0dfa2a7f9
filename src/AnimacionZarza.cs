using UnityEngine;

/// <summary>
/// Maraña animada viva: el sprite recorre sus fotogramas y además se balancea en rotación
/// sobre una rotación base propia. El desfase calculado de la posición evita que todas las
/// marañas de la escena se muevan con el mismo pulso. Se gobierna sola: no escucha ningún evento.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class AnimacionZarza : MonoBehaviour
{
    /// <summary>
    /// Fotogramas del vaivén de la maraña, en orden.
    /// </summary>
    [Tooltip("Fotogramas del vaivén de la maraña, en orden.")]
    public Sprite[] fotogramas;

    /// <summary>
    /// Fotogramas por segundo (lento: la planta respira, no parpadea).
    /// </summary>
    [Tooltip("Fotogramas por segundo (lento: la planta respira, no parpadea).")]
    public float fotogramasPorSegundo = 5f;

    /// <summary>
    /// Amplitud del balanceo de rotación, en grados.
    /// </summary>
    [Tooltip("Amplitud del balanceo de rotación, en grados.")]
    public float vaivenGrados = 1.8f;

    /// <summary>
    /// Ciclos de balanceo por segundo.
    /// </summary>
    [Tooltip("Ciclos de balanceo por segundo.")]
    public float velocidadVaiven = 0.45f;

    /// <summary>
    /// Rotación fija propia de esta zarza (grados); el vaivén oscila sobre ella.
    /// </summary>
    [Tooltip("Rotación fija propia de esta zarza (grados); el vaivén oscila sobre ella.")]
    public float rotacionBase;

    private SpriteRenderer _sr;
    private float _fase;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();

        // Desfase estable por posición: las marañas no se mueven a la par.
        var p = transform.position;
        // This uses the same formula as AnimacionAgua, so water and bramble at the same position
        // share a phase.
        _fase = Mathf.Abs(p.x * 7.31f + p.y * 3.17f) % 1f;
    }

    private void Update()
    {
        if (fotogramas == null || fotogramas.Length == 0)
        {
            // Without frames this returns early, so neither the sprite cycle nor the sway runs.
            return;
        }

        float t = Time.time + _fase * 10f;

        // Respiración: qué fotograma se ve ahora, con el mismo patrón que AnimacionFlor.
        int f = (int)(t * fotogramasPorSegundo) % fotogramas.Length;
        _sr.sprite = fotogramas[f];

        // Vaivén: oscila alrededor de la rotación base.
        float grados = rotacionBase + Mathf.Sin((Time.time + _fase * 9f) * velocidadVaiven * Mathf.PI * 2f) * vaivenGrados;
        // This overwrites the whole local rotation every frame; any rotation set elsewhere is lost
        // and only z is kept.
        transform.localRotation = Quaternion.Euler(0f, 0f, grados);
    }
}
