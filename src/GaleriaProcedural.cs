using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// El hormiguero: se traza como una LÍNEA de nodos y esa línea ES el recorrido de Lumi (su
/// spline). La anchura cambia punto a punto, y las cámaras redondas ensanchan el túnel donde
/// quieras.
///
/// La galería se consulta como un campo de distancia con signo (Sdf): cápsula por tramo del
/// trazado suavizado y redondo por cada cámara.
/// </summary>
public class GaleriaProcedural : MonoBehaviour
{
    public enum Suelo { Arena, Roca }

    [System.Serializable]
    public struct Nodo
    {
        [Tooltip("Posición del nodo en el espacio LOCAL de la galería.")]
        public Vector2 posicion;

        [Tooltip("Anchura del túnel en este nodo (u). 0 = la anchura por defecto de la galería.")]
        public float anchura;
    }

    [Tooltip("Anchura por defecto del túnel (u). Lumi necesita 3 u o más para pasar sin rozar; 3,4 es cómodo.")]
    [Min(1f)] public float anchura = 3.4f;

    [Tooltip("Los nodos del trazado, en orden. Se arrastran en la escena.")]
    public List<Nodo> nodos = new List<Nodo>();

    [System.Serializable]
    public struct Camara
    {
        [Tooltip("Centro de la cámara (ensanche redondo), en el espacio LOCAL de la galería.")]
        public Vector2 centro;

        [Min(0.3f)] public float radio;
    }

    [Tooltip("Cámaras redondas (ensanches) unidas al trazado.")]
    public List<Camara> camaras = new List<Camara>();

    [Tooltip("Puntos intermedios por tramo al suavizar (más = curvas más finas).")]
    [Range(1, 16)] public int subdivisiones = 8;

    [Tooltip("Material del suelo del túnel: arena clara o roca gris (se mezclan solos donde se juntan galerías distintas).")]
    public Suelo suelo;

    // Trazado MUESTREADO: puntos suavizados en el espacio de mundo + acumulado de longitud.
    private List<Vector2> _puntos;
    private List<float> _anchos;
    private List<float> _acum;
    private float _largo;
    private int _firma;

    /// <summary>Longitud del trazado suavizado (u).</summary>
    public float Largo { get { Asegurar(); return _largo; } }

    /// <summary>Puntos del recorrido, en el espacio de mundo.</summary>
    public IReadOnlyList<Vector2> Puntos { get { Asegurar(); return _puntos; } }

    /// <summary>Anchura del túnel en cada punto del recorrido, en unidades.</summary>
    public IReadOnlyList<float> Anchos { get { Asegurar(); return _anchos; } }

    /// <summary>Fuerza un remuestreo en la próxima consulta (el editor lo hace si cambias algo a mano).</summary>
    public void Invalidar() { _puntos = null; }

    /// <summary>
    /// In play mode the path is sampled once and only Invalidar forces a new sample. In the editor
    /// it is sampled again whenever the signature changes, so nodes can be dragged live.
    /// </summary>
    private void Asegurar()
    {
        int firma = Firma();
        if (_puntos != null && (Application.isPlaying || firma == _firma)) return;
        _firma = firma;
        Muestrear();
    }

    /// <summary>
    /// Hashes everything the sampled path depends on. Chamber centres and radii are read directly
    /// in Sdf, so changing them needs no new sample. The int arithmetic wraps on overflow, which is
    /// fine for spotting changes.
    /// </summary>
    private int Firma()
    {
        int h = 17;
        h = h * 31 + nodos.Count;
        h = h * 31 + camaras.Count;
        h = h * 31 + subdivisiones;
        h = h * 31 + anchura.GetHashCode();
        h = h * 31 + transform.position.GetHashCode();
        h = h * 31 + transform.rotation.GetHashCode();
        h = h * 31 + transform.lossyScale.GetHashCode();
        for (int i = 0; i < nodos.Count; i++)
        {
            h = h * 31 + nodos[i].posicion.GetHashCode();
            h = h * 31 + nodos[i].anchura.GetHashCode();
        }
        return h;
    }

    /// <summary>Anchura efectiva en el nodo i: la suya, o la de la galería si no tiene.</summary>
    private float AnchoDe(int i)
    {
        // Any width at or below 0.01 means "use the gallery default", so a fresh node with 0 gets
        // anchura.
        return nodos[i].anchura > 0.01f ? nodos[i].anchura : anchura;
    }

