/*
 * Builds and drives a teardrop of light that grows in once visible, reads a LightSensitive sensor
 * it configures itself, and either explodes or switches on a child laser when that sensor reports
 * activation. Awake assembles the body from overlapping radial sprites plus a point Light2D,
 * reusing children found by name so running it again does not duplicate them. Update resets the
 * sensor until the drop is fully formed, then picks laser or explosion, and eases _aparicion
 * toward its target before Refrescar redraws scale, bob and light. The explosion coroutine pulses,
 * may reopen the level's crystal sequence, expands a ring that burns nearby BichoEstorbo objects,
 * then cleans up and leaves the drop hidden and unformed until Aparecer is called again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Gota de luz azulada: aparece al completarse la secuencia de cristales
/// (Aparecer) y crece desde nada en duracionNacimiento.
///
/// El cuerpo se construye aquí con sprites radiales solapados (halo, vientre,
/// cintura, punta y núcleo) y una luz 2D.
///
/// Se dispara con LightSensitive, con tiempoActivacion = segundosDeCarga e
/// intensidadMinima = luzQueLaDispara. Sostenido el haz concentrado esos
/// segundos, la gota late, estalla, hace arder a los bichos del círculo y se
/// apaga; con reabreLaSecuencia los cristales vuelven a dormido para invocar
/// otra. Con "laser" marcado, en vez de estallar enciende el RayoDeCristal de un hijo.
/// </summary>
public class GotaDeLuz : MonoBehaviour
{
    [Tooltip("Marcado: nace invisible y espera a que llamen a Aparecer() " +
             "(el evento alCompletarTodas del resolutor). Desmarcado: visible " +
             "desde el arranque.")]
    public bool apareceAlCompletar = true;
    [Tooltip("Tamaño de la gota (alto aproximado en unidades de mundo).")]
    public float tamano = 1.1f;
    [Tooltip("Color del cuerpo de la gota.")]
    public Color color = new Color(0.62f, 0.86f, 1f, 0.9f);
    [Tooltip("Segundos que tarda en crecer desde nada al aparecer.")]
    public float duracionNacimiento = 1.4f;

    [Header("Explosión (se dispara con el haz concentrado)")]
    [Tooltip("Marcado: la gota estalla al sostenerle encima el haz CONCENTRADO. " +
             "Desmarcado: pura decoración, no estalla nunca.")]
    public bool explota = true;
    [Tooltip("Segundos de haz concentrado necesarios para dispararla.")]
    public float segundosDeCarga = 1.1f;
    [Tooltip("Intensidad mínima del haz que la carga: 0,8 exige concentrar " +
             "(el haz ancho llega a 0,55 como mucho).")]
    [Range(0f, 1f)]
    public float luzQueLaDispara = 0.8f;
    [Tooltip("Holgura de puntería en unidades de mundo (como las flores " +
             "lejanas: basta rozar su círculo).")]
    public float holguraApuntado = 0.6f;
    [Tooltip("Radio de la onda, en unidades de mundo: todo bicho a esta " +
             "distancia o menos arde.")]
    public float radioExplosion = 4.5f;
    [Tooltip("Segundos de latido entre que la carga se completa y el estallido.")]
    public float retardoExplosion = 0.9f;
    [Tooltip("Segundos que tarda la onda en llegar a su radio.")]
    public float duracionOnda = 0.7f;
    [Tooltip("Marcado: al explotar, los cristales de la secuencia vuelven a " +
             "dormido y se puede rehacer el orden para invocar OTRA gota, " +
             "tantas veces como se quiera.")]
    public bool reabreLaSecuencia = true;
    /// <summary>
    /// Only read by LatirYExplotar, which compares it against Vector2.Distance from the drop to
    /// each crystal; zero or less passes a null filter instead.
    /// </summary>
    [Tooltip("Con reabreLaSecuencia: solo vuelven a dormido los cristales a esta " +
             "distancia de la gota o menos (su cuadrado). 0 = todos los del nivel. " +
             "En el N52 el emisor que corta la rama del avispero queda lejos y no se " +
             "apaga (Quararel, 4-dic).")]
    public float radioReapertura;
    [Tooltip("Motas azules que salen despedidas en la explosión.")]
    public int motasExplosion = 26;

    [Header("Láser (N52)")]
    [Tooltip("Marcado: en vez de estallar, al cargarla con el haz concentrado ENCIENDE SU LÁSER: " +
             "el RayoDeCristal de un hijo (emitirSiempre, empieza desactivado), que luego se orienta " +
             "con el remolino. Con él se quema el avispero del N52.")]
    public bool laser;
    /// <summary>
    /// Only set to true, in EncenderLaser, and never cleared by this class, so the laser switches
    /// on at most once per component.
    /// </summary>
    public bool LaserEncendido { get; private set; }

    Transform _cuerpo;
    Light2D _luz;
    LightSensitive _sensor;
    float _aparicion;          // 0 nada · 1 formada
    bool _visible;
    /// <summary>
    /// _detonando runs from Detonar until cleanup, _explotada from the ring's start until cleanup;
    /// together they block a second detonation and stop Refrescar from writing the light intensity.
    /// </summary>
    bool _explotada, _detonando;

    /// <summary>
    /// Shared by every instance and built lazily by SpriteAnillo.
    /// </summary>
    static Sprite _spriteAnillo;

    void Awake()
    {
        Sprite circulo = LlamaAnclaje.CrearSpriteRadial();

        // Reuses an existing Cuerpo child when present, so the hierarchy is not duplicated.
        Transform cuerpo = transform.Find("Cuerpo");
        _cuerpo = cuerpo != null ? cuerpo : new GameObject("Cuerpo").transform;
        if (cuerpo == null) _cuerpo.SetParent(transform, false);
        _cuerpo.localPosition = Vector3.zero;

        // Faint wide halo sorted at 58, behind the body pieces at 60 and the core at 61.
        CrearGlow(circulo, "Halo", new Vector2(0f, 0.05f), 2.2f,
                  new Color(color.r, color.g, color.b, 0.16f), 58);

        // Tres cuerpos solapados (vientre, cintura y punta) ⇒ un solo contorno continuo.
        CrearGlow(circulo, "Vientre", new Vector2(0f, -0.08f), 0.78f, color, 60);
        CrearGlow(circulo, "Cintura", new Vector2(0f, 0.16f), 0.50f, color, 60);
        CrearGlow(circulo, "Punta", new Vector2(0f, 0.34f), 0.26f, color, 60);

        CrearGlow(circulo, "Nucleo", new Vector2(0.06f, -0.10f), 0.30f,
                  Color.Lerp(color, Color.white, 0.8f), 61);

        Transform luzHijo = _cuerpo.Find("LuzGota");
        GameObject luzGo = luzHijo != null ? luzHijo.gameObject : new GameObject("LuzGota");
        if (luzHijo == null) luzGo.transform.SetParent(_cuerpo, false);
        _luz = luzGo.GetComponent<Light2D>();
        if (_luz == null) _luz = luzGo.AddComponent<Light2D>();
        _luz.shadowsEnabled = false;
        _luz.lightType = Light2D.LightType.Point;
        _luz.color = color;
        _luz.pointLightInnerRadius = 0.25f;
        _luz.pointLightOuterRadius = 3.2f;
        _luz.falloffIntensity = 0.6f;
        // Starts dark; Refrescar sets the real intensity from sensor reading and growth.
        _luz.intensity = 0f;

        _sensor = GetComponent<LightSensitive>();
        if (_sensor == null) _sensor = gameObject.AddComponent<LightSensitive>();
        // Values are copied into the sensor only here, so later edits to these fields do not reach
        // it; a charge time below 0.2 s is raised to 0.2 s.
        _sensor.tiempoActivacion = Mathf.Max(0.2f, segundosDeCarga);
        _sensor.intensidadMinima = luzQueLaDispara;
        _sensor.radioObjeto = holguraApuntado;
        _sensor.permanente = true;     // no parpadea; Reiniciar al aparecer/explotar

        // With apareceAlCompletar unchecked the drop starts visible and already fully formed,
        // skipping the grow-in.
        _visible = !apareceAlCompletar;
        _aparicion = _visible ? 1f : 0f;
        Refrescar();
    }

    void CrearGlow(Sprite sprite, string nombre, Vector2 posLocal, float escala, Color c, int orden)
    {
        Transform existente = _cuerpo.Find(nombre);
        GameObject go = existente != null
            ? existente.gameObject
            : new GameObject(nombre, typeof(SpriteRenderer));
        if (existente == null) go.transform.SetParent(_cuerpo, false);
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        sr.sprite = sprite;
        sr.color = c;
        sr.sortingOrder = orden;
        // Offsets and scales are multiplied by tamano: with 1.1, Vientre sits at (0, -0.088) with
        // scale 0.858.
        go.transform.localPosition = posLocal * tamano;
        go.transform.localScale = Vector3.one * escala * tamano;
    }

    /// <summary>Se llama al completarse la secuencia (evento
    /// alCompletarTodas del resolutor).</summary>
    public void Aparecer()
    {
        // Repeated calls do nothing; it does not touch _aparicion, so Update grows it from 0 to 1
        // over duracionNacimiento seconds.
        if (_visible) return;
        _visible = true;
        GestorAudio.Chispa();
        GestorVibracion.Cristal();
    }

    /// <summary>Reconoció el patrón: enciende su láser (el hijo emitirSiempre).</summary>
    void EncenderLaser()
    {
        if (LaserEncendido) return;
        LaserEncendido = true;
        // Passing true finds a child that starts inactive; both its GameObject and the component
        // are switched on.
        RayoDeCristal r = GetComponentInChildren<RayoDeCristal>(true);
        if (r != null) { r.gameObject.SetActive(true); r.enabled = true; }
        GestorAudio.Chispa(); GestorVibracion.Cristal();
    }

    void Detonar()
    {
        if (!explota || _detonando || _explotada) return;
        // Activation that arrives before the drop is fully formed is discarded by resetting the
        // sensor, so it cannot fire later.
        if (!_visible || _aparicion < 1f) { _sensor.Reiniciar(); return; }
        _detonando = true;
        StartCoroutine(LatirYExplotar());
    }

    void Update()
    {
        if (!_visible || _aparicion < 1f)
            _sensor.Reiniciar();        // nada que leer hasta que esté formada
        else if (_sensor.Activado)
        {
            // On the laser path Detonar is never called, so a laser drop never explodes; later
            // activated frames return early in EncenderLaser.
            if (laser)
            {
                EncenderLaser();
            }
            else Detonar();
        }

        // While exploded it shrinks at 4 per second (gone in 0.25 s); growing uses
        // 1/duracionNacimiento, e.g. 1.4 s gives about 0.71 per second, with the duration floored
        // at 0.1 s.
        float objetivo = _visible && !_explotada ? 1f : 0f;
        float velocidad = _explotada ? 4f : 1f / Mathf.Max(0.1f, duracionNacimiento);
        _aparicion = Mathf.MoveTowards(_aparicion, objetivo, velocidad * Time.deltaTime);
        Refrescar();
    }

    void Refrescar()
    {
        if (_cuerpo == null) return;
        // The reading is zeroed during detonation so the light and pulse do not react to the beam
        // while the coroutine owns them.
        float lectura = _sensor != null && !_detonando ? _sensor.Exposicion01 : 0f;
        float crece = Mathf.SmoothStep(0f, 1f, _aparicion);         // crece suave al aparecer
        // With lectura 0 the body bobs by 5% at 2.1 rad/s; with lectura 1 by 11% at 8.1 rad/s;
        // scaled by _aparicion so a hidden drop stays still.
        float latido = 1f + (0.05f + 0.06f * lectura) * Mathf.Sin(Time.time * (2.1f + 6f * lectura))
                       * _aparicion;   // flota apenas; late más con la luz encima
        _cuerpo.localScale = Vector3.one * crece * latido;
        _cuerpo.localPosition = new Vector3(0f, 0.08f * Mathf.Sin(Time.time * 1.3f) * _aparicion, 0f);
        // Intensity ranges from 0.9 to 2.0 times the growth factor; it is left alone while
        // exploding so the coroutine's fade holds.
        if (_luz != null && !_explotada && !_detonando)
            _luz.intensity = (0.9f + 1.1f * lectura) * crece;
    }

    IEnumerator LatirYExplotar()
    {
        float t = 0f;
        while (t < retardoExplosion)
        {
            t += Time.deltaTime;
            // Pulse frequency ramps from 2.1 to 9 rad/s across the delay; with 0.9 s, halfway is
            // about 5.55. A delay of 0 skips the loop entirely.
            float frecuencia = Mathf.Lerp(2.1f, 9f, t / retardoExplosion);
            _cuerpo.localScale = Vector3.one * (1f + 0.09f * Mathf.Sin(Time.time * frecuencia));
            yield return null;
        }
        _explotada = true;
        GestorAudio.Fogonazo();
        GestorVibracion.Vibracion(0.55f, 0.30f, 0.5f);

        if (reabreLaSecuencia && ResolutorNivel.Instancia != null)
        {
            if (radioReapertura > 0f)
            {
                Vector2 yo = transform.position;
                float r = radioReapertura;
                // Reopens only crystals within radioReapertura of the drop's position captured at
                // explosion time.
                ResolutorNivel.Instancia.ReabrirSecuencia(c => Vector2.Distance(c.transform.position, yo) <= r);
            }
            else ResolutorNivel.Instancia.ReabrirSecuencia(null);      // todos los cristales del nivel
        }
        // Colmena is told the centre and radius once, at the start of the wave.
        Colmena.RecibirExplosion(transform.position, radioExplosion);   // avisa a la colmena de la explosión

        GameObject anillo = new GameObject("Onda", typeof(SpriteRenderer));
        anillo.transform.SetParent(transform, false);
        SpriteRenderer sr = anillo.GetComponent<SpriteRenderer>();
        sr.sprite = SpriteAnillo();
        sr.sortingOrder = 70;
        // The light is widened for the flash and restored to the Awake radius of 3.2 at cleanup.
        if (_luz != null) _luz.pointLightOuterRadius = radioExplosion + 1f;

        Sprite punto = LlamaAnclaje.CrearSpriteRadial();
        // A negative mote count becomes zero, leaving the arrays empty.
        int n = Mathf.Max(0, motasExplosion);
        Transform[] motas = new Transform[n];
        Vector2[] rumbos = new Vector2[n];
        float[] velos = new float[n];
        float[] tams = new float[n];
        SpriteRenderer[] srMotas = new SpriteRenderer[n];
        for (int i = 0; i < n; i++)
        {
            GameObject mota = new GameObject("Mota_" + i, typeof(SpriteRenderer));
            mota.transform.SetParent(transform, false);
            SpriteRenderer mr = mota.GetComponent<SpriteRenderer>();
            mr.sprite = punto;
            mr.sortingOrder = 71;
            // Each mote gets its own angular slot plus up to 0.8 of a slot of jitter; with 26
            // motes a slot is about 13.8 degrees.
            float ang = (i + Random.value * 0.8f) * Mathf.PI * 2f / Mathf.Max(1, n);
            rumbos[i] = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
            // Speeds let motes travel 0.7 to 1.5 times the explosion radius per wave duration
            // before deceleration, with the duration floored at 0.15 s.
            velos[i] = radioExplosion * Random.Range(0.7f, 1.5f) / Mathf.Max(0.15f, duracionOnda);
            tams[i] = Random.Range(0.10f, 0.26f);
            mr.color = Color.Lerp(color, Color.white, Random.value * 0.6f);
            motas[i] = mota.transform;
            srMotas[i] = mr;
        }

        float dur = Mathf.Max(0.15f, duracionOnda);
        // Motes outlive the ring's growth: with duracionOnda 0.7 the ring reaches full size at 0.7
        // s and motes fade until 1.12 s.
        float vidaMotas = dur * 1.6f;
        t = 0f;
        while (t < vidaMotas)
        {
            t += Time.deltaTime;
            float f = Mathf.Clamp01(t / dur);

            // Ease-out growth: at f = 0.5 the radius is about 0.707 of radioExplosion, 3.18 for
            // 4.5.
            float radio = radioExplosion * Mathf.Sin(f * Mathf.PI * 0.5f);
            anillo.transform.localScale = Vector3.one * (radio * 2f);
            Color cAnillo = Color.Lerp(Color.white, color, f);
            // The ring fades from 0.9 alpha to fully transparent exactly as it reaches full size.
            cAnillo.a = 0.9f * (1f - f * f);
            sr.color = cAnillo;
            if (_luz != null) _luz.intensity = Mathf.Lerp(2.4f, 0f, f);

            float fm = Mathf.Clamp01(t / vidaMotas);
            float decel = 1f - 0.85f * fm;
            for (int i = 0; i < n; i++)
            {
                motas[i].localPosition += (Vector3)(rumbos[i] * velos[i] * decel * Time.deltaTime);
                motas[i].localScale = Vector3.one * tams[i] * (1f - fm * 0.6f);
                Color cm = srMotas[i].color;
                cm.a = 1f - fm * fm;
                srMotas[i].color = cm;
            }

            // Bichos burn only while the ring is still growing, each frame against the current
            // radius; the remaining mote time burns nothing.
            if (f < 1f)
            {
                var bichos = BichoEstorbo.Instancias;
                for (int i = 0; i < bichos.Count; i++)
                {
                    BichoEstorbo b = bichos[i];
                    // Null entries, such as destroyed bichos, are skipped.
                    if (b == null) continue;
                    if (b.DistanciaAlCuerpo(transform.position) <= radio)
                        b.Arder();
                }
            }
            yield return null;
        }

        Destroy(anillo);
        for (int i = 0; i < n; i++)
            if (motas[i] != null) Destroy(motas[i].gameObject);

        if (_luz != null) { _luz.intensity = 0f; _luz.pointLightOuterRadius = 3.2f; }
        // Cleanup leaves the drop hidden and unformed, so only another Aparecer brings it back.
        _visible = false;
        _detonando = false;
        _explotada = false;
        _aparicion = 0f;
        // Clearing the sensor means the next appearance needs a full charge again.
        _sensor.Reiniciar();
        Refrescar();
    }

    /// <summary>Sprite del anillo de la explosión: circunferencia hueca y suave
    /// (se estira al expandirse).</summary>
    public static Sprite SpriteAnillo()
    {
        // The texture is generated once and cached for every later call.
        if (_spriteAnillo != null) return _spriteAnillo;
        const int res = 128;
        Texture2D tex = new Texture2D(res, res, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp };
        Color[] px = new Color[res * res];
        float centro = (res - 1) * 0.5f;
        for (int y = 0; y < res; y++)
            for (int x = 0; x < res; x++)
            {
                float dx = (x - centro) / centro, dy = (y - centro) / centro;
                float r = Mathf.Sqrt(dx * dx + dy * dy);
                // Alpha peaks at 0.86 of the half-width and falls linearly to zero at 0.72 and
                // 1.0; squaring softens it, so at 0.79 it is 0.25.
                float halo = Mathf.Clamp01(1f - Mathf.Abs(r - 0.86f) / 0.14f);
                px[y * res + x] = new Color(1f, 1f, 1f, halo * halo);
            }
        tex.SetPixels(px);
        tex.Apply();
        // With pixels-per-unit equal to the resolution the sprite is one unit wide, so scaling by
        // radio * 2 makes its outer edge match the explosion radius.
        _spriteAnillo = Sprite.Create(tex, new Rect(0, 0, res, res), new Vector2(0.5f, 0.5f), res);
        return _spriteAnillo;
    }
}
