using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// El cristal despertado EMITE luz: de él sale un rayo de luz recta por donde
/// mire, que va reflejándose en los espejos de rocío hasta tocar otro cristal y
/// despertarlo; así se siguen cadenas de cristales.
///
/// Lo cortan los obstáculos, las zonas de susto y los bichos que estorban; donde
/// choca con ellos saltan chispas.
/// </summary>
public class RayoDeCristal : MonoBehaviour
{
    /// <summary>
    /// This holds only enabled instances: they are added in OnEnable and removed in OnDisable.
    /// </summary>
    public static readonly List<RayoDeCristal> Instancias = new List<RayoDeCristal>();

    [Tooltip("El rayo sigue la rotación del objeto: girar el cristal 90 grados " +
             "gira el rayo 90 grados. Desmárcalo para que anguloSalida sea un " +
             "ángulo de mundo fijo, pase lo que pase con el transform " +
             "(comportamiento antiguo).")]
    public bool giraConElObjeto = true;

    [Tooltip("El cristal se puede ORIENTAR CON EL VIENTO como la lente de rocío " +
             "(remolino encima + gatillo/hombro): al arrancar se le monta solo un " +
             "GiroPorViento si no lo tiene. Desmárcalo en un cristal que tenga que " +
             "quedarse fijo.")]
    public bool giraConElViento = true;

    [Tooltip("Emite SIEMPRE que el componente esté activo, aunque no haya Cristal " +
             "en el objeto (el láser de la gota de luz del N52). Sin marcar, emite " +
             "solo con el Cristal despierto.")]
    public bool emitirSiempre;

    [Tooltip("Hacia dónde sale el rayo del cristal (en grados; 0 = a la derecha, 90 = " +
             "arriba). Se SUMA a la rotación Z del objeto: girar el cristal en la " +
             "escena gira el rayo.")]
    public float anguloSalida;

    [Tooltip("Largo máximo de cada tramo, en unidades de mundo.")]
    public float alcance = 22f;

    [Tooltip("Cuántas veces puede rebotar en espejos. Generoso a propósito: con 3, " +
             "en cuanto Quararel puso cuatro lentes en fila (N49, 1-sep) el rayo llegaba " +
             "a la cuarta y se paraba sin reflejarse; parecía que la lente estaba " +
             "rota.")]
    public int rebotesMaximos = 8;

    [Tooltip("Radio con el que el rayo 've' a otro cristal para acabar en él y " +
             "despertarlo.")]
    public float radioCristal = 0.5f;

    [Tooltip("Color del rayo.")]
    public Color color = new Color(1f, 0.93f, 0.62f, 0.75f);

    [Tooltip("Grosor del HALO del rayo.")]
    public float grosor = 0.4f;

    [Tooltip("Grosor del NÚCLEO, la línea clara de dentro (fracción del halo). Es lo " +
             "que hace que el rayo se vea nítido y no una mancha de luz.")]
    [Range(0.05f, 0.6f)]
    public float nucleo = 0.22f;

    [Tooltip("Sprite del TRAZO: tiene que ser una banda UNIFORME a lo largo " +
             "(RayoLinea.png). Con el Glow, que es redondo, al estirarlo se apagan " +
             "las puntas y se ve un manchón en vez de una línea.")]
    public Sprite spriteTrazo;

    [Tooltip("Sprite de los destellos de salida, rebote y final (el Glow redondo de " +
             "siempre).")]
    public Sprite spriteDestello;

    [Tooltip("Tamaño del destello que marca de dónde SALE el rayo, dónde REBOTA y " +
             "dónde ACABA. Sin estos puntos el trayecto se pierde de vista.")]
    public float destellos = 0.55f;

    [Tooltip("Orden de dibujo: por delante de la niebla que corta.")]
    public int ordenRender = 8;

    /// <summary>
    /// Rebuilt in every LateUpdate, and empty while the beam is off or disabled.
    /// </summary>
    public readonly List<(Vector2 a, Vector2 b)> Tramos = new List<(Vector2, Vector2)>();

