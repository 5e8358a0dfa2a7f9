using UnityEngine;

/// <summary>
/// Flor pixel-art animada: un ciclo de fotogramas en bucle. El desfase 'fase' evita que todas
/// las flores de la escena vayan a la par. Se gobierna sola: no escucha ningún evento.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class AnimacionFlor : MonoBehaviour
{
    /// <summary>
    /// Fotogramas de la respiración, en orden.
    /// </summary>
    [Tooltip("Fotogramas de la respiración, en orden.")]
    public Sprite[] fotogramas;

    /// <summary>
    /// Fotogramas por segundo de la respiración.
    /// </summary>
    public float fotogramasPorSegundo = 8f;

    /// <summary>
    /// Desfase 0..1 por si hay varias flores a la vez.
    /// </summary>
    [Tooltip("Desfase 0..1 por si hay varias flores a la vez.")]
    public float fase;

    private SpriteRenderer _sr;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        if (fotogramas == null || fotogramas.Length == 0)
        {
            return;
        }

        // Computed from Time.time with no state, so changing the rate mid-play jumps frames. A
        // phase of 1 shifts by 10 s, which is 80 frames at 8 fps.
        int f = (int)((Time.time + fase * 10f) * fotogramasPorSegundo) % fotogramas.Length;
        _sr.sprite = fotogramas[f];
    }
}