    /// <summary>
    /// Before duplicates are dropped, this gives (n-1)·subdivisiones + 1 points. For example, 4
    /// nodes at 8 subdivisions give 25 points. Width is interpolated linearly in the curve
    /// parameter, not in arc length.
    /// </summary>
    private void Muestrear()
    {
        _puntos = new List<Vector2>();
        _anchos = new List<float>();
        _acum = new List<float>();
        _largo = 0f;

        int n = nodos.Count;
        // With no nodes, all lists stay empty and Largo is 0. Sdf then sees only chambers, or
        // float.MaxValue if there are none.
        if (n == 0) return;

        if (n == 1)
        {
            _puntos.Add(transform.TransformPoint(nodos[0].posicion));
            _anchos.Add(AnchoDe(0));
            _acum.Add(0f);
            return;
        }

        // Each segment emits u = 0 … (s-1)/s. The next segment's u = 0 is this one's u = 1,
        // because the curve passes through p2. So only the last segment adds its endpoint.
        for (int t = 0; t < n - 1; t++)
        {
            // p0 y p3 son los nodos de los extremos (el de antes y el de después; mismo punto si no hay).
            Vector2 p0 = nodos[Mathf.Max(0, t - 1)].posicion;
            Vector2 p1 = nodos[t].posicion;
            Vector2 p2 = nodos[t + 1].posicion;
            Vector2 p3 = nodos[Mathf.Min(n - 1, t + 2)].posicion;
            float a1 = AnchoDe(t), a2 = AnchoDe(t + 1);

            int pasos = (t == n - 2) ? subdivisiones + 1 : subdivisiones;  // el último entra entero
            for (int k = 0; k < pasos; k++)
            {
                float u = k / (float)subdivisiones;
                Vector2 local = CatmullRom(p0, p1, p2, p3, u);
                // Points are converted to world space before measuring, so lengths and Sdf come
                // out in world units with the transform applied.
                Vector2 mundo = transform.TransformPoint(local);

                if (_puntos.Count > 0)
                {
                    float paso = Vector2.Distance(_puntos[_puntos.Count - 1], mundo);
                    // A skipped point loses its width sample too. Skipping keeps consecutive _acum
                    // values at least 0.001 apart, so PuntoEn never divides by a zero-length
                    // segment.
                    if (paso < 0.001f) continue;                    // punto repetido
                    _largo += paso;
                }

                _puntos.Add(mundo);
                _anchos.Add(Mathf.Lerp(a1, a2, u));
                _acum.Add(_largo);
            }
        }
    }

