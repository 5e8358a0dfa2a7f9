using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Escupitajos de la reina. Cuando la reina despierta y Lumi está a su
/// alcance, le crece un brillo blanco parpadeante en la boca (el AVISO) y,
/// al acabar, suelta un escupitajo hacia Lumi que deja una estela de motas.
/// Si choca con un obstáculo o alcanza a Lumi, se deshace en una salpicadura.
/// </summary>
[RequireComponent(typeof(BichoEstorbo))]
public class LanzadorDeEscupitajos : MonoBehaviour
{
    /// <summary>
    /// The spacing between spits is cadencia plus aviso. With the defaults, a spit comes every 3.5
    /// + 0.7 = 4.2 s.
    /// </summary>
    [Tooltip("Segundos entre escupitajo y escupitajo.")]
    public float cadencia = 3.5f;
    [Tooltip("Segundos desde que la reina DESPIERTA hasta el primer escupitajo (Nora, 2-sep: 4 s).")]
    public float primerRetraso = 4f;
    [Tooltip("AVISO antes de escupir (Nora, 2-sep): segundos en los que a la reina le crece un brillo blanco parpadeante en la boca, para que el jugador vea venir el escupitajo y aparte a Lumi. Al soltarlo suena el chillido corto.")]
    public float aviso = 0.7f;
    [Tooltip("Solo dispara si Lumi está a esta distancia o menos, en unidades de mundo.")]
    public float alcance = 16f;
    [Tooltip("Velocidad del escupitajo en unidades por segundo. Más lento = más fácil de esquivar.")]
    public float velocidad = 4.5f;
    [Tooltip("Largo del escupitajo en unidades de mundo (es alargado, va de punta).")]
    public float tamano = 2.2f;
    [Tooltip("Radio con el que alcanza a Lumi (se suma al de Lumi, 0,3).")]
    public float radio = 0.6f;
    [Tooltip("Dónde está la BOCA en el sprite de la reina, en unidades del sprite sin escalar (x positiva = hacia donde mira; se voltea sola cuando va a la izquierda).")]
    public Vector2 boca = new Vector2(0.9f, -0.02f);
    [Tooltip("Partículas de la estela por segundo.")]
    public float motasPorSegundo = 60f;
    [Tooltip("Segundos que vive cada partícula de la estela: más = estela más larga.")]
    public float vidaEstela = 1.2f;
    [Tooltip("Tamaño de cada partícula de la estela, en unidades de mundo.")]
    public float tamanoMota = 0.5f;
    [Tooltip("Orden de dibujo del escupitajo: por encima de los bichos (35).")]
    public int ordenDibujo = 37;

    private const float RadioLumi = 0.3f;

    /// <summary>
    /// Lumi is looked up once in Start. If there is none then, the queen never spits.
    /// </summary>
    private BichoEstorbo _bicho;
    private SpriteRenderer _sprite;
    private ComportamientoLumi _lumi;
    private float _proximo;
    /// <summary>
    /// This is set on the first active frame and never reset. primerRetraso therefore applies only
    /// once, not after every later wake-up.
    /// </summary>
    private bool _despierta;
    /// <summary>
    /// Every object the coroutines create goes in here, so disabling or destroying the queen
    /// removes glows, bodies and motes still in flight.
    /// </summary>
    private readonly List<GameObject> _vivos = new List<GameObject>();

    void OnDisable()  { BorrarVivos(); }
    void OnDestroy()  { BorrarVivos(); }
    private void BorrarVivos()
    {
        foreach (GameObject g in _vivos) if (g != null) Object.Destroy(g);
        _vivos.Clear();
    }

    void Start()
    {
        _bicho = GetComponent<BichoEstorbo>();
        _sprite = GetComponent<SpriteRenderer>();
        if (_sprite == null) _sprite = GetComponentInChildren<SpriteRenderer>();
        _lumi = Object.FindFirstObjectByType<ComportamientoLumi>();
    }

