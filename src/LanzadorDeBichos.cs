using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lanza bichos voladores que cruzan el nivel en línea recta por carriles a distintas alturas,
/// con un número fijo de ellos en el aire a la vez y sin repetir carril si se quiere.
///
/// Cada bicho APARECE envuelto en humo y, al llegar al final de su recorrido, EXPLOTA
/// (fogonazo, chispas y humo). Los sonidos solo suenan si el punto se ve en cámara.
///
/// Cuelga de un hueco vacío y se da al play; las piezas son prefabs, visibles en el Project.
/// </summary>
public class LanzadorDeBichos : MonoBehaviour
{
    [Header("Qué bicho")]
    [Tooltip("Prefab del bicho (Assets/Prefabs/Bichos). Se le fuerza volador + Recto al nacer.")]
    public GameObject prefab;

    [Tooltip("Escala con la que nace (1 = la del prefab).")]
    public float escala = 1f;

    [Header("Carriles")]
    [Tooltip("Alturas (y de mundo) por las que cruzan, a 1,5 u entre carriles (Irene, 1-sep: siete, de 4,5 a -4,5). Añade o quita las que quieras.")]
    public float[] alturas = { 4.5f, 3f, 1.5f, 0f, -1.5f, -3f, -4.5f };

    [Tooltip("x donde nacen (fuera del borde derecho del nivel: el fondo del N54 acaba en 17,8).")]
    public float xSalida = 18.8f;

    [Tooltip("x donde desaparecen (fuera del borde izquierdo).")]
    public float xFin = -18.8f;

    [Header("Ritmo")]
    [Tooltip("Cuántos bichos hay en el aire a la vez (Irene: 3).")]
    public int enVueloALaVez = 3;

    [Tooltip("Velocidad de cruce, en unidades por segundo.")]
    public float velocidad = 3.5f;

    [Tooltip("Segundos mínimos entre dos salidas, para que no salgan pegados.")]
    public float intervaloMinimo = 1.2f;

    [Tooltip("Segundos de espera antes de la primera salida al empezar el claro.")]
    public float retardoInicial = 1.5f;

    [Tooltip("Marcado: nunca sale por el mismo carril dos veces seguidas.")]
    public bool sinRepetirCarril = true;

    [Tooltip("Semilla del orden de carriles (0 = distinto cada vez).")]
    public int semilla;

    [Header("Efectos (Irene, 8-dic, N66)")]
    [Tooltip("Halo radial con el que se pintan el humo y la explosión (Arte/Cristal/Glow). Sin él no hay efectos: los bichos aparecen y se van como antes.")]
    public Sprite spriteGlow;

    [Tooltip("Cada bicho APARECE envuelto en una bocanada de humo.")]
    public bool humoAlAparecer = true;
    public Color colorHumo = new Color(0.78f, 0.76f, 0.86f, 0.95f);

    [Tooltip("Al llegar al final de su recorrido, el bicho EXPLOTA (fogonazo, chispas y humo) en vez de desaparecer sin más.")]
    public bool explotaAlFinal = true;
    public Color colorExplosion = new Color(1f, 0.62f, 0.28f, 1f);
    public Color colorHumoExplosion = new Color(0.66f, 0.6f, 0.66f, 0.9f);

    // ---------------------------------------------------------------

    private System.Random _rng;
    private readonly List<BichoEstorbo> _vivos = new List<BichoEstorbo>();
    private float _proximaSalida;
    private int _ultimoCarril = -1;
    private int _nacidos;

    public int EnVuelo
    {
        // Destroyed bugs become Unity-null and are pruned here as a side effect. Live bugs still
        // count until their object is destroyed.
        get
        {
            for (int i = _vivos.Count - 1; i >= 0; i--)
                if (_vivos[i] == null) _vivos.RemoveAt(i);
            return _vivos.Count;
        }
    }

    private void Start()
    {
        // A seed of 0 falls back to the tick count, so the lane order differs each run.
        _rng = new System.Random(semilla != 0 ? semilla : System.Environment.TickCount);
        _proximaSalida = Time.time + Mathf.Max(0f, retardoInicial);
    }

