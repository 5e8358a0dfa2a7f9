using UnityEngine;

/// <summary>
/// Sello del nivel GENERADO que después se retoca a mano.
///
///   El generador de laberintos regenera el contenido del nivel. Este componente
/// guarda en el nivel la firma del contenido tal y como salió del generador: si
/// la firma ya no coincide con lo que hay en la escena, es que se ha retocado a
/// mano.
/// </summary>
public class SelloDelGenerador : MonoBehaviour
{
    [Tooltip("Número de claro.")]
    public int numero;

    /// <summary>
    /// Written when the generator builds the level. If it no longer matches the scene content, the
    /// level has been edited by hand since then.
    /// </summary>
    [Tooltip("Firma del contenido tal y como lo dejó el generador. Si no coincide con lo que hay ahora en la escena, es que se ha retocado a mano.")]
    public string firma;

    [Tooltip("Cuándo se generó (informativo).")]
    public string fecha;
}
