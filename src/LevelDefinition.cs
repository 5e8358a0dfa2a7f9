/*
 * Stores one level's settings as a ScriptableObject asset, created from the Lumi/Level Definition
 * menu: whether crystals need a strict order and an opening hint, Lumi's top speed, the lantern
 * setup and three wind values.
 */
using UnityEngine;

/// <summary>
/// Definición de un nivel (escena): un ScriptableObject con los ajustes de
/// cristales, Lumi, linterna y viento de ese nivel.
/// </summary>
[CreateAssetMenu(menuName = "Lumi/Level Definition", fileName = "Nivel")]
public class LevelDefinition : ScriptableObject
{
    [Header("Identidad")]
    public string nombreNivel = "Nivel sin nombre";

    [Header("Cristales")]
    [Tooltip("Si está marcado, los cristales deben activarse en orden estricto de indiceOrden (Nivel 7).")]
    public bool requiereOrden;
    /// <summary>
    /// The pulses of this opening hint are spaced by intervaloPista, just below.
    /// </summary>
    [Tooltip("Al empezar, los cristales pulsan una vez en secuencia como pista no textual (Nivel 7).")]
    public bool mostrarPistaInicial;
    [Tooltip("Segundos entre los pulsos de la pista inicial.")]
    public float intervaloPista = 0.55f;

    [Header("Lumi")]
    [Tooltip("Velocidad máxima de Lumi. Más lenta en niveles tempranos para enseñar paciencia.")]
    public float velocidadLumi = 3.5f;

    [Header("Linterna")]
    [Tooltip("Configuración del círculo de luz para este nivel. Vacío = valores por defecto.")]
    public ConfiguracionHaz configuracionLinterna;

    /// <summary>
    /// These three wind values have no tooltip, and their units are not fixed here.
    /// </summary>
    [Header("Viento")]
    public float fuerzaPuff = 0.45f;
    public float drenajeSustain = 0.8f;
    public float radioAccionViento = 1.2f;
}