    void Update()
    {
        if (_bicho == null || _lumi == null) return;
        if (_bicho.Dormido || _bicho.Ardiendo || _lumi.EnCasa) return;

        if (!_despierta)                    // acaba de despertar: la reina tarda
        {
            _despierta = true;
            // El primer disparo cae con el aviso ya incluido, para que "4 s"
            // sea lo que el jugador cuenta desde que la reina abre los ojos.
            _proximo = Time.time + Mathf.Max(0f, primerRetraso - aviso);
        }
        // If Lumi is out of range, _proximo is not advanced. The warning then starts on the first
        // frame she comes back within alcance.
        if (Time.time < _proximo) return;
        if (Vector2.Distance(_lumi.transform.position, transform.position) > alcance) return;

        // The minimum of 0.5 keeps a zero or negative cadencia from starting a warning every
        // frame. Coroutines can overlap when the flight lasts longer than this spacing.
        _proximo = Time.time + Mathf.Max(0.5f, cadencia) + Mathf.Max(0f, aviso);
        StartCoroutine(AvisoYEscupitajo());
    }

    /// <summary>
    /// El AVISO: antes de escupir, a la reina le crece un brillo blanco
    /// parpadeante en la boca. Cuando acaba, se borra y sale el escupitajo por
    /// el mismo sitio. Si en medio la reina desaparece o arde, o Lumi se pone
    /// a salvo, aborta.
    /// </summary>
    private IEnumerator AvisoYEscupitajo()
    {
        GameObject brillo = new GameObject("AvisoEscupitajo", typeof(SpriteRenderer));
        _vivos.Add(brillo);
        SpriteRenderer sr = brillo.GetComponent<SpriteRenderer>();
        sr.sprite = SpriteMota();
        sr.sortingOrder = ordenDibujo + 1;   // por encima del escupitajo, para verse
        UnityEngine.Rendering.Universal.Light2D luz = brillo.AddComponent<UnityEngine.Rendering.Universal.Light2D>();
        luz.shadowsEnabled = false;
        luz.lightType = UnityEngine.Rendering.Universal.Light2D.LightType.Point;
        luz.pointLightInnerRadius = 0.05f;
        luz.pointLightOuterRadius = 2.5f;
        luz.falloffIntensity = 0.6f;
        luz.color = new Color(0.9f, 1f, 1f);

        // With aviso at 0 or below, the loop is skipped and the spit leaves at once.
        float dur = Mathf.Max(0f, aviso);
        float t = 0f;
        while (t < dur)
        {
            if (_bicho == null || _bicho.Ardiendo) { Object.Destroy(brillo); yield break; }
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / dur);            // crece hasta el disparo
            float parpadeo = 0.75f + 0.25f * Mathf.Sin(t * 40f);   // “parpadeante”
            brillo.transform.position = PosicionBoca();
            // With radio 0.6, the glow grows from 0.26 to 1.32 units. Flicker scales this by 0.5
            // to 1.0.
            brillo.transform.localScale = Vector3.one * (radio * 2.2f * (0.2f + 0.8f * k) * parpadeo);
            sr.color = new Color(0.97f, 1f, 1f, 0.5f + 0.5f * k);
            luz.intensity = 2.2f * k * parpadeo;
            yield return null;
        }
        Object.Destroy(brillo);
        // Lumi reaching home is checked only here, at the end of the warning, not during it.
        if (_lumi == null || _lumi.EnCasa || _bicho == null || _bicho.Ardiendo) yield break;

