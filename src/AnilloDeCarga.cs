using UnityEngine;

/// <summary>
/// Aro de carga: un arco continuo alrededor de su padre que crece desde las 12 en sentido
/// horario a medida que algo se carga (un cristal bajo la luz, una flor que despierta). Hermano
/// de AnilloSegmentado y, como él, puro visual: quien lo usa le informa del avance.
///
/// El arco es un LineRenderer generado en código.
///
/// Uso: AnilloDeCarga.Crear(padre, radio, color) devuelve el script; luego Fijar(progreso01)
/// lo ajusta.
/// </summary>
public class AnilloDeCarga : MonoBehaviour
{
    private const int PuntosPorVuelta = 96; // polígono suavizado del anillo

    /// <summary>
    /// Radio del anillo, en unidades de mundo.
    /// </summary>
    public float radio = 0.7f;

    /// <summary>
    /// Color del arco cargado.
    /// </summary>
    public Color color = new Color(1f, 0.80f, 0.30f, 0.95f);

    private LineRenderer _arco;
    /// <summary>
    /// The -1 sentinel makes the first Fijar call always draw.
    /// </summary>
    private float _progreso = -1f;

    /// <summary>
    /// Crea como hijo de <paramref name="padre"/> un AnilloDeCarga centrado en él y devuelve su
    /// script, listo para Fijar. Si ya tenía uno, lo reutiliza (no duplica al reaparecer).
    /// </summary>
    public static AnilloDeCarga Crear(Transform padre, float radio, Color color)
    {
        var go = padre.Find("AnilloDeCarga")?.gameObject ?? new GameObject("AnilloDeCarga");
        go.transform.SetParent(padre, false);
        go.transform.localPosition = Vector3.zero;

        var anillo = go.GetComponent<AnilloDeCarga>();
        if (anillo == null)
        {
            anillo = go.AddComponent<AnilloDeCarga>();
        }
        anillo.radio = radio;
        anillo.color = color;
        return anillo;
    }

    /// <summary>
    /// Coloca el aro justo por delante de <paramref name="sobre"/> (la imagen que rodea), en su
    /// misma capa de orden.
    /// </summary>
    public void PorDelanteDe(SpriteRenderer sobre)
    {
        if (sobre == null)
        {
            return;
        }
        Arco().sortingLayerID = sobre.sortingLayerID;
        Arco().sortingOrder = sobre.sortingOrder + 10;
    }

    /// <summary>
    /// Enciende la fracción <paramref name="progreso01"/> de la vuelta, desde las 12 en sentido
    /// horario; 0 lo esconde. Si no ha cambiado nada, no redibuja (se llama en cada frame).
    /// </summary>
    public void Fijar(float progreso01)
    {
        // World rotation, so the arc always starts at twelve o'clock whatever the parent's turn.
        transform.rotation = Quaternion.identity;

        progreso01 = Mathf.Clamp01(progreso01);
        if (progreso01 == _progreso)
        {
            return;
        }
        _progreso = progreso01;

        var lr = Arco();
        lr.enabled = progreso01 > 0f;
        if (!lr.enabled)
        {
            return;
        }

        // Grosor y radio se compensan con la escala del aro en el mundo.
        float escalaVisual = Mathf.Max(0.0001f, transform.lossyScale.x);
        float radioLocal = radio / escalaVisual;
        lr.widthMultiplier = 0.025f / escalaVisual;
        lr.startColor = color;
        lr.endColor = color;

        float grados = 360f * progreso01;
        int puntos = Mathf.Max(2, Mathf.CeilToInt(PuntosPorVuelta * progreso01) + 1);
        lr.positionCount = puntos;
        for (int p = 0; p < puntos; p++)
        {
            float rad = Mathf.Deg2Rad * (90f - grados * p / (puntos - 1)); // 12 y luego en sentido horario
            lr.SetPosition(p, new Vector3(Mathf.Cos(rad) * radioLocal, Mathf.Sin(rad) * radioLocal, 0f));
        }
    }

    /// <summary>
    /// El LineRenderer del arco, creado (escondido) al primer uso.
    /// </summary>
    private LineRenderer Arco()
    {
        if (_arco != null)
        {
            return _arco;
        }
        _arco = GetComponent<LineRenderer>();
        if (_arco == null)
        {
            _arco = gameObject.AddComponent<LineRenderer>();
            _arco.useWorldSpace = false;
            _arco.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            _arco.numCapVertices = 2;
            _arco.enabled = false;
        }
        return _arco;
    }
}