    /// <summary>Ángulo real del rayo en este fotograma (lo que marca el transform).</summary>
    public float AnguloEfectivo =>
        anguloSalida + (giraConElObjeto ? transform.eulerAngles.z : 0f);

    public Vector2 DireccionSalida
    {
        get
        {
            float r = AnguloEfectivo * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(r), Mathf.Sin(r));
        }
    }

    private Cristal _cristal;
    private Cristal[] _otrosCristales = new Cristal[0];
    private readonly List<SpriteRenderer> _trazos = new List<SpriteRenderer>();
    private readonly List<SpriteRenderer> _puntos = new List<SpriteRenderer>();

    void OnEnable() => Instancias.Add(this);

    void OnDisable()
    {
        // LateUpdate stops running while the component is disabled, so the path is cleared and the
        // sprites are hidden here. Otherwise the last beam would stay visible, and DistanciaAlRayo
        // would keep reporting it.
        Instancias.Remove(this);
        Tramos.Clear();
        _hayImpacto = false;
        foreach (var sr in _trazos) if (sr != null) sr.enabled = false;
        foreach (var sr in _puntos) if (sr != null) sr.enabled = false;
        // The sparks hang from a root of their own, so they are put out too; their slots are
        // free again for the next hit.
        foreach (var c in _chispas) if (c.t != null) c.t.gameObject.SetActive(false);
    }

    void Awake()
    {
        // A missing Cristal leaves this null. The GiroPorViento below is only added while playing
        // and when none is present.
        _cristal = GetComponent<Cristal>();
        // Se orienta con el AIRE, como la lente: así no hay que montar a mano el
        // giro por viento en cada cristal.
        if (Application.isPlaying && giraConElViento
            && GetComponent<GiroPorViento>() == null)
            gameObject.AddComponent<GiroPorViento>();
    }

    /// <summary>
    /// The list is built once. Crystals created later are never targeted, and destroyed ones are
    /// skipped by the null check in Trazar.
    /// </summary>
    void Start()
    {
        // Una sola vez: los demás cristales de la escena, que el rayo puede
        // alcanzar y despertar.
        var todos = FindObjectsByType<Cristal>(FindObjectsSortMode.None);
        var list = new List<Cristal>();
        // The own crystal is excluded, so the beam cannot end where it starts.
        foreach (var c in todos) if (c != null && c != _cristal) list.Add(c);
        _otrosCristales = list.ToArray();
    }

    bool _hayImpacto;
    Vector2 _impacto;
    Vector2 _normalImpacto;

    private readonly List<Chispa> _chispas = new List<Chispa>();
    private Transform _raizChispas;
    private float _acumuladorChispas;

    void LateUpdate()
    {
        // This is rebuilt every frame. While the beam is not emitting, Tramos stays empty, so
        // Pintar hides every sprite and the sparks stop spawning but still fade out.
        Tramos.Clear();
        _hayImpacto = false;

        // Any state other than Dormido emits. With no Cristal on the object, only emitirSiempre
        // makes it emit.
        if (emitirSiempre || (_cristal != null && _cristal.Estado != EstadoCristal.Dormido))
            Trazar();
        Pintar();
        ActualizarChispas();
    }

    void OnDestroy()
    {
        if (_raizChispas != null) Destroy(_raizChispas.gameObject);
    }

    // =========================================================== trazado

    void Trazar()
    {
        Vector2 origen = transform.position;
        Vector2 dir = DireccionSalida;
        EspejoDeRocio saltado = null;

        // This gives up to rebotesMaximos + 1 segments. If the last one still ends on a mirror,
        // the beam stops there with no impact and no sparks.
        for (int rebote = 0; rebote <= rebotesMaximos; rebote++)
        {
            // ¿Hay algo que CORTE el rayo antes de su alcance?
            float ocluido; float t;
            // Each blocker query is limited to the distance found so far, so ocluido ends at the
            // nearest cut, and a later query only returns a hit when it is nearer than the earlier
            // ones.
            var topePared = Obstaculo.PrimeroEnElRayo(origen, dir, alcance, out t);
            ocluido = topePared != null ? t : alcance;
            var topeZona = ZonaSusto.PrimeraEnElRayo(origen, dir, ocluido, out t);
            if (topeZona != null) ocluido = t;
            var topeBicho = BichoEstorbo.PrimeroEnElRayo(origen, dir, ocluido, out t);
            if (topeBicho != null) ocluido = t;

            // espejos
            EspejoDeRocio espejo = null;
            Vector2 punto = origen + dir * ocluido;
            Vector2 nuevoDir = dir;
            float mejor = float.MaxValue;

            foreach (var e in EspejoDeRocio.Instancias)
            {
                // The mirror just bounced off is skipped, because the new segment starts on its
                // surface and could otherwise hit it again at distance zero.
                if (e == null || e == saltado) continue;
                if (e.Refleja(origen, dir, ocluido, out Vector2 p, out Vector2 d))
                {
                    float dd = Vector2.Distance(origen, p);
                    if (dd < mejor) { mejor = dd; espejo = e; punto = p; nuevoDir = d; }
                }
            }

            // cristales: el primero que el rayo ve antes del espejo o de lo que lo
            // corta. El rayo acaba en él y lo despierta si estaba apagado.
            Cristal otro = null;
            // A crystal only counts if it sits before the chosen mirror hit, or before the cut
            // when there is no mirror.
            float mejorOtro = espejo != null ? Vector2.Distance(origen, punto) : ocluido;
            foreach (var c in _otrosCristales)
            {
                if (c == null) continue;
                Vector2 cp = c.transform.position;
                float t0 = Vector2.Dot(cp - origen, dir);
                // t0 is the distance along the unit dir. Crystals behind the origin, or within
                // 0.05 of it, are ignored. For example, with origin (0,0), dir (1,0) and a crystal
                // at (3, 0.4), t0 = 3 and the side gap 0.4 is under radioCristal 0.5, so the beam
                // hits it.
                if (t0 <= 0.05f || t0 > mejorOtro) continue;
                if (Vector2.Distance(cp, origen + dir * t0) > radioCristal) continue;
                mejorOtro = t0;
                otro = c;
            }

            if (otro != null)
            {
                // The segment ends at the crystal's centre, not at the edge of its radius, and
                // tracing stops here with no further bounce.
                Tramos.Add((origen, otro.transform.position));
                bool apagado = otro.laNieblaLoDesactiva
                    && CampoNiebla.PuntoBloqueadoQueApaga(otro.transform.position);
                // The beam ends at the crystal even when fog keeps it asleep. Only a crystal that
                // is Dormido and not blocked gets woken.
                if (otro.Estado == EstadoCristal.Dormido && !apagado)
                    otro.MarcarActivo();
                return;
            }

            Tramos.Add((origen, punto));

            // The checks go bicho, zona, pared because of that chaining: a non-null later tope is
            // always the nearer one, while an earlier tope may still be non-null behind it.
            if (espejo == null)
            {
                // el rayo ha parado: mira con QUÉ, para el destello de choque
                if (topeBicho != null)
                {
                    _hayImpacto = true; _impacto = punto;
                    _normalImpacto = topeBicho.NormalDeBloqueo(punto);
                }
                else if (topeZona != null)
                {
                    _hayImpacto = true; _impacto = punto;
                    _normalImpacto = (punto - (Vector2)topeZona.transform.position).normalized;
                }
                else if (topePared != null)
                {
                    _hayImpacto = true; _impacto = punto;
                    _normalImpacto = topePared.NormalEn(punto);
                }
                return;
            }
            origen = punto; dir = nuevoDir; saltado = espejo;
        }
    }

    // =========================================================== dibujo

    void Pintar()
    {
        // Renderers are pooled: even indices are halos and odd ones are cores. The pool only
        // grows, and spare renderers are disabled, never destroyed.
        int segmentos = Tramos.Count * 2;     // halo + núcleo de cada tramo
        while (_trazos.Count < segmentos)
        {
            var go = new GameObject($"Trazo_{_trazos.Count}");
            go.transform.SetParent(transform, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = spriteTrazo;
            _trazos.Add(sr);
        }

        for (int s = 0; s < _trazos.Count; s++)
        {
            var sr = _trazos[s];
            int tramo = s / 2;
            bool nucleo = (s % 2) == 1;
            if (tramo >= Tramos.Count) { if (sr.enabled) sr.enabled = false; continue; }

            var (a, b) = Tramos[tramo];
            float largo = Vector2.Distance(a, b);
            // Segments under 0.01 long are hidden, which also keeps FromToRotation from receiving
            // a zero direction.
            if (largo < 0.01f || sr.sprite == null) { sr.enabled = false; continue; }

            sr.enabled = true;
            sr.sortingOrder = ordenRender + (nucleo ? 1 : 0);
            Color c = color;
            if (nucleo)
            {
                c = Color.Lerp(color, Color.white, 0.7f);
                // With the default alpha 0.75, the core reaches 1.425, which is clamped to 1,
                // while the halo gets 0.525.
                c.a = Mathf.Clamp01(color.a * 1.9f);
            }
            else c.a = color.a * 0.70f;
            sr.color = c;

            sr.transform.position = (a + b) * 0.5f;
            sr.transform.rotation = Quaternion.FromToRotation(Vector3.right, (b - a).normalized);

            // These renderers are children of this transform, so the wanted world size is divided
            // by the sprite size and by the parent's lossyScale. For example, with largo 6, a
            // sprite 1 wide and a parent at scale 2, localScale.x is 3. A zero scale is treated as
            // 1 to avoid dividing by zero.
            float ancho = Mathf.Max(0.01f, sr.sprite.bounds.size.x);
            float alto = Mathf.Max(0.01f, sr.sprite.bounds.size.y);
            float grueso = nucleo ? grosor * this.nucleo : grosor;
            Vector3 esc = transform.lossyScale;
            float ex = Mathf.Approximately(esc.x, 0f) ? 1f : esc.x;
            float ey = Mathf.Approximately(esc.y, 0f) ? 1f : esc.y;
            sr.transform.localScale = new Vector3(largo / ancho / ex, grueso / alto / ey, 1f);
        }

        PintarPuntos();
    }

    void PintarPuntos()
    {
        // El destello de salida, el de cada rebote y el de llegada: el ojo tiene
        // que poder seguir el rayo de principio a fin aunque los tramos se curven
        // a cada espejo.
        int total = Tramos.Count > 0 ? Tramos.Count + 1 : 0;
        // There is one flash per segment start plus one at the end of the last segment, so 3
        // segments give 4 flashes: the exit, two bounces and the end.
        while (_puntos.Count < total)
        {
            var go = new GameObject($"Destello_{_puntos.Count}");
            go.transform.SetParent(transform, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = spriteDestello != null ? spriteDestello : spriteTrazo;
            _puntos.Add(sr);
        }

        for (int i = 0; i < _puntos.Count; i++)
        {
            var sr = _puntos[i];
            if (i >= total || sr.sprite == null) { if (sr.enabled) sr.enabled = false; continue; }

            // Indices below Tramos.Count take the start of that segment. The extra last index
            // takes the end of the final segment.
            Vector2 p = i < Tramos.Count ? Tramos[i].a : Tramos[Tramos.Count - 1].b;
            bool final = i == total - 1;
            bool origen = i == 0;

            sr.enabled = true;
            sr.sortingOrder = ordenRender + 2;
            Color c = Color.Lerp(color, Color.white, origen ? 0.8f : 0.6f);
            c.a = Mathf.Clamp01(color.a * (final ? 1.1f : 1.5f));
            sr.color = c;

            float tam = destellos * (origen ? 1.25f : final ? 0.85f : 1f);
            // leve parpadeo: así se distingue de un punto del suelo
            tam *= 1f + 0.08f * Mathf.Sin(Time.time * 5f + i);

            sr.transform.position = p;
            sr.transform.rotation = Quaternion.identity;
            float ancho = Mathf.Max(0.01f, sr.sprite.bounds.size.x);
            float ex = Mathf.Approximately(transform.lossyScale.x, 0f) ? 1f : transform.lossyScale.x;
            // The flash is scaled uniformly using only the x scale of the parent.
            sr.transform.localScale = Vector3.one * (tam / ancho / ex);
        }
    }

    // =========================================================== chispas

    // ---------------------------------------------------------------
    // Chispas al CHOCAR: donde el rayo da en un obstáculo, saltan chispas hacia
    // fuera de la superficie y se desvanecen. Así se lee de un vistazo DÓNDE se
    // ha parado la luz, sin perseguir el trazo.
    //
    // Son un puñado de sprites reciclados bajo una raíz propia, que se destruye
    // con el rayo. Cada chispa tiene tope de vida: no se acumulan.
    // ---------------------------------------------------------------

    [Header("Chispas al chocar")]
    [Tooltip("Chispas por segundo que saltan donde el rayo CHOCA con un seto u otro " +
             "obstáculo (Quararel, 1-sep). 0 = ninguna.")]
    public float chispasPorSegundo = 34f;

    [Tooltip("Vida de cada chispa, en segundos.")]
    public float vidaChispa = 0.45f;

    [Tooltip("Tamaño de las chispas al nacer, en unidades de mundo.")]
    public float tamChispa = 0.17f;

    [Tooltip("Velocidad con la que salen despedidas de la superficie.")]
    public float velocidadChispa = 2.4f;

    private struct Chispa
    {
        public Transform t;
        public SpriteRenderer sr;
        public Vector2 vel;
        public float edad, vida, tam;
    }

    void ActualizarChispas()
    {
        float dt = Time.deltaTime;

        // ---- emisión: solo con choque real y con el rayo funcionando
        if (_hayImpacto && chispasPorSegundo > 0f)
        {
            // Fractional spawns carry over between frames. At 34 per second and 60 fps, about 0.57
            // is added each frame, so a spark appears roughly every other frame.
            _acumuladorChispas += chispasPorSegundo * dt;
            while (_acumuladorChispas >= 1f)
            {
                _acumuladorChispas -= 1f;
                EmitirChispa();
            }
        }
        else
        {
            // The accumulator is reset so a new impact does not start with leftover spawns.
            _acumuladorChispas = 0f;
        }

        // ---- vida de las que hay
        for (int i = 0; i < _chispas.Count; i++)
        {
            var c = _chispas[i];
            if (!c.t.gameObject.activeSelf) continue;
            c.edad += dt;
            // Deactivating the spark frees its slot for reuse in EmitirChispa. The pool never
            // shrinks.
            if (c.edad >= c.vida) { c.t.gameObject.SetActive(false); _chispas[i] = c; continue; }

            float k = c.edad / c.vida;                         // 0 → 1
            // frena un poco y se encoge al apagarse
            c.vel *= Mathf.Max(0f, 1f - 3.2f * dt);
            c.t.position += (Vector3)(c.vel * dt);
            c.t.localScale = Vector3.one * (c.tam * (1f - 0.55f * k));
            // luz fuerte al nacer, se apaga rápido
            var col = c.sr.color;
            // This is a quadratic fade: at half its life a spark is at alpha 0.25. The scale above
            // shrinks to 45% at the end.
            col.a = (1f - k) * (1f - k);
            c.sr.color = col;
            _chispas[i] = c;
        }
    }

    void EmitirChispa()
    {
        // The root has no parent, so sparks stay put in the world while the crystal turns.
        // OnDestroy removes the root.
        if (_raizChispas == null)
            _raizChispas = new GameObject("ChispasRayo_" + name).transform;

        // reciclar una apagada y, si no hay, hacer una nueva
        int idx = -1;
        for (int i = 0; i < _chispas.Count; i++)
            if (!_chispas[i].t.gameObject.activeSelf) { idx = i; break; }

        if (idx < 0)
        {
            var go = new GameObject("Chispa");
            go.transform.SetParent(_raizChispas, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = spriteDestello != null ? spriteDestello : spriteTrazo;
            sr.sortingOrder = ordenRender + 3;
            var nueva = new Chispa { t = go.transform, sr = sr };
            _chispas.Add(nueva);
            idx = _chispas.Count - 1;
        }

        var ch = _chispas[idx];
        if (ch.sr.sprite == null) return;

        // sale en dispersión hacia fuera de la superficie (la normal), no al azar
        float desv = Random.Range(-70f, 70f) * Mathf.Deg2Rad;
        float cos = Mathf.Cos(desv), sin = Mathf.Sin(desv);
        Vector2 n = _normalImpacto;
        Vector2 dir = new Vector2(n.x * cos - n.y * sin, n.x * sin + n.y * cos);

        ch.vel = dir * velocidadChispa * Random.Range(0.45f, 1f);
        ch.edad = 0f;
        ch.vida = vidaChispa * Random.Range(0.7f, 1.2f);

        float ancho = Mathf.Max(0.01f, ch.sr.sprite.bounds.size.x);
        // The size is divided by the sprite width so the world size is tamChispa times the random
        // factor, given the unscaled root.
        ch.tam = tamChispa * Random.Range(0.7f, 1.3f) / ancho;

        ch.t.gameObject.SetActive(true);
        // The spark starts 0.05 out along the normal so it begins off the surface.
        ch.t.position = _impacto + n * 0.05f;      // un pelín por delante del choque
        ch.t.rotation = Quaternion.identity;
        ch.t.localScale = Vector3.one * ch.tam;

        // casi blanco-amarilla al nacer: es luz, no chispa metálica
        Color c = Color.Lerp(this.color, Color.white, Random.Range(0.3f, 0.75f));
        c.a = 1f;
        ch.sr.color = c;

        _chispas[idx] = ch;
    }

    /// <summary>Distancia de un punto a todo el trazado del rayo (0 si lo toca).</summary>
    public float DistanciaAlRayo(Vector2 punto)
    {
        float mejor = float.MaxValue;
        for (int i = 0; i < Tramos.Count; i++)
        {
            var (a, b) = Tramos[i];
            Vector2 ab = b - a;
            // The projection is clamped to the segment, and the Max guards zero-length segments.
            // When there are no segments, the result is float.MaxValue.
            float t = Mathf.Clamp01(Vector2.Dot(punto - a, ab) / Mathf.Max(0.0001f, ab.sqrMagnitude));
            mejor = Mathf.Min(mejor, Vector2.Distance(punto, a + ab * t));
        }
        return mejor;
    }

    // ---------------------------------------------------------------
    // La DIRECCIÓN del rayo no se ve con el puntero (solo marca el punto en que
    // está), así que se dibuja una flechita desde el cristal. Aparece en EDICIÓN:
    // para colocar un cristal y apuntarlo no hace falta darle al Play.
    // ---------------------------------------------------------------

    void OnDrawGizmos()
    {
        // Leve, siempre: localiza el rayo entre el ramaje sin taparlo.
        DibujarFlecha(1.4f, new Color(1f, 0.9f, 0.6f, 0.35f));
    }

    void OnDrawGizmosSelected()
    {
        // Fuerte y más larga cuando este cristal está cogido para apuntarlo.
        DibujarFlecha(4f, new Color(1f, 0.9f, 0.6f, 0.95f));
    }

    /// <summary>
    /// Una flechita desde el cristal en su dirección real, con la punta hacia dónde
    /// sale la luz.
    /// </summary>
    private void DibujarFlecha(float largo, Color c)
    {
        Vector3 o = transform.position;
        Vector2 d = DireccionSalida;
        Vector3 fin = o + (Vector3)(d * largo);
        // This is perpendicular to the direction. Each barb goes 0.35 back and 0.2 to the side.
        Vector3 lat = new Vector3(-d.y, d.x, 0f);   // la punta de la flecha

        Gizmos.color = c;
        Gizmos.DrawLine(o, fin);
        Gizmos.DrawLine(fin, fin - (Vector3)(d * 0.35f) + lat * 0.2f);
        Gizmos.DrawLine(fin, fin - (Vector3)(d * 0.35f) - lat * 0.2f);
    }
}
