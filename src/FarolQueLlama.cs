/*
 * Sets the halo sprite's alpha each frame from its crystal's state. While dormant it shows a short
 * periodic flash, made stronger by nearby lit seeds; while active it beats; once completed it
 * holds a steady value. A phase taken from the position keeps lanterns out of step, and the final
 * alpha is scaled by intensidad.
 */
using UnityEngine;

/// <summary>
/// El farol que LLAMA: un halo suave que cada ~4 s «respira» sobre su cristal mientras está dormido
/// (invitación) y, si hay una semilla ya encendida cerca, arde de anticipación. Con el cristal activo
/// late, y completado queda sereno. Ajustable por escena.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class FarolQueLlama : MonoBehaviour
{
    [Tooltip("Farol al que pertenece. Vacío = lo busca en el padre.")]
    public Cristal cristal;
    [Tooltip("Color del halo.")]
    public Color color = new Color(1f, 0.85f, 0.45f);

    [Header("Llamada (dormido)")]
    [Tooltip("Cada cuántos segundos destella invitando.")]
    public float intervaloLlamada = 4f;
    [Tooltip("Alfa pico del destello de invitación.")]
    public float alfaLlamada = 0.3f;

    [Header("Anticipación (semilla encendida cerca)")]
    [Tooltip("Distancia a la que empieza a arder de anticipación.")]
    public float radioAnticipo = 3.5f;
    [Tooltip("Alfa máximo de anticipación (semilla pegada).")]
    public float alfaAnticipo = 0.6f;

    [Header("Encendido")]
    public float alfaActivo = 0.7f;
    public float alfaCompletado = 0.5f;
    [Tooltip("Multiplica TODO el brillo del farol (Quararel, 1-dic: deslumbraba). Va por código y no en las escenas, así baja igual en todos los niveles aunque cada uno tenga sus alfas retocados.")]
    [Range(0f, 1f)]
    public float intensidad = 0.45f;

    private SpriteRenderer _sr;
    private float _fase;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        if (cristal == null) cristal = GetComponentInParent<Cristal>();
        // The phase comes from the world position, so lanterns in different places flash at
        // different times; for example, at (1, 0) with a 4 s interval the phase is 7.3 % 4 = 3.3.
        _fase = Mathf.Abs(transform.position.x * 7.3f + transform.position.y * 3.1f) % intervaloLlamada;
    }

    private void LateUpdate()
    {
        // With no crystal assigned or found in a parent, the halo stays hidden.
        if (cristal == null) { _sr.enabled = false; return; }
        float alfa = 0f;
        switch (cristal.Estado)
        {
            case EstadoCristal.Dormido:
            {
                // The flash fills the first 1.1 s of each cycle as half a sine wave, rising to
                // alfaLlamada and falling back to zero.
                float c = (Time.time + _fase) % intervaloLlamada;
                if (c < 1.1f) alfa = Mathf.Sin(c / 1.1f * Mathf.PI) * alfaLlamada; // destello de invitación
                // anticipación por semillas encendidas cercanas
                float cercania = 0f;
                var semillas = SemillaDeLuz.Instancias;
                for (int i = 0; i < semillas.Count; i++)
                {
                    if (!semillas[i].Encendida) continue;
                    float dist = Vector2.Distance(semillas[i].transform.position, cristal.transform.position);
                    // Closeness is 1 with a lit seed at the crystal and 0 at radioAnticipo or
                    // beyond; a distance of 1.75 with radius 3.5 gives 0.5. The nearest lit seed
                    // wins.
                    cercania = Mathf.Max(cercania, 1f - Mathf.Clamp01(dist / radioAnticipo));
                }
                float pulso = 0.82f + 0.18f * Mathf.Sin(Time.time * 6f);
                // The stronger of flash and anticipation is used, and anticipation itself pulses
                // between 82% and 100%.
                alfa = Mathf.Max(alfa, cercania * alfaAnticipo * pulso);
                break;
            }
            case EstadoCristal.Activo:
                // Beats between 50% and 100% of alfaActivo at the same 5 rad/s as the crystal's
                // active tint.
                alfa = alfaActivo * (0.75f + 0.25f * Mathf.Sin(Time.time * 5f));
                break;
            case EstadoCristal.Completado:
                alfa = alfaCompletado;
                break;
        }
        // Visibility is tested before intensidad is applied.
        bool visible = alfa > 0.01f;
        if (_sr.enabled != visible) _sr.enabled = visible;
        if (!visible) return;
        _sr.color = new Color(color.r, color.g, color.b, alfa * intensidad);
    }
}