        // Suena el chillido corto justo en el escupitajo.
        GestorAudio.GritoHormigaCorto();
        // The target is Lumi's position at release. The spit flies straight there and does not
        // follow her.
        yield return StartCoroutine(Escupitajo(PosicionBoca(), _lumi.transform.position));
    }

    /// <summary>Posición de la boca en el mundo, siguiendo al bicho (y a su volteo).</summary>
    private Vector3 PosicionBoca()
    {
        bool flip = _sprite != null && _sprite.flipX;
        Vector3 local = new Vector3(flip ? -boca.x : boca.x, boca.y, 0f);
        return transform.TransformPoint(local);
    }

    /// <summary>
    /// El escupitajo: un cuerpo alargado que vuela recto hacia donde estaba
    /// Lumi dejando una estela de motas blancas sueltas. Al chocar, al alcanzar
    /// a Lumi o al agotar su recorrido, salpica y se disuelve.
    /// </summary>
    private IEnumerator Escupitajo(Vector3 inicio, Vector3 objetivo)
    {
        Vector2 dir = objetivo - inicio;
        // If Lumi sits exactly on the mouth, the spit falls back to the facing direction, so
        // Normalize never gets a zero vector.
        if (dir.sqrMagnitude < 0.0001f) dir = (_sprite != null && _sprite.flipX) ? Vector2.left : Vector2.right;
        dir.Normalize();

        // La ráfaga entera cuelga de una raíz que viaja: las motas se quedan
        // atrás y se reparten solas, sin saber nada del movimiento.
        GameObject raiz = new GameObject("Escupitajo");
        _vivos.Add(raiz);
        raiz.transform.position = inicio;
        GameObject go = new GameObject("Cuerpo", typeof(SpriteRenderer));
        go.transform.SetParent(raiz.transform, false);
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        sr.sprite = SpriteEscupitajo();
        sr.sortingOrder = ordenDibujo;
        go.transform.localScale = new Vector3(tamano, tamano * 0.5f, 1f);
        // Apunta hacia donde vuela.
        raiz.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);

        UnityEngine.Rendering.Universal.Light2D luz = raiz.AddComponent<UnityEngine.Rendering.Universal.Light2D>();
        luz.shadowsEnabled = false;
        luz.lightType = UnityEngine.Rendering.Universal.Light2D.LightType.Point;
        luz.pointLightInnerRadius = 0.05f;
        luz.pointLightOuterRadius = 1.6f;
        luz.falloffIntensity = 0.6f;
        luz.color = new Color(0.85f, 0.95f, 1f);
        luz.intensity = 0.9f;

        List<Transform> motas = new List<Transform>();
        List<SpriteRenderer> srMotas = new List<SpriteRenderer>();
        List<float> nacidas = new List<float>();
        List<Vector2> derivas = new List<Vector2>();
        float ultimaMota = -1f;
        Vector2 pos = inicio;
        // Maximum travel is 1.5 times alcance. With the defaults that is 24 units, about 5.3 s at
        // 4.5 u/s.
        float recorrido = 0f, tope = alcance * 1.5f;
        bool impacto = false, acierto = false;
        float t = 0f;

        while (!impacto && recorrido < tope)
        {
            float dt = Time.deltaTime;
            t += dt;
            float paso = velocidad * dt;
            // The ray reaches radio past the step, so the front edge touches the wall rather than
            // the centre.
            Obstaculo tapa = Obstaculo.PrimeroEnElRayo(pos, dir, paso + radio, out float d);
            if (tapa != null)                       // da en la pared: choca y cae
            {
                // The centre stops radio short of the hit point. It never goes backwards.
                pos += dir * Mathf.Max(0f, d - radio);
                impacto = true;
            }
            else pos += dir * paso;
            recorrido += paso;
            raiz.transform.position = pos;

            // A hit happens at 0.6 + 0.3 = 0.9 units, measured after this frame's move.
            if (_lumi != null && !_lumi.EnCasa && Vector2.Distance(pos, _lumi.transform.position) <= radio + RadioLumi)
            {
                acierto = _bicho.AsustarALumi();
                impacto = true;
            }

            // Cuerpo vivo: estira-aplasta a un ritmo rápido.
            float k = 1f + 0.12f * Mathf.Sin(t * 30f);
            // Width times k and height divided by k keep the area constant while k swings between
            // 0.88 and 1.12.
            go.transform.localScale = new Vector3(tamano * k, tamano * 0.5f / k, 1f);

            // La estela: motas que nacen alrededor del escupitajo y se van
            // apagando solas en el sitio donde nacieron.
            if (t - ultimaMota > 1f / Mathf.Max(1f, motasPorSegundo))
            {
                ultimaMota = t;
                GameObject mota = new GameObject("Mota", typeof(SpriteRenderer));
                _vivos.Add(mota);
                // With radio 0.6, motes appear within 0.36 units of the centre.
                mota.transform.position = pos + Random.insideUnitCircle * radio * 0.6f;
                SpriteRenderer s = mota.GetComponent<SpriteRenderer>();
                s.sprite = SpriteMota();
                s.sortingOrder = ordenDibujo - 1;
                s.color = new Color(0.97f, 1f, 1f, 1f);
                motas.Add(mota.transform);
                srMotas.Add(s);
                nacidas.Add(t);
                // Casi quieta, con una deriva suave hacia atrás: se queda
                // flotando y se va apagando dentro de su vida.
                derivas.Add(-dir * Random.Range(0.2f, 0.6f) + Random.insideUnitCircle * 0.35f);
            }
            ActualizarMotas(motas, srMotas, nacidas, derivas, t, dt, vidaEstela, tamanoMota);
            yield return null;
        }

        GestorAudio.GolpeSordo();
        if (acierto) GestorVibracion.Pinchazo();

        // El final es una pequeña explosión: un puñado de motas hacia fuera y
        // un punto de luz que se apaga mientras el cuerpo se esfuma.
        for (int i = 0; i < 8; i++)
        {
            GameObject mota = new GameObject("Salpicadura", typeof(SpriteRenderer));
            _vivos.Add(mota);
            mota.transform.position = pos;
            SpriteRenderer s = mota.GetComponent<SpriteRenderer>();
            s.sprite = SpriteMota();
            s.sortingOrder = ordenDibujo;
            s.color = new Color(0.95f, 1f, 1f, 0.9f);
            motas.Add(mota.transform);
            srMotas.Add(s);
            nacidas.Add(t);
            derivas.Add(Random.insideUnitCircle.normalized * Random.Range(1.5f, 3.5f));
        }
        float fuera = 0f;
        Color base0 = sr.color;
        // The body fades in 0.4 s. The loop runs for vidaEstela when that is longer, so motes born
        // just before impact can finish fading.
        while (fuera < Mathf.Max(0.4f, vidaEstela))
        {
            float dt = Time.deltaTime;
            fuera += dt;
            float f = Mathf.Clamp01(fuera / 0.4f);
            // At the end of the fade the body is 30% as wide and 1.8 times as tall.
            go.transform.localScale = new Vector3(tamano * (1f - 0.7f * f), tamano * 0.5f * (1f + 0.8f * f), 1f);
            base0.a = 1f - f * f;
            sr.color = base0;
            luz.intensity = 0.9f * (1f - f);
            // Adding fuera to t keeps the same clock as the motes' birth times.
            ActualizarMotas(motas, srMotas, nacidas, derivas, t + fuera, dt, vidaEstela, tamanoMota);
            yield return null;
        }
        // Al terminar se borran las motas que queden y la raíz.
        foreach (Transform m in motas) if (m != null) Object.Destroy(m.gameObject);
        Object.Destroy(raiz);
        // Destroy takes effect at the end of the frame. Objects destroyed just above still compare
        // non-null here and are dropped by a later call.
        _vivos.RemoveAll(g => g == null);
    }

    /// <summary>Cada mota se apaga sosteniéndose y se borra al cumplir su vida.</summary>
    private static void ActualizarMotas(List<Transform> motas, List<SpriteRenderer> srs,
                                        List<float> nacidas, List<Vector2> derivas, float ahora, float dt,
                                        float vida, float tam)
    {
        // La deriva se frena sola con el apagado, y así la estela queda en su
        // sitio.
        for (int i = motas.Count - 1; i >= 0; i--)
        {
            // The four lists are parallel by index. Every removal must hit all four, and the loop
            // runs backwards so RemoveAt skips nothing.
            if (motas[i] == null) { motas.RemoveAt(i); srs.RemoveAt(i); nacidas.RemoveAt(i); derivas.RemoveAt(i); continue; }
            // The minimum of 0.05 s avoids dividing by zero when vida is 0.
            float f = Mathf.Clamp01((ahora - nacidas[i]) / Mathf.Max(0.05f, vida));
            if (f >= 1f)
            {
                Object.Destroy(motas[i].gameObject);
                motas.RemoveAt(i); srs.RemoveAt(i); nacidas.RemoveAt(i); derivas.RemoveAt(i);
                continue;
            }
            // Drift is scaled by (1 - f), so each mote slows to a stop as it fades.
            motas[i].position += (Vector3)(derivas[i] * dt * (1f - f));
            // A mote shrinks to 40% of tam by the end of its life.
            motas[i].localScale = Vector3.one * (tam * (1f - 0.6f * f));
            Color c = srs[i].color;
            // 1 - f² keeps the mote bright for most of its life and then drops off quickly.
            c.a = 1f - f * f;
            srs[i].color = c;
        }
    }

    // ---------------- Texturas, compartidas ----------------

    private static Sprite _spriteEscupitajo;
    private static Sprite _spriteMota;

    /// <summary>
    /// Sprite procedural del cuerpo del escupitajo: una elipse alargada
    /// clara, con la cola un poco más fina y los bordes suavizados. Se crea
    /// una sola vez y se comparte.
    /// </summary>
    public static Sprite SpriteEscupitajo()
    {
        // The texture is built once and shared by every queen. It is never released.
        if (_spriteEscupitajo != null) return _spriteEscupitajo;
        int ancho = 64, alto = 32;
        Texture2D tex = new Texture2D(ancho, alto, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };
        Color[] px = new Color[ancho * alto];
        for (int y = 0; y < alto; y++)
        {
            for (int x = 0; x < ancho; x++)
            {
                // cx and cy map pixel centres into -1..1 across the sprite.
                float cx = (x + 0.5f - ancho * 0.5f) / (ancho * 0.5f);
                float cy = (y + 0.5f - alto * 0.5f) / (alto * 0.5f);
                // Toward -x the vertical half-height narrows to 0.65. The sprite points along +x,
                // which matches the rotation set in Escupitajo.
                float half = 1f - 0.35f * Mathf.Clamp01(-cx);                    // cola un pelo más fina
                float e = Mathf.Sqrt(cx * cx + (cy * cy) / (half * half));
                // (1 - e) × 12.8 reaches full alpha at about e ≤ 0.92, so only the outer rim is
                // soft.
                float a = Mathf.Clamp01((1f - e) * (ancho / 4f) * 0.8f);      // contorno y extremos suavizados
                // Más claro por arriba y un poco más oscuro hacia el borde.
                float claridad = Mathf.Clamp01(0.86f + 0.14f * cy
                                             - 0.2f * Mathf.Clamp01(e - 0.6f) * 2.5f);
                px[y * ancho + x] = new Color(claridad, claridad, Mathf.Min(1f, claridad * 1.02f), a);
            }
        }
        tex.SetPixels(px);
        tex.Apply();
        // With pixelsPerUnit equal to ancho, the sprite is 1 × 0.5 units. tamano 2.2 then gives a
        // 2.2 × 0.55 unit body.
        _spriteEscupitajo = Sprite.Create(tex, new Rect(0, 0, ancho, alto), new Vector2(0.5f, 0.5f), ancho);
        _spriteEscupitajo.name = "Escupitajo";
        return _spriteEscupitajo;
    }

    /// <summary>La mota radial compartida, para la estela y el aviso.</summary>
    private static Sprite SpriteMota()
    {
        if (_spriteMota == null) _spriteMota = LlamaAnclaje.CrearSpriteRadial();
        return _spriteMota;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.9f, 1f, 1f, 0.9f);
        SpriteRenderer s = GetComponent<SpriteRenderer>();
        bool flip = s != null && s.flipX;
        Gizmos.DrawWireSphere(transform.TransformPoint(new Vector3(flip ? -boca.x : boca.x, boca.y, 0f)), 0.15f);
        Gizmos.color = new Color(0.9f, 1f, 1f, 0.25f);
        Gizmos.DrawWireSphere(transform.position, alcance);
    }
}