    private void Update()
    {
        if (prefab == null || alturas == null || alturas.Length == 0) return;
        // Calling Start here also restarts the initial delay.
        if (_rng == null) Start();                       // por si llaman antes que el motor
        if (Time.time < _proximaSalida) return;
        if (EnVuelo >= Mathf.Max(0, enVueloALaVez)) return;
        Lanzar();
        // The interval is counted from the actual launch. While the sky is full the timer isn't
        // moved, so a freed slot is filled on the next frame once the interval has passed.
        _proximaSalida = Time.time + Mathf.Max(0.05f, intervaloMinimo);
    }

    /// <summary>Deja salir un bicho por el carril que toque y lo devuelve (por si se quiere mirar).</summary>
    public BichoEstorbo Lanzar()
    {
        int c = ElegirCarril();
        Vector3 pos = new Vector3(xSalida, alturas[c], transform.position.z);
        GameObject go = Instantiate(prefab, pos, Quaternion.identity, transform);
        // For example, the third launch gets the suffix "_vuelo_03". From the hundredth on, the
        // number has three digits.
        go.name = prefab.name.Replace("Bicho_", "") + "_vuelo_" + (++_nacidos).ToString("00");
        // This multiplies the prefab's own scale, unlike the alúas, which get an absolute scale.
        go.transform.localScale = go.transform.localScale * Mathf.Max(0.05f, escala);

        BichoEstorbo b = go.GetComponent<BichoEstorbo>();
        if (b == null) b = go.AddComponent<BichoEstorbo>();
        b.volador = true;
        b.movimiento = BichoEstorbo.Movimiento.Recto;
        // With the defaults, 18.8 → -18.8 gives (-1, 0) over 37.6 u, which is about 10.7 s at 3.5
        // u/s. If xSalida equals xFin, Mathf.Sign(0) is 1, so the bug heads left over a distance
        // of 0.
        b.rumbo = new Vector2(-Mathf.Sign(xSalida - xFin), 0f);
        b.velocidadRebote = Mathf.Max(0.1f, velocidad);
        b.distanciaRecto = Mathf.Abs(xSalida - xFin);
        // Vuelan siempre despiertos.
        b.duermeHastaQueLeDaLaLuz = false;
        // 6.28 ≈ 2π, so the phase covers one full wing cycle.
        b.fase = (float)_rng.NextDouble() * 6.28f;        // aletean cada uno a su ritmo

        // La sombra estática no es del vuelo.
        Transform sombra = go.transform.Find("Sombra");
        if (sombra != null) sombra.gameObject.SetActive(false);

        // APARECE envuelto en humo y, al llegar al final, explota.
        if (spriteGlow != null && humoAlAparecer)
        {
            SpriteRenderer spr = go.GetComponentInChildren<SpriteRenderer>();
            // One layer above the bug, so the smoke covers it. The bug's foreground order is used if no renderer is found.
            int orden = (spr != null ? spr.sortingOrder : BichoEstorbo.OrdenPrimerPlano) + 1;
            EstallidoNiebla.Lanzar(pos, TamanoDe(go) * 1.8f, colorHumo, spriteGlow, 16, orden);
            if (EnCamara(pos)) GestorAudio.Puff();          // solo si se ve nacer
        }
        // Without the glow sprite, or with explotaAlFinal off, the bug ends however BichoEstorbo
        // ends it by default.
        if (spriteGlow != null && explotaAlFinal) b.alLlegarAlFinal = Explotar;

        _vivos.Add(b);
        return b;
    }

    /// <summary>Fogonazo + chispas de luciérnaga + humo donde acaba el bicho.</summary>
    private void Explotar(BichoEstorbo b)
    {
        if (b == null) return;
        Vector3 pos = b.transform.position;
        float tam = TamanoDe(b.gameObject);
        SpriteRenderer spr = b.GetComponentInChildren<SpriteRenderer>();
        int orden = (spr != null ? spr.sortingOrder : BichoEstorbo.OrdenPrimerPlano) + 1;

        DestelloLuciernaga.Lanzar(pos, colorExplosion, spriteGlow, 14);
        EstallidoNiebla.Lanzar(pos, tam * 2f, colorHumoExplosion, spriteGlow, 14, orden);
        // The coroutine runs on the launcher, not on the bug, so the flash keeps playing after the
        // bug is gone.
        StartCoroutine(Fogonazo(pos, tam, orden + 1));
        if (EnCamara(pos)) GestorAudio.Fogonazo();          // el estallido del final
    }

