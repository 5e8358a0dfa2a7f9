using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Obstáculo estático de los niveles: área donde NINGÚN esqueje puede crecer
/// — ni la nube propia ni la propagación —, así evitas que pisen un camino
/// marcado. Mismo patrón de registro que Cristal (Instancias estática que el
/// crecimiento consulta, sin tocar nada al pintar).
///
/// Dos formas: Círculo (una piedra, un charco) y Caja (un río, un muro).
/// </summary>
public class Obstaculo : MonoBehaviour
{
    public enum Forma { Circulo, Caja }

    [Tooltip("Forma del área de bloqueo: círculo (piedras) o caja (muros, ríos).")]
    public Forma forma;
    [Tooltip("Radio del bloqueo (solo forma Círculo).")]
    public float radio = 1f;
    [Tooltip("Tamaño del bloqueo (solo forma Caja), en unidades de mundo.")]
    public Vector2 tamano = new Vector2(2f, 2f);
    [Tooltip("El obstáculo también es SÓLIDO para los objetos con físicas (hojas, semillas): la hoja roja no atraviesa un seto (Marta, ago-31). El collider se monta solo al arrancar, con la misma forma que el bloqueo. Desmárcalo en un obstáculo concreto si algo físico tiene que poder pasarlo.")]
    public bool solidoParaFisicas = true;
    [Tooltip("El obstáculo también PARA EL RAYO de los cristales: el rayo no atraviesa un seto (Marta, 1-sep). Desmárcalo en un obstáculo concreto si el rayo tiene que pasarlo.")]
    public bool opacoAlRayo = true;

    /// <summary>
    /// This is a static registry holding only enabled obstacles. On a tie, the one registered first
    /// wins in MasCercano and PrimeroEnElRayo.
    /// </summary>
    public static readonly List<Obstaculo> Instancias = new List<Obstaculo>();

    void OnEnable() { Instancias.Add(this); }
    void OnDisable() { Instancias.Remove(this); }

    void Awake()
    {
        // Intangible configurable: el collider solo se monta al arrancar el
        // juego, con el check marcado y si no tiene ya uno; en el editor el
        // obstáculo se previsualiza con los Gizmos de abajo.
        if (!Application.isPlaying || !solidoParaFisicas) return;
        // An existing Collider2D is left as it is, so a hand-made collider is never doubled or
        // resized.
        if (GetComponent<Collider2D>() != null) return;
        if (forma == Forma.Circulo)
        {
            var cc = gameObject.AddComponent<CircleCollider2D>();
            // Collider sizes are local, so the world radius is divided by the scale: radio 1 under
            // a scale of 2 gives a local radius of 0.5. The 0.01 floor avoids dividing by zero.
            // The circle uses only the x scale.
            float esc = Mathf.Max(0.01f, Mathf.Abs(transform.lossyScale.x));
            cc.radius = radio / esc;   // el radio es en unidades de mundo
        }
        else
        {
            var bc = gameObject.AddComponent<BoxCollider2D>();
            var ls = transform.lossyScale;
            bc.size = new Vector2(tamano.x / Mathf.Max(0.01f, Mathf.Abs(ls.x)),
                                  tamano.y / Mathf.Max(0.01f, Mathf.Abs(ls.y)));
        }
    }

    /// <summary>
    /// ¿El área bloquea el punto? (En unidades de mundo; la caja sigue la
    /// rotación del Transform: "como la roca, rotable".)
    /// </summary>
    public bool Bloquea(Vector2 punto) { return Bloquea(punto, 0f); }

    /// <summary>
    /// Lo mismo ensanchando el área <paramref name="margen"/> unidades de mundo
    /// por fuera: el propagador (MoldeDeMusgo) usa un margen igual a su radio de
    /// propagación, así ninguna punta cae dentro del bloqueo aunque su centro
    /// parta 1,5u por fuera (el caudal azul se metía en las rocas por esto).
    /// Círculo: radio+margen; caja: (tamaño+2·margen) girado. La raíz del
    /// esqueje no usa margen (su centro ya está limpio by construction).
    /// </summary>
    public bool Bloquea(Vector2 punto, float margen)
    {
        Vector2 d = punto - (Vector2)transform.position;
        if (forma == Forma.Circulo)
            return d.magnitude <= radio + margen;
        // The offset is turned by −z into the box's own frame. At angle 0 the trigonometry is
        // skipped.
        float ang = transform.eulerAngles.z;
        if (ang != 0f)
        {
            float r = -ang * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            d = new Vector2(d.x * c - d.y * s, d.x * s + d.y * c);
        }
        return Mathf.Abs(d.x) <= tamano.x * 0.5f + margen
            && Mathf.Abs(d.y) <= tamano.y * 0.5f + margen;
    }

