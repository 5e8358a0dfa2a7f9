using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Light2D de la flor hogar: aporta LUZ REAL de escena (no es un shader) que
/// alumbra el gray-box incluso a oscuras.
/// Requiere el paquete 2D URP (la clase Light2D vive en UnityEngine.Rendering.Universal).
/// </summary>
[RequireComponent(typeof(Light2D))]
public class LuzFlor2D : MonoBehaviour
{
    [Header("Intensidades")]
    [Tooltip("Brillo de la flor dormida (antes de completar el puzzle).")]
    public float intensidadTenue = 0.25f;
    [Tooltip("Brillo base del resplandor (pulsa alrededor de este valor).")]
    public float intensidadResplandor = 1.5f;
    [Tooltip("Color del resplandor (rosa cálido de la flor).")]
    public Color colorResplandor = new Color(1f, 0.75f, 0.9f);
    [Tooltip("Color tenue mientras duerme.")]
    public Color colorTenue = new Color(0.6f, 0.5f, 0.75f);

    private Light2D _luz;
    private bool _resplandece;

    private void Awake()
    {
        _luz = GetComponent<Light2D>();
    }

    private void LateUpdate()
    {
        // La flor despierta con el puzzle completado, todas las flores hija abiertas
        // y ningún espino de la flor vivo; después ya no se apaga.
        var resolutor = ResolutorNivel.Instancia;
        if (!_resplandece)
        {
            // With no resolver, the puzzle counts as solved.
            bool puzzleOk = resolutor == null || resolutor.Completado;
            if (puzzleOk && FlorHija.TodasAbiertas && EspinoDeLaFlor.NingunoVivo)
                _resplandece = true;
        }

        if (_resplandece)
        {
            // Pulso suave
            float pulso = 0.8f + 0.2f * Mathf.Sin(Time.time * 3f);
            _luz.color = colorResplandor;
            _luz.intensity = intensidadResplandor * pulso;
        }
        else
        {
            // Colour and intensity are written every frame, overriding values set on the Light2D.
            _luz.color = colorTenue;
            _luz.intensity = intensidadTenue;
        }
    }
}
