using UnityEngine;

/// <summary>
/// Agua pixel-art animada: un ciclo de fotogramas en bucle. El desfase inicial, calculado de
/// su posición, hace que los trocitos contiguos no vayan a la par: cada uno pasa por
/// fotogramas distintos, como agua de verdad.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class AnimacionAgua : MonoBehaviour
{
    /// <summary>
    /// Fotogramas del agua, en orden.
    /// </summary>
    [Tooltip("Fotogramas del agua, en orden.")]
    public Sprite[] fotogramas;

    /// <summary>
    /// Fotogramas por segundo del flujo.
    /// </summary>
    [Tooltip("Fotogramas por segundo del flujo.")]
    public float fotogramasPorSegundo = 4f;

    private SpriteRenderer _sr;
    private float _fase;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();

        // Desfase estable por posición: los trocitos contiguos no se mueven a la par.
        var p = transform.position;
        // Abs keeps the phase in 0..1, because C# % keeps the sign. For position (1, 0) it is
        // 0.31. It is fixed in Awake, so later moves don't change it.
        _fase = Mathf.Abs(p.x * 7.31f + p.y * 3.17f) % 1f;
    }

    private void Update()
    {
        if (fotogramas == null || fotogramas.Length == 0)
        {
            return;
        }
        // A phase of 0..1 becomes an offset of up to 10 s, which is up to 40 frames at 4 fps.
        float t = Time.time + _fase * 10f; // desfase grande: cada trocito, otro fotograma
        _sr.sprite = fotogramas[(int)(t * fotogramasPorSegundo) % fotogramas.Length];
    }
}
