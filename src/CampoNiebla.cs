using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Campo de niebla: un grupo de círculos (hijos con CirculoNiebla) sobre el que actúan
/// los vientos. Comparte configuración (color, densidad inicial, umbral de bloqueo,
/// regeneración) y responde a la pregunta "¿tapa la niebla este punto?".
///
///   · Un círculo BLOQUEA EL CAMINO de Lumi si su densidad supera el umbral.
///   · `apagaFlores` distingue la niebla (apaga) de los montones de hojas (solo
///     ocultan y bloquean); lo consulta `PuntoBloqueadoQueApaga`.
///   · `regenera` decide si los círculos recuperan densidad cuando cesa el viento.
///
/// Cada círculo de un campo tiene su propia densidad y se disipa por separado.
/// Geometría: todo en el plano XY.
/// </summary>
public class CampoNiebla : MonoBehaviour
{
    [Header("Configuración compartida por los círculos hijos")]
    [Range(0f, 1f)] public float densidadInicial = 1.0f;
    [Tooltip("Densidad recuperada por segundo por cada círculo cuando su viento cesa.")]
    public float velocidadRegeneracion = 0.15f;
    [Tooltip("Segundos sin viento antes de que un círculo empiece a regenerar.")]
    public float retardoRegeneracion = 1.5f;
    [Range(0f, 1f), Tooltip("Densidad a partir de la cual un círculo bloquea el paso de Lumi.")]
    public float umbralBloqueo = 0.45f;

    [Header("Visual (gray-box)")]
    public Color colorNiebla = new Color(0.75f, 0.85f, 1f, 0.6f);

    [Tooltip("Desmarcado = montones de HOJAS: ocultan y bloquean el paso, pero NUNCA apagan una flor activa (regla de Nora). La niebla y la marea sí apagan.")]
    public bool apagaFlores = true;
    [Tooltip("Marcado (defecto): los círculos regeneran su densidad cuando cesa el viento. Desmarcado: una vez DISPERSADOS no vuelven a generarse (montones de hojas que, una vez barridos, se quedan barridos).")]
    public bool regenera = true;

    public static readonly List<CampoNiebla> Instancias = new List<CampoNiebla>();

    void OnEnable()  { Instancias.Add(this); }
    void OnDisable() { Instancias.Remove(this); }

    /// <summary>
    /// Checks every live circle in the scene, not only the children of one field. Returns false
    /// when there are no circles.
    /// </summary>
    public static bool PuntoBloqueado(Vector2 punto)
    {
        var circulos = CirculoNiebla.Instancias;
        for (int i = 0; i < circulos.Count; i++)
            if (circulos[i].Bloquea(punto)) return true;
        return false;
    }

    /// <summary>
    /// Como `PuntoBloqueado`, pero SOLO cuenta un círculo si su campo tiene `apagaFlores`
    /// (los montones de hojas no cuentan: son un obstáculo al paso, no "agua").
    /// Un círculo sin campo padre cuenta siempre.
    /// </summary>
    public static bool PuntoBloqueadoQueApaga(Vector2 punto)
    {
        var circulos = CirculoNiebla.Instancias;
        for (int i = 0; i < circulos.Count; i++)
        {
            if (!circulos[i].Bloquea(punto)) continue;
            // Looked up only for circles that already block the point, which keeps the parent
            // search off non-blocking circles.
            var campo = circulos[i].GetComponentInParent<CampoNiebla>();
            // A circle without a parent field always counts as one that puts flowers out.
            if (campo == null || campo.apagaFlores) return true;
        }
        return false;
    }
}