    /// <summary>¿Algún obstáculo bloquea el punto? (Lo llama el crecimiento.)</summary>
    public static bool PuntoBloqueado(Vector2 punto) { return PuntoBloqueado(punto, 0f); }

    /// <summary>Lo mismo con un margen (véase Bloquea(punto, margen)).</summary>
    public static bool PuntoBloqueado(Vector2 punto, float margen)
    {
        for (int i = 0; i < Instancias.Count; i++)
            if (Instancias[i].Bloquea(punto, margen)) return true;
        return false;
    }

    /// <summary>
    /// Distancia con signo del punto a la SUPERFICIE del área (negativa dentro,
    /// 0 en la frontera), girando como Bloquea. Es la función de distancia del
    /// raymarching (capacidades.md, cristal de LUZ): círculo = |d| − radio;
    /// caja = max de las losas por ejes girados.
    /// </summary>
    public float DistanciaSuperficie(Vector2 punto)
    {
        Vector2 d = punto - (Vector2)transform.position;
        if (forma == Forma.Circulo) return d.magnitude - radio;
        float ang = transform.eulerAngles.z;
        if (ang != 0f)
        {
            float r = -ang * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            d = new Vector2(d.x * c - d.y * s, d.x * s + d.y * c);
        }
        float dx = Mathf.Abs(d.x) - tamano.x * 0.5f, dy = Mathf.Abs(d.y) - tamano.y * 0.5f;
        // Inside and on the edge this is exact. Outside, near a corner, it is below the true
        // Euclidean distance, so a raymarch step of this size never passes through the box.
        return Mathf.Max(dx, dy);
    }

    /// <summary>
    /// Normal de la superficie más próxima al punto (para rebotar el rayo).
    /// Fuera del obstáculo no tiene mucho sentido: comprobar PuntoBloqueado
    /// antes. Caja: la cara por la que entra el punto (eje dominante en el
    /// marco girado); círculo: la dirección radial.
    /// </summary>
    public Vector2 NormalEn(Vector2 punto)
    {
        Vector2 d = punto - (Vector2)transform.position;
        if (forma == Forma.Circulo)
            return d.sqrMagnitude > 1e-6f ? d.normalized : Vector2.up;
        float ang = transform.eulerAngles.z;
        Vector2 dl = d;
        if (ang != 0f)
        {
            float r = -ang * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            dl = new Vector2(d.x * c - d.y * s, d.x * s + d.y * c);
        }
        float hx = Mathf.Max(tamano.x * 0.5f, 0.0001f), hy = Mathf.Max(tamano.y * 0.5f, 0.0001f);
        // Each axis is compared relative to its half-size. In a 4×1 box, the point (1.5, 0.4)
        // gives 0.75 against 0.8, so the normal points out of the y face.
        Vector2 n = Mathf.Abs(dl.x) / hx >= Mathf.Abs(dl.y) / hy
            ? new Vector2(Mathf.Sign(dl.x), 0f) : new Vector2(0f, Mathf.Sign(dl.y));
        if (ang != 0f)
        {
            // The normal is turned back by +z into world space.
            float r = ang * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            n = new Vector2(n.x * c - n.y * s, n.x * s + n.y * c);
        }
        return n.sqrMagnitude > 1e-6f ? n.normalized : Vector2.up;
    }

