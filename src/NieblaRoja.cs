using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Niebla roja: se deshace por donde pasa el rayo. Va sobre el GameObject del campo (RequireComponent)
/// y actúa sobre los círculos hijos: si un círculo cae bajo el rayo, baja su densidad hacia cero.
/// No se regenera. Cuando un círculo llega a cero, una ola deshace el resto del banco por los
/// círculos que se tocan, y cuando no queda ninguno vivo la niebla se quita entera.
/// </summary>
[RequireComponent(typeof(CampoNiebla))]
public class NieblaRoja : MonoBehaviour
{
    [Tooltip("Los dos cristales cuyo rayo deshace esta niebla. Puede quedar VACÍO si la luz viene " +
             "de un RayoDeCristal (el rayo que rebota en los espejos de rocío).")]
    public ConstelacionCristales constelacion;

    [Tooltip("Ancho del rayo a efectos de disipar, en unidades de mundo: el círculo se deshace si " +
             "su centro cae a menos de esto del rayo.")]
    public float alcanceDelRayo = 1.5f;

    [Tooltip("Cuánta densidad quita el rayo por segundo. Bajo = la niebla se abre despacio y se ve.")]
    public float velocidadDisipacion = 0.8f;

    [Tooltip("Densidad por debajo de la cual un círculo rojo deja de bloquear (el normal es 0,45). " +
             "Leo, 2-sep: la roja bloquea hasta DESAPARECER DEL TODO (densidad cero), por eso vale casi cero.")]
    [Range(0.001f, 0.45f)] public float umbralBloqueoRoja = 0.001f;

    [Tooltip("Color de la niebla roja (se lo pasa al CampoNiebla al arrancar).")]
    public Color color = new Color(0.95f, 0.35f, 0.38f, 0.62f);

    [Tooltip("Cuando el rayo deja a cero un círculo, el resto del banco se deshace solo, en cadena por " +
             "los círculos que se tocan (Leo, 9-dic: la niebla roja no se destruía entera, solo el " +
             "tramo que cruzaba el rayo).")]
    public bool seDeshaceEntera = true;

    [Tooltip("Velocidad de la ola que deshace el resto del banco, en unidades de mundo por segundo.")]
    public float velocidadOla = 2.5f;

    /// <summary>Cuándo LLEGA la ola a cada círculo propagado: se deshace a su hora, no a todos los lados a la vez.</summary>
    readonly Dictionary<CirculoNiebla, float> _llegadaOla = new Dictionary<CirculoNiebla, float>();

    /// <summary>¿Está emitiendo el rayo? (hay constelación con al menos dos cristales y ninguno está inactivo).</summary>
    public bool RayoActivo
    {
        get
        {
            // Fewer than two crystals, or any null or inactive one, means no beam.
            if (constelacion == null || constelacion.cristales == null || constelacion.cristales.Length < 2) return false;
            foreach (Cristal c in constelacion.cristales)
                if (c == null || c.Estado == EstadoCristal.Dormido) return false;
            return true;
        }
    }

    private CampoNiebla _campo;

    private void Awake()
    {
        _campo = GetComponent<CampoNiebla>();
        _campo.colorNiebla = color;
        _campo.regenera = false;            // la roja no se reforma sola
        _campo.umbralBloqueo = umbralBloqueoRoja;

        // Esta niebla es INMUNE al viento (soplar, sustain y brisa).
        foreach (CirculoNiebla c in GetComponentsInChildren<CirculoNiebla>(true))
            c.inmuneAlViento = true;
    }

    private void Update()
    {
        // Fetched every frame, inactive children included, so circles added or removed at runtime
        // count, and the wave and the removal check see this same list.
        CirculoNiebla[] circulos = GetComponentsInChildren<CirculoNiebla>(true);
        foreach (CirculoNiebla circulo in circulos)
        {
            if (circulo.Densidad <= 0f)
            {
                // The dictionary check means a circle at zero starts the wave once, not every
                // frame it stays at zero.
                if (seDeshaceEntera && !_llegadaOla.ContainsKey(circulo)) LanzarOla(circulo, circulos);
                continue;
            }
            // Once the wave's arrival time has passed, the circle dissolves even outside the beam.
            bool llegoLaOla = _llegadaOla.TryGetValue(circulo, out float llega) && Time.time >= llega;
            // A circle is hit if its centre is within the beam width plus 35% of its radius, e.g.
            // 1.5 + 2 × 0.35 = 2.2 units.
            if (!llegoLaOla && DistanciaAlRayoMasCercano(circulo.transform.position) > alcanceDelRayo + circulo.RadioMundo * 0.35f) continue;
            circulo.DisiparPorLuz(velocidadDisipacion * Time.deltaTime);
        }

        // Después de disipar: si no queda ningún círculo vivo, el banco de niebla ha desaparecido
        // del todo (pedido: desaparecer completamente, no solo cada anillo por separado).
        if (seDeshaceEntera) QuitarSiYaNoQueda(circulos);
    }

