using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// El nivel entero, armado a partir de los trozos de pasillo (<see cref="GaleriaProcedural"/>) que cuelgan
/// de este objeto. Da la distancia con signo a los túneles y el ruido de sus paredes.
/// </summary>
public class CuevaProcedural : MonoBehaviour
{
    [Header("Aspecto")]
    [Tooltip("Unidades de mundo que cubre una loseta de la textura de tierra.")]
    public float escalaTierra = 9f;
    [Tooltip("Unidades que cubre una loseta de arena (suelo de los túneles de arena).")]
    public float escalaArena = 7f;
    [Tooltip("Unidades que cubre una loseta de roca (suelo de los túneles de roca).")]
    public float escalaRoca = 6f;
    [Tooltip("Irregularidad de las paredes (u): 0 = túnel de tubo, 0,25 = excavado por hormigas.")]
    [Range(0f, 0.6f)] public float rugosidad = 0.22f;
    [Tooltip("Penumbra pegada a la pared, por dentro del túnel (u).")]
    [Range(0f, 1.5f)] public float bordeSombra = 0.5f;
    [Tooltip("Oscurece el túnel por dentro (0 = arena a plena luz, 1 = casi negro).")]
    [Range(0f, 1f)] public float penumbraTunel = 0.35f;

    [Header("Superficie")]
    [Tooltip("Dibuja arriba la línea de tierra con su hierba y un poco de cielo.")]
    public bool superficieArriba = true;
    [Tooltip("Distancia del borde superior del nivel a la línea de hierba (u).")]
    public float alturaSuperficie = 0.9f;
    public Color cielo = new Color(0.08f, 0.09f, 0.18f);

    [Header("Bloqueo")]
    [Tooltip("Lado de la celda con la que se forran las paredes (u). 0,25 = paredes fieles al dibujo.")]
    [Range(0.1f, 0.5f)] public float celdaBloqueo = 0.25f;
    [Tooltip("Grosor de tierra que se bloquea alrededor de cada túnel (u); más allá nadie llega.")]
    public float grosorBloqueo = 1.3f;

    [Header("Salida")]
    [Tooltip("Píxeles por unidad del fondo (108 = el de todos los claros).")]
    public int ppu = 108;
    [Tooltip("Semilla del ruido de las paredes.")]
    public int semilla = 54;

    public List<GaleriaProcedural> Galerias()
    {
        // GetComponentsInChildren skips inactive objects, so disabled galleries are left out. A
        // new list is built on every call.
        return new List<GaleriaProcedural>(GetComponentsInChildren<GaleriaProcedural>());
    }

    /// <summary>Distancia con signo a TODOS los túneles. Negativo dentro. El ruido del borde se suma acá.</summary>
    public float Sdf(Vector2 p, List<GaleriaProcedural> galerias)
    {
        return SdfLiso(p, galerias, out _, out _) + RuidoBorde(p);
    }

    /// <summary>
    /// La parte de <see cref="Sdf"/> que depende sólo de los trozos, sin el ruido. Da el perfil de la arena y
    /// el de la roca, cada uno por separado. El del nivel es el menor de los dos.
    /// </summary>
    public float SdfLiso(Vector2 p, List<GaleriaProcedural> galerias, out float dArena, out float dRoca)
    {
        // Stays float.MaxValue when no gallery of that floor counts. With none at all, every point
        // reads as outside.
        dArena = float.MaxValue;
        dRoca = float.MaxValue;
        for (int i = 0; i < galerias.Count; i++)
        {
            GaleriaProcedural g = galerias[i];
            if (g == null || g.nodos.Count == 0) continue;
            float d = g.Sdf(p);
            if (g.suelo == GaleriaProcedural.Suelo.Roca) { if (d < dRoca) dRoca = d; }
            else if (d < dArena) dArena = d;
        }
        return Mathf.Min(dArena, dRoca);
    }

    /// <summary>
    /// El ruido del borde del túnel, aparte de <see cref="Sdf"/> para poder usarlo solo.
    /// </summary>
    public float RuidoBorde(Vector2 p)
    {
        if (rugosidad <= 0f) return 0f;
        // The two octaves, weighted 0.65 and 0.35, add up to 0..1. Shifting by 0.5 and doubling
        // gives −1..1, so walls move at most ±rugosidad (±0.22 by default). Seed + 91 keeps the
        // second octave from matching the first.
        float r = (Valor(p * 0.75f, semilla) * 0.65f + Valor(p * 2.3f, semilla + 91) * 0.35f - 0.5f) * 2f;
        return r * rugosidad;
    }

    private static float Hash(int x, int y, int s)
    {
        // Relies on int multiplication wrapping on overflow. The same x, y and seed always give
        // the same value.
        int h = x * 374761393 + y * 668265263 + s * 1442695041;
        h = (h ^ (h >> 13)) * 1274126177;
        // Clearing the sign bit keeps the result in 0..1.
        return ((h ^ (h >> 16)) & 0x7fffffff) / 2147483647f;
    }

    /// <summary>Ruido de valor suavizado (interpolado), entre 0 y 1.</summary>
    private static float Valor(Vector2 p, int s)
    {
        // FloorToInt rounds negatives down, so x = −0.3 gives cell −1 with fraction 0.7.
        int x0 = Mathf.FloorToInt(p.x), y0 = Mathf.FloorToInt(p.y);
        float fx = p.x - x0, fy = p.y - y0;
        // The smoothstep fade 3f² − 2f³ keeps the noise smooth across cell edges; 0.25 becomes
        // 0.15625.
        fx = fx * fx * (3f - 2f * fx);
        fy = fy * fy * (3f - 2f * fy);
        float a = Hash(x0, y0, s), b = Hash(x0 + 1, y0, s);
        float c = Hash(x0, y0 + 1, s), d = Hash(x0 + 1, y0 + 1, s);
        return Mathf.Lerp(Mathf.Lerp(a, b, fx), Mathf.Lerp(c, d, fx), fy);
    }
}
