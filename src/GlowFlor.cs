using UnityEngine;

/// <summary>
/// La flor de luminiscencia: duerme con UN halo tenue y despierta —se enciende de verdad y
/// LATE— cuando el nivel está resuelto (o no hay resolutor) y todas las flores hijas están
/// abiertas.
///
/// La intensidad se manda por la opacidad del color del SpriteRenderer; el tono lo lleva el
/// campo color.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class GlowFlor : MonoBehaviour
{
    [Tooltip("Color del halo (rosa cálido de la flor).")]
    public Color color = new Color(1f, 0.75f, 0.9f);

    [Header("Opacidad")]
    [Tooltip("Opacidad mientras la flor duerme.")]
    public float alfaTenue = 0.1f;

    [Tooltip("Opacidad base del resplandor (pulsa alrededor de este valor).")]
    public float alfaResplandor = 0.65f;

    private SpriteRenderer _sr;
    private bool _resplandece;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
    }

    private void LateUpdate()
    {
        // A missing resolver counts as solved, so a level without one lights up once all child
        // flowers are open.
        ResolutorNivel resolutor = ResolutorNivel.Instancia;

        // Una vez encendida, se queda encendida.
        if (!_resplandece && (resolutor == null || resolutor.Completado) && FlorHija.TodasAbiertas)
            _resplandece = true;
        float intensidad;
        if (_resplandece)
        {
            // Pulso suave alrededor de la opacidad base del resplandor.
            float pulso = 0.8f + 0.2f * Mathf.Sin(Time.time * 3f);
            // The pulse stays between 0.6 and 1.0 of alfaResplandor, with a period of 2π/3 ≈ 2.1
            // s. For example, 0.65 swings between 0.39 and 0.65.
            intensidad = alfaResplandor * pulso;
        }
        else
        {
            intensidad = alfaTenue;
        }
        _sr.color = new Color(color.r, color.g, color.b, intensidad);
    }
}
