using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Anillo de progreso: un donut partido en N trozos angulares separados, que se van
/// encendiendo de uno en uno a medida que se completan objetivos. Es puro visual (no escucha
/// ningún evento): quien lo usa le informa del avance.
///
/// Cada trozo es un LineRenderer generado en código.
///
/// Uso: AnilloSegmentado.Crear(padre, radio, colorEncendido) devuelve el script; luego
/// Fijar(total, hechos) lo ajusta.
/// </summary>
public class AnilloSegmentado : MonoBehaviour
{
    private const int PuntosPorVuelta = 96; // polígono suavizado del anillo
    /// <summary>
    /// Gap left between neighbouring segments, split half on each side; it only applies when total
    /// &gt; 1, so a single segment closes into a full ring.
    /// </summary>
    private const float HuecoGrados = 7f;

    /// <summary>
    /// Radio del anillo, en unidades de mundo.
    /// </summary>
    public float radio = 0.7f;

    /// <summary>
    /// Color de los trozos ya completados.
    /// </summary>
    public Color colorEncendido = new Color(1f, 0.75f, 0.9f, 0.95f);

    /// <summary>
    /// Color de los trozos pendientes.
    /// </summary>
    public Color colorApagado = new Color(1f, 1f, 1f, 0.3f);

    private readonly List<LineRenderer> _trozos = new List<LineRenderer>();
    private Material _material;
    private int _capa;
    private int _orden = 20;
    /// <summary>
    /// The -1 sentinels make the first Fijar call never match the early return, so the first call
    /// always builds geometry.
    /// </summary>
    private int _total = -1;
    private int _hechos = -1;

    /// <summary>
    /// Crea como hijo de <paramref name="padre"/> un AnilloSegmentado centrado en él y devuelve
    /// su script, listo para Fijar. Si ya tenía uno, lo reutiliza (no duplica al reaparecer).
    /// </summary>
    public static AnilloSegmentado Crear(Transform padre, float radio, Color encendido)
    {
        // Reuses an existing child with this exact name; a new GameObject starts at the scene root
        // and is reparented just below.
        var go = padre.Find("AnilloSegmentado")?.gameObject ?? new GameObject("AnilloSegmentado");
        go.transform.SetParent(padre, false);
        go.transform.localPosition = Vector3.zero;

        var anillo = go.GetComponent<AnilloSegmentado>();
        if (anillo == null)
        {
            anillo = go.AddComponent<AnilloSegmentado>();
        }
        anillo.radio = radio;
        anillo.colorEncendido = encendido;
        return anillo;
    }

    /// <summary>
    /// Coloca el anillo justo por delante de <paramref name="sobre"/> (la imagen sobre la que
    /// va), honrando su misma capa de orden.
    /// </summary>
    public void PorDelanteDe(Renderer sobre)
    {
        if (sobre == null)
        {
            return;
        }

        _capa = sobre.sortingLayerID;
        // Segments draw 10 orders above the image; lit ones add 1 more later, so both stay in
        // front of it.
        _orden = sobre.sortingOrder + 10;
        foreach (var trozo in _trozos)
        {
            trozo.sortingLayerID = _capa;
            trozo.sortingOrder = _orden;
        }
    }

    /// <summary>
    /// Pinta el anillo partido en <paramref name="total"/> trozos de los que los
    /// <paramref name="hechos"/> primeros están encendidos. Idempotente: si nada de lo pedido ha
    /// cambiado respecto a lo ya dibujado, no reconstruye nada (es barato llamarlo en cada frame
    /// o en cada ganancia de puntos); solo rehace la geometría si cambia el número de trozos.
    /// </summary>
    public void Fijar(int total, int hechos)
    {
        // This sets world rotation, so it cancels any parent rotation and the first segment always
        // starts at twelve o'clock.
        transform.rotation = Quaternion.identity;

        // Keeps hechos in 0..total; a negative total counts as 0.
        hechos = Mathf.Clamp(hechos, 0, Mathf.Max(0, total));
        // Colours and radius changed after drawing only take effect once total or hechos changes.
        if (total == _total && hechos == _hechos)
        {
            return;
        }
        bool geometriaRehecha = total != _total;
        _total = total;
        _hechos = hechos;

        // One material shared by every segment, created on first use.
        if (_material == null)
        {
            _material = new Material(Shader.Find("Sprites/Default"));
        }

        // Solo se hacen nuevos trozos si hacen falta (la primera vez, o si crece el total).
        while (_trozos.Count < total)
        {
            var go = new GameObject("Trozo_" + _trozos.Count);
            go.transform.SetParent(transform, false);

            var lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = false;
            lr.sharedMaterial = _material;
            lr.numCapVertices = 2;
            lr.sortingLayerID = _capa;
            lr.sortingOrder = _orden;
            _trozos.Add(lr);
        }

        // Trozos como arcos de grosor 0.025 separados HuecoGrados grados; grosor y radio se
        // compensan con la escala del anillo en el mundo.
        float escalaVisual = Mathf.Max(0.0001f, transform.lossyScale.x);
        float grosor = 0.025f / escalaVisual;
        float radioLocal = radio / escalaVisual;

        float hueco = total > 1 ? HuecoGrados : 0f;
        // Max(1, total) avoids dividing by zero; with total 0 every segment is disabled anyway.
        float pasoGrados = 360f / Mathf.Max(1, total);

        for (int i = 0; i < _trozos.Count; i++)
        {
            var lr = _trozos[i];
            bool visible = i < total;
            // Segments are never destroyed when total shrinks; the extras are only hidden and
            // reused if it grows again.
            lr.enabled = visible;
            if (!visible)
            {
                continue;
            }

            lr.widthMultiplier = grosor;
            Color color = i < hechos ? colorEncendido : colorApagado;
            lr.startColor = color;
            lr.endColor = color;
            // Los trozos encendidos pintan un pelín por encima de los apagados.
            lr.sortingOrder = _orden + (i < hechos ? 1 : 0);

            // Positions are recomputed only when total changes; new segments only appear when
            // total grows, which always rebuilds.
            if (!geometriaRehecha && lr.positionCount > 0)
            {
                continue; // ya está dibujado, solo tocaba recolorear/mostrar
            }

            // With total 4, each step is 90 degrees, so segment 0 runs from 3.5 to 86.5 degrees.
            float a0 = i * pasoGrados + hueco * 0.5f;
            float a1 = (i + 1) * pasoGrados - hueco * 0.5f;
            // For 83 degrees that is ceil(96 * 83 / 360) + 1 = 24 points; a line needs at least 2.
            int puntos = Mathf.Max(2, Mathf.CeilToInt(PuntosPorVuelta * (a1 - a0) / 360f) + 1);
            lr.positionCount = puntos;
            for (int p = 0; p < puntos; p++)
            {
                float angulo = Mathf.Lerp(a0, a1, p / (float)(puntos - 1));
                // Subtracting from 90 puts angle 0 at the top and makes larger angles go
                // clockwise.
                float rad = Mathf.Deg2Rad * (90f - angulo); // 12 y luego en sentido horario
                lr.SetPosition(p, new Vector3(Mathf.Cos(rad) * radioLocal, Mathf.Sin(rad) * radioLocal, 0f));
            }
        }
    }
}