    /// <summary>¿El punto cae dentro de la cámara? El sonido sigue la misma ley que los efectos.</summary>
    private static bool EnCamara(Vector3 pos)
    {
        Camera cam = Camera.main;
        if (cam == null) return false;
        Vector3 v = cam.WorldToViewportPoint(pos);
        // A 5 % margin around the viewport lets sounds play for effects just at the edge.
        return v.x > -0.05f && v.x < 1.05f && v.y > -0.05f && v.y < 1.05f;
    }

    /// <summary>El salto de luz del centro: blanco → color → transparente mientras crece.</summary>
    private System.Collections.IEnumerator Fogonazo(Vector3 pos, float tam, int orden)
    {
        var go = new GameObject("FogonazoBicho");
        go.transform.position = pos;
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = spriteGlow;
        sr.sortingOrder = orden;
        const float dur = 0.35f;
        // This is driven by frames and ends after 0.35 s of accumulated deltaTime. At k = 0.5, the
        // scale is 2.55·tam and alpha is 0.75. The colour reaches colorExplosion at k = 2/3,
        // because Lerp clamps.
        for (float t = 0f; t < dur; t += Time.deltaTime)
        {
            float k = t / dur;
            go.transform.localScale = Vector3.one * tam * Mathf.Lerp(0.6f, 3.2f, 1f - (1f - k) * (1f - k));
            Color c = Color.Lerp(Color.white, colorExplosion, k * 1.5f);
            c.a = 1f - k * k;
            sr.color = c;
            yield return null;
        }
        Destroy(go);
    }

    /// <summary>Tamaño de un bicho: la mitad de su caja de dibujo, para que el estallido sea proporcionado.</summary>
    private static float TamanoDe(GameObject go)
    {
        SpriteRenderer spr = go.GetComponentInChildren<SpriteRenderer>();
        if (spr == null || spr.sprite == null) return 0.8f;
        Vector3 e = spr.bounds.extents;
        // Extents are half the bounds. For example, a 3 × 1.2 u sprite gives 1.5. The result is
        // clamped to 0.4–2, and is 0.8 when there is no sprite.
        return Mathf.Clamp(Mathf.Max(e.x, e.y), 0.4f, 2f);
    }

    // ---------------------------------------------------------------
    private int ElegirCarril()
    {
        if (_rng == null) _rng = new System.Random(semilla != 0 ? semilla : System.Environment.TickCount);
        int n = alturas.Length;
        // With a single lane, no repeat can be avoided.
        if (n == 1) return 0;
        int c = _rng.Next(n);
        if (sinRepetirCarril && c == _ultimoCarril)
            c = (c + 1 + _rng.Next(n - 1)) % n;
        _ultimoCarril = c;
        return c;
    }

    private void OnDrawGizmos()
    {
        if (alturas == null) return;
        float sentido = -Mathf.Sign(xSalida - xFin);
        for (int i = 0; i < alturas.Length; i++)
        {
            float a = alturas[i];
            Gizmos.color = new Color(1f, 0.55f, 0.35f, 0.55f);
            Gizmos.DrawLine(new Vector3(xSalida, a, 0), new Vector3(xFin, a, 0));
            Gizmos.DrawSphere(new Vector3(xSalida, a, 0), 0.18f);
            Vector3 f = new Vector3(xFin, a, 0);
            Gizmos.DrawLine(f, f + new Vector3(-sentido * 0.6f, 0.35f, 0));
            Gizmos.DrawLine(f, f + new Vector3(-sentido * 0.6f, -0.35f, 0));
            // … y una flechita cada 6 u para ver la DIRECCIÓN del vuelo
            for (float x = Mathf.Min(xSalida, xFin) + 4f; x < Mathf.Max(xSalida, xFin) - 2f; x += 6f)
            {
                // With the defaults, arrows sit at x = -14.8, -8.8, -2.8, 3.2, 9.2 and 15.2.
                Vector3 p = new Vector3(x, a, 0);
                Gizmos.DrawLine(p, p + new Vector3(-sentido * 0.4f, 0.22f, 0));
                Gizmos.DrawLine(p, p + new Vector3(-sentido * 0.4f, -0.22f, 0));
            }
        }
    }
}