    /// <summary>Catmull-Rom: pasa por los nodos p1 y p2, suavizado por p0 y p3.</summary>
    private static Vector2 CatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
    {
        float t2 = t * t, t3 = t2 * t;
        // Uniform Catmull-Rom: t = 0 returns p1 and t = 1 returns p2. At an end, p0 = p1 or p3 =
        // p2 just flattens the tangent.
        return 0.5f * (2f * p1
            + (-p0 + p2) * t
            + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2
            + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
    }

    // ---------------------------------------------------------------
    // Campo SDF compuesto: cápsula por tramo + redondo por cada cámara.
    // La distancia se mide CONTRA EL SEGMENTO (punto-segmento), con la
    // anchura interpolada a lo largo del tramo.
    // ---------------------------------------------------------------

    /// <summary>Distancia con signo a las paredes (negativo = dentro del túnel). Unidades = mundo.</summary>
    public float Sdf(Vector2 p)
    {
        // The union of all shapes is the minimum of their distances. For example, a point on the
        // axis where the width is 3.4 gives -1.7.
        Asegurar();
        float d = float.MaxValue;
        int n = _puntos.Count;
        if (n == 1)
        {
            // Galería de UN SOLO NODO: no hay tramos, así que se mide el redondo del nodo.
            d = Vector2.Distance(p, _puntos[0]) - _anchos[0] * 0.5f;
        }
        for (int i = 0; i < n - 1; i++)
        {
            Vector2 a = _puntos[i];
            Vector2 ba = _puntos[i + 1] - a;
            float len2 = ba.sqrMagnitude;
            // A zero-length segment would divide by zero, so it is measured from its start point
            // instead.
            float f = len2 > 1e-6f ? Mathf.Clamp01(Vector2.Dot(p - a, ba) / len2) : 0f; // 0..1 a lo largo del tramo
            float q = Vector2.Distance(p, a + ba * f);                                  // distancia al eje del tramo
            // Half-width is taken at the nearest point of the axis, so each segment is a capsule
            // that tapers from one width to the other.
            float mitad = Mathf.Lerp(_anchos[i], _anchos[i + 1], f) * 0.5f;             // media anchura interpolada en el tramo
            d = Mathf.Min(d, q - mitad);
        }
        for (int i = 0; i < camaras.Count; i++)
        {
            Vector2 c = transform.TransformPoint(camaras[i].centro);
            d = Mathf.Min(d, Vector2.Distance(p, c) - camaras[i].radio);
        }
        return d;
    }

    // ---------------------------------------------------------------
    // Consultas de recorrido
    // ---------------------------------------------------------------

    /// <summary>
    /// Devuelve posición, tangente y anchura a una distancia <paramref name="s"/> a lo
    /// largo del trazado (unidades, 0..Largo).
    /// </summary>
    public void PuntoEn(float s, out Vector2 pos, out Vector2 tangente, out float ancho)
    {
        Asegurar();
        int n = _puntos.Count;
        if (n == 0)
        {
            pos = transform.position;
            tangente = Vector2.right;
            ancho = anchura;
            return;
        }
        if (n == 1)
        {
            pos = _puntos[0];
            tangente = Vector2.right;
            ancho = _anchos[0];
            return;
        }

        // Distances beyond either end clamp to the first or last point.
        s = Mathf.Clamp(s, 0f, _largo);
        // This is a linear scan that stops at the first segment ending at or beyond s. The n-2 cap
        // keeps i+1 a valid index.
        int i = 0;
        while (i < n - 2 && _acum[i + 1] < s) i++;

        float seg = Mathf.Max(1e-5f, _acum[i + 1] - _acum[i]);
        float f = Mathf.Clamp01((s - _acum[i]) / seg);

        pos = Vector2.Lerp(_puntos[i], _puntos[i + 1], f);
        // The tangent is the chord direction, so it is constant within a segment and changes in
        // steps at each sample.
        tangente = (_puntos[i + 1] - _puntos[i]).normalized;
        ancho = Mathf.Lerp(_anchos[i], _anchos[i + 1], f);
    }

    /// <summary>Posición de un nodo en el espacio de mundo.</summary>
    public Vector2 NodoEnMundo(int i)
    {
        // Needs at least one node. Out-of-range indices snap to the first or last node.
        return transform.TransformPoint(nodos[Mathf.Clamp(i, 0, nodos.Count - 1)].posicion);
    }

    /// <summary>Posición de una cámara en el espacio de mundo.</summary>
    public Vector2 CamaraEnMundo(int i)
    {
        // Needs at least one chamber. Out-of-range indices snap to the first or last chamber.
        return transform.TransformPoint(camaras[Mathf.Clamp(i, 0, camaras.Count - 1)].centro);
    }

    // ---------------------------------------------------------------
    // Lo de desarrollo: el contorno se ve, y también
    // qué material lleva el suelo.
    // ---------------------------------------------------------------

    private void OnDrawGizmos()
    {
        // Without this, Asegurar would never sample again in play mode, and the gizmo would lag
        // behind edits.
        Invalidar();           // el editor manda: se remuestrea si hay dudas
        Asegurar();
        if (_puntos == null || _puntos.Count == 0) return;

        Color lineaMuro = suelo == Suelo.Roca
            ? new Color(0.7f, 0.75f, 0.85f, 0.9f)
            : new Color(0.95f, 0.8f, 0.45f, 0.9f);
        Color guia = new Color(lineaMuro.r, lineaMuro.g, lineaMuro.b, 0.45f);

        // Eje: línea + dos paredes (a media anchura a cada lado del eje)
        for (int i = 0; i < _puntos.Count - 1; i++)
        {
            Vector2 a = _puntos[i], b = _puntos[i + 1];
            Gizmos.color = lineaMuro;
            Gizmos.DrawLine(a, b);

            Vector2 dir = (b - a).normalized;
            Vector2 normal = new Vector2(-dir.y, dir.x);
            Gizmos.color = guia;
            Gizmos.DrawLine(a + normal * _anchos[i] * 0.5f, b + normal * _anchos[i + 1] * 0.5f);
            Gizmos.DrawLine(a - normal * _anchos[i] * 0.5f, b - normal * _anchos[i + 1] * 0.5f);
        }

        // Radios de las cámaras
        Gizmos.color = guia;
        for (int i = 0; i < camaras.Count; i++)
        {
            Gizmos.DrawWireSphere(transform.TransformPoint(camaras[i].centro), camaras[i].radio);
        }

        // Nodos
        Gizmos.color = lineaMuro;
        for (int i = 0; i < nodos.Count; i++)
        {
            Gizmos.DrawWireSphere(transform.TransformPoint(nodos[i].posicion), 0.12f);
        }
    }
}
