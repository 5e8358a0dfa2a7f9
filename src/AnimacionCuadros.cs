using UnityEngine;

/// <summary>
/// Reproductor genérico de un ciclo de sprites (cada uso lleva su array de Sprites). El
/// 'pingPong' hace la ida y vuelta (0 1 2 1 0...) —que un bucle plano del mismo número de
/// cuadros no da—; si el objeto lleva BichoEstorbo, la velocidad se multiplica por su
/// 'velocidad'.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class AnimacionCuadros : MonoBehaviour
{
    /// <summary>
    /// Los cuadros, en orden de reproducción (se repiten en bucle).
    /// </summary>
    [Tooltip("Los cuadros, en orden de reproducción (se repiten en bucle).")]
    public Sprite[] cuadros;

    /// <summary>
    /// Cuadros por segundo a velocidad 1.
    /// </summary>
    [Tooltip("Cuadros por segundo a velocidad 1.")]
    public float cuadrosPorSegundo = 6f;

    /// <summary>
    /// Ida y vuelta (0 1 2 1 0...) en vez de bucle (0 1 2 0 1 2...).
    /// </summary>
    [Tooltip("Ida y vuelta (0 1 2 1 0...) en vez de bucle (0 1 2 0 1 2...).")]
    public bool pingPong;

    /// <summary>
    /// Si hay BichoEstorbo, el ritmo se multiplica por su 'velocidad'.
    /// </summary>
    [Tooltip("Si hay BichoEstorbo, el ritmo se multiplica por su 'velocidad'.")]
    public bool alRitmoDelBicho = true;

    /// <summary>
    /// Desfase inicial en cuadros, para que dos iguales no vayan a la par.
    /// </summary>
    [Tooltip("Desfase inicial en cuadros, para que dos iguales no vayan a la par.")]
    public float fase;

    private SpriteRenderer _sr;
    private BichoEstorbo _bicho;
    private float _t;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        _bicho = GetComponent<BichoEstorbo>();
        // The accumulator is counted in frames, so fase shifts the start by whole or fractional
        // frames.
        _t = fase;
    }

    /// <summary>
    /// LateUpdate runs after every Update of the frame, so it reads this frame's velocidad.
    /// </summary>
    private void LateUpdate()
    {
        if (cuadros == null || cuadros.Length == 0 || _sr == null)
        {
            return;
        }

        // A floor of 0.2 keeps the animation moving forward even if velocidad is zero or negative.
        float ritmo = alRitmoDelBicho && _bicho != null
            ? Mathf.Max(0.2f, _bicho.velocidad)
            : 1f;
        // Accumulating deltaTime means a change in rate keeps the current frame instead of
        // jumping.
        _t += Time.deltaTime * cuadrosPorSegundo * ritmo;

        int n = cuadros.Length;
        int idx;
        // n > 1 is needed because with one frame the cycle would be 0 and the modulo would divide
        // by zero.
        if (pingPong && n > 1)
        {
            // With n = 3 the cycle is 4 and m = 0..3 maps to 0 1 2 1, so the end frames are not
            // repeated.
            int ciclo = 2 * n - 2;
            int m = Mathf.FloorToInt(_t) % ciclo;
            idx = m < n ? m : ciclo - m;
        }
        else
        {
            idx = Mathf.FloorToInt(_t) % n;
        }

        var cuadro = cuadros[idx];
        // A null entry keeps the previous sprite on screen.
        if (cuadro != null && _sr.sprite != cuadro)
        {
            _sr.sprite = cuadro; // solo al cambiar
        }
    }
}