    /// <summary>
    /// Intersección del segmento a+dir·t (t∈[0,largo]) con el área. Círculo:
    /// cuadrática; caja: slabs en el marco girado. Saber si el rayo del cristal
    /// lo PARA (entra en el área antes que el cristal) y con qué punto rebotar.
    /// </summary>
    public bool CortaSegmento(Vector2 a, Vector2 direccion, float largo, out float distancia)
    {
        distancia = 0f;
        Vector2 o = a - (Vector2)transform.position, d = direccion;
        if (forma == Forma.Circulo)
        {
            float b = Vector2.Dot(o, d), cc = o.sqrMagnitude - radio * radio;
            // direccion must be unit length, because the quadratic leaves out the d·d term. A
            // segment starting inside the circle reports no hit, so a ray leaving an obstacle is
            // not stopped by it.
            if (cc <= 0f) return false;             // el origen ya está dentro
            float disc = b * b - cc;
            if (disc < 0f) return false;
            // The smaller root is where the segment enters the circle.
            float t = -b - Mathf.Sqrt(disc);
            if (t <= 0f || t > largo) return false;
            distancia = t;
            return true;
        }
        float ang = transform.eulerAngles.z;
        if (ang != 0f)
        {
            float r = -ang * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            o = new Vector2(o.x * c - o.y * s, o.x * s + o.y * c);
            d = new Vector2(d.x * c - d.y * s, d.x * s + d.y * c);
        }
        float hx = tamano.x * 0.5f, hy = tamano.y * 0.5f;
        if (Mathf.Abs(o.x) <= hx && Mathf.Abs(o.y) <= hy) return false;   // origen dentro
        // The hit interval starts as the whole segment [0, largo] and each axis narrows it. An
        // empty interval means a miss.
        float tEntra = 0f, tSale = largo;
        if (!Losa(o.x, d.x, hx, ref tEntra, ref tSale)) return false;
        if (!Losa(o.y, d.y, hy, ref tEntra, ref tSale)) return false;
        if (tEntra <= 0f || tEntra > largo) return false;
        distancia = tEntra;
        return true;
    }

    static bool Losa(float p, float d, float h, ref float tEntra, ref float tSale)
    {
        // A ray parallel to a slab can only hit if it already lies between that slab's two planes.
        if (Mathf.Abs(d) < 1e-6f) return Mathf.Abs(p) <= h;
        float t1 = (-h - p) / d, t2 = (h - p) / d;
        if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
        tEntra = Mathf.Max(tEntra, t1);
        tSale = Mathf.Min(tSale, t2);
        return tEntra <= tSale;
    }

    /// <summary>
    /// El obstáculo más próximo al punto (o null si no hay ninguno).
    /// </summary>
    public static Obstaculo MasCercano(Vector2 punto)
    {
        Obstaculo mejor = null;
        // The distance is signed, so an obstacle that contains the point beats any outside it.
        // With no obstacles registered this returns null.
        float mejorD = float.MaxValue;
        for (int i = 0; i < Instancias.Count; i++)
        {
            float d = Instancias[i].DistanciaSuperficie(punto);
            if (d < mejorD)
            {
                mejorD = d;
                mejor = Instancias[i];
            }
        }
        return mejor;
    }

    /// <summary>
    /// El obstáculo que el rayo cruza ANTES de gastarse (distancia menor que
    /// <paramref name="largo"/>). null si el camino está limpio. Los que no son
    /// opacos al rayo no tapan (un río no corta un rayo de luz).
    /// </summary>
    public static Obstaculo PrimeroEnElRayo(Vector2 a, Vector2 direccion, float largo, out float distancia)
    {
        Obstaculo mejor = null;
        // distancia starts at largo and shrinks to each hit, so every later obstacle is tested
        // only against the shorter remaining segment and the nearest hit wins.
        distancia = largo;
        for (int i = 0; i < Instancias.Count; i++)
        {
            Obstaculo o = Instancias[i];
            if (o == null || !o.opacoAlRayo || !o.isActiveAndEnabled) continue;
            float t;
            if (!o.CortaSegmento(a, direccion, distancia, out t) || t >= distancia) continue;
            distancia = t;
            mejor = o;
        }
        return mejor;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0.6f, 0.6f, 0.65f, 0.8f);
        if (forma == Forma.Circulo)
            Gizmos.DrawWireSphere(transform.position, radio);
        else
        {
            // Caja girada: Gizmos.matrix con la rotación en z y restauración
            // de la matriz previa.
            var m0 = Gizmos.matrix;
            // Only the z rotation is applied, not the scale, because tamano is already in world
            // units, as in Bloquea.
            Gizmos.matrix = Matrix4x4.TRS(transform.position,
                Quaternion.Euler(0f, 0f, transform.eulerAngles.z), Vector3.one);
            Gizmos.DrawWireCube(Vector3.zero, tamano);
            Gizmos.matrix = m0;
        }
    }
}