    /// <summary>Si no queda ningún círculo vivo, la niebla roja ya no sirve de nada: se quita entera.</summary>
    private void QuitarSiYaNoQueda(CirculoNiebla[] circulos)
    {
        // With no circles left there is nothing to judge, so nothing is removed.
        if (circulos.Length == 0) return;
        foreach (CirculoNiebla c in circulos) if (c.Densidad > 0f) return;
        if (constelacion == null) { Destroy(gameObject); return; }     // sin constelación: se va el objeto entero
        // Destroying this GameObject would also remove this component and the CampoNiebla, so that
        // circle only loses its own component.
        foreach (CirculoNiebla c in circulos) Destroy(c.gameObject == gameObject ? c : c.gameObject);  // el círculo de este mismo objeto solo pierde su componente
    }

    /// <summary>La ola que deshace el resto del banco: parte del círculo de origen y a cada círculo le
    /// pone la hora a la que le llega según el camino recorrido. Se mide el camino por los círculos que
    /// se TOCAN (y no en línea recta): es el mismo banco.</summary>
    private void LanzarOla(CirculoNiebla origen, CirculoNiebla[] circulos)
    {
        var abierta = new List<CirculoNiebla> { origen };
        var coste = new Dictionary<CirculoNiebla, float> { { origen, 0f } };
        // Shortest path over touching circles: each pass takes the open circle with the lowest
        // cost, a linear scan, so quadratic in the circle count.
        while (abierta.Count > 0)
        {
            int mejor = 0;
            for (int i = 1; i < abierta.Count; i++) if (coste[abierta[i]] < coste[abierta[mejor]]) mejor = i;
            CirculoNiebla c = abierta[mejor];
            abierta.RemoveAt(mejor);
            float c0 = coste[c];
            // Arrival time is now plus path length over speed, e.g. 5 units at 2.5/s arrives 2 s
            // later; speed is floored at 0.01 to avoid dividing by zero.
            float t = Time.time + c0 / Mathf.Max(0.01f, velocidadOla);
            // If an earlier wave already gave this circle an earlier time, that time is kept.
            if (!_llegadaOla.TryGetValue(c, out float ya) || t < ya) _llegadaOla[c] = t;

            foreach (CirculoNiebla d in circulos)
            {
                if (d == c) continue;
                float dist = Vector2.Distance(c.transform.position, d.transform.position);
                // Circles count as touching with 20% slack over the sum of their radii.
                if (dist > (c.RadioMundo + d.RadioMundo) * 1.2f) continue;   // no se tocan: no es el mismo banco por ahí
                float nuevo = c0 + dist;
                // Only a shorter path replaces a known cost; a circle enters the open list only
                // the first time it is reached.
                if (coste.TryGetValue(d, out float anterior) && anterior <= nuevo) continue;
                if (!coste.ContainsKey(d)) abierta.Add(d);
                coste[d] = nuevo;
            }
        }
    }

    /// <summary>Distancia del punto al rayo más cercano: el de entre los dos cristales y el
    /// que lleve cada RayoDeCristal suelto (el que rebota en el espejo de rocío).</summary>
    private float DistanciaAlRayoMasCercano(Vector2 punto)
    {
        // MaxValue means no beam, so every circle stays out of range.
        float d = float.MaxValue;
        if (RayoActivo)
        {
            // Only the first and last crystals define the segment; the middle ones only have to be
            // non-inactive.
            Vector2 a = constelacion.cristales[0].transform.position;
            Vector2 b = constelacion.cristales[constelacion.cristales.Length - 1].transform.position;
            d = DistanciaASegmento(punto, a, b);
        }
        var rayos = RayoDeCristal.Instancias;
        for (int i = 0; i < rayos.Count; i++)
        {
            RayoDeCristal r = rayos[i];
            // Entries may be null, for example destroyed objects, and are skipped.
            if (r == null) continue;
            d = Mathf.Min(d, r.DistanciaAlRayo(punto));
        }
        return d;
    }

    /// <summary>Versión pública: distancia al segmento entre los dos cristales (float.MaxValue si
    /// el rayo no está activo).</summary>
    public float DistanciaAlRayoEntreCristales(Vector2 punto)
    {
        if (!RayoActivo) return float.MaxValue;
        Vector2 a = constelacion.cristales[0].transform.position;
        Vector2 b = constelacion.cristales[constelacion.cristales.Length - 1].transform.position;
        return DistanciaASegmento(punto, a, b);
    }

    private static float DistanciaASegmento(Vector2 punto, Vector2 a, Vector2 b)
    {
        Vector2 ab = b - a;
        float l2 = ab.sqrMagnitude;
        // t is clamped to 0..1 so the nearest point stays on the segment. The floor on l2 avoids
        // dividing by zero when both crystals coincide. Example: a = (0,0), b = (4,0), point (6,3)
        // gives t = 1 and distance 3.6.
        float t = Mathf.Clamp01(Vector2.Dot(punto - a, ab) / Mathf.Max(1e-4f, l2));
        return Vector2.Distance(punto, a + ab * t);
    }

    private void OnDrawGizmosSelected()
    {
        if (constelacion == null || constelacion.cristales == null || constelacion.cristales.Length < 2) return;
        Gizmos.color = new Color(1f, 0.9f, 0.5f, 0.8f);
        Gizmos.DrawLine(constelacion.cristales[0].transform.position,
                        constelacion.cristales[constelacion.cristales.Length - 1].transform.position);
    }
}
