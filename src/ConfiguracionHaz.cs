/*
 * Tuning values for the light beam, kept as an asset that HazDeLuz reads every frame; each
 * sensor's intensity is the falloff curve at distance/radius, scaled by an intensity blended
 * between the wide and concentrated settings.
 */
using UnityEngine;

/// <summary>
/// Parámetros de la linterna de Lumi, todos ajustables por separado.
/// Se crean con Assets > Create > Lumi > Configuración de la Linterna.
/// </summary>
[CreateAssetMenu(menuName = "Lumi/Configuración de la Linterna", fileName = "ConfigLinterna")]
public class ConfiguracionHaz : ScriptableObject
{
    /// <summary>
    /// Rate of exponential smoothing, factor 1 - exp(-value*dt); at 0 or below the beam jumps
    /// straight to the aim.
    /// </summary>
    [Tooltip("Suavizado del movimiento del círculo (mayor = responde más rápido; 0 = sin suavizado). Con giroscopio se quiere 0: la luz clava la mano (decisión de Quararel, jul-06). OJO: los assets ConfigLinterna de los niveles conservan su valor serializado.")]
    public float suavizadoMovimiento = 0f;

    [Header("Modo amplio (luz difusa)")]
    [Tooltip("Radio del círculo de luz amplio, en unidades de mundo.")]
    public float radioCirculo = 1.8f;
    [Range(0f, 1f), Tooltip("Intensidad máxima del modo amplio: ilumina mucho área pero NO alcanza los objetos lejanos (intensidadMinima alta).")]
    public float intensidadAmplia = 0.55f;

    /// <summary>
    /// Both radii blend by concentration: at 0.5, 1.8 and 0.9 give 1.35.
    /// </summary>
    [Header("Modo concentrado (gatillo izquierdo; botón derecho del ratón)")]
    [Tooltip("Radio del círculo cuando la luz está concentrada al máximo.")]
    public float radioConcentrado = 0.9f;
    [Tooltip("Intensidad del centro con la luz concentrada: la luz 'llega más lejos' y carga más rápido. Puede superar 1.")]
    public float intensidadConcentrada = 1.3f;

    /// <summary>
    /// Its value at 0.5 also sets the mesh's inner-ring alpha.
    /// </summary>
    [Tooltip("Intensidad de la luz desde el centro (x=0) hasta el borde (x=1) del círculo.")]
    public AnimationCurve falloff = AnimationCurve.Linear(0f, 1f, 1f, 0f);
    /// <summary>
    /// The sensor's own intensidadMinima wins when it is higher.
    /// </summary>
    [Range(0f, 1f), Tooltip("Intensidad mínima para que un objeto LightSensitive empiece a cargarse.")]
    public float intensidadMinimaActivacion = 0.15f;

    [Tooltip("Color de la luz (el alfa controla la opacidad en el centro).")]
    public Color colorLuz = new Color(1f, 0.85f, 0.45f, 0.45f);
}
