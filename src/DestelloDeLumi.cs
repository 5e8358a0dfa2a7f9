using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// El destello luminiscente de Lumi: se carga absorbiendo un fruto y, una vez cargado, el botón del
/// Joy-Con dispara la onda de luz alrededor de Lumi o un proyectil de luz hacia un lado.
/// Mientras lleva la carga, Lumi luce un aura y se tiñe del color del destello.
/// </summary>
public class DestelloDeLumi : MonoBehaviour
{
    /// <summary>La instancia activa del destello.</summary>
    public static DestelloDeLumi Instancia { get; private set; }

    /// <summary>true entre que absorbe el fruto y dispara el destello.</summary>
    public bool Cargado { get; private set; }

    [Tooltip("Orden de dibujo del aura: por debajo del '!' de socorro (25) y encima del nivel.")]
    public int ordenAura = 24;

    [Tooltip("Cuánto se tiñe de rojo el cuerpo de Lumi mientras lleva el destello (0 = nada, 1 = del color de la flor).")]
    [Range(0f, 1f)] public float tinteCuerpo = 0.75f;

    private Sprite _glow;
    private float _radio = 3.5f;
    private float _duracion = 0.5f;
    private int _motas = 36;

    private float _velocidadProyectil = 12f;
    private float _alcanceProyectil = 14f;
    private float _radioProyectil = 0.35f;

    private Color _color = new Color(1f, 0.3f, 0.2f, 1f);

    private Transform _aura;
    private SpriteRenderer _auraSr;
    private Light2D _auraLuz;
    private float _auraVisible;
    private bool _disparando;

    // Para el baño rojo: cuerpo y luces de Lumi, con sus colores de reposo.
    private SpriteRenderer _cuerpo;
    private Color _colorCuerpo = Color.white;
    private Light2D[] _lucesLumi = new Light2D[0];
    private Color[] _coloresLuces = new Color[0];

    /// <summary>La copia de Lumi del destello, creándosela si hace falta (scripts añadidos en runtime).</summary>
    public static DestelloDeLumi Obtener(ComportamientoLumi lumi)
    {
        if (lumi == null) return null;
        var d = lumi.GetComponent<DestelloDeLumi>();
        if (d == null) d = lumi.gameObject.AddComponent<DestelloDeLumi>();
        return d;
    }

    private void Awake() { Instancia = this; }
    /// <summary>
    /// Only the current instance clears the static, so destroying an older copy does not wipe a
    /// newer one.
    /// </summary>
    private void OnDestroy() { if (Instancia == this) Instancia = null; }

    /// <summary>Se llama al absorber Lumi un fruto: se carga para el próximo destello.</summary>
    public void Cargar(float radio, float duracionOnda, Color color, int motas, Sprite glow)
    {
        // The minimum duration keeps it above zero. It divides the ring progress and the mote
        // speeds in Onda.
        _radio = Mathf.Max(0.5f, radio);
        _duracion = Mathf.Max(0.15f, duracionOnda);
        // Negative counts become 0, because Onda sizes its arrays with this value.
        _motas = Mathf.Max(0, motas);
        _color = color;
        if (glow != null) _glow = glow;
        // A null glow keeps the previous sprite. The radial sprite is only a fallback when none
        // was ever given.
        if (_glow == null) _glow = LlamaAnclaje.CrearSpriteRadial();
        Cargado = true;

        AsegurarAura();
        // The aura may already exist from an earlier charge, so its light takes the new colour
        // here. The sprite colour is reapplied every frame in Update.
        if (_auraLuz != null) _auraLuz.color = _color;
    }

    /// <summary>El proyectil de luz: velocidad, alcance y radio, con sus mínimos.</summary>
    public void ConfigurarProyectil(float velocidad, float alcance, float radio)
    {
        // The speed floor keeps every step moving forward whenever time advances, so the flight
        // always ends at its range.
        _velocidadProyectil = Mathf.Max(1f, velocidad);
        _alcanceProyectil = Mathf.Max(1f, alcance);
        _radioProyectil = Mathf.Max(0.1f, radio);
    }

    private void AsegurarAura()
    {
        if (_aura != null) return;

        var anim = GetComponentInChildren<AnimacionCuadros>();
        // The body renderer is looked up before the AuraDestello object exists, so
        // GetComponentInChildren cannot pick the aura's own SpriteRenderer by mistake.
        _cuerpo = anim != null ? anim.GetComponent<SpriteRenderer>() : GetComponentInChildren<SpriteRenderer>();
        // Rest colours are read only once, on the first charge, and before any tint is applied.
        // Update returns before tinting while _aura is null, so these are always untinted values.
        if (_cuerpo != null) _colorCuerpo = _cuerpo.color;
        // Light2D components are collected before LuzAura is created further down, so the aura's
        // own light never joins the list that gets tinted and restored.
        _lucesLumi = GetComponentsInChildren<Light2D>();
        _coloresLuces = new Color[_lucesLumi.Length];
        for (int i = 0; i < _lucesLumi.Length; i++) _coloresLuces[i] = _lucesLumi[i].color;

        var go = new GameObject("AuraDestello", typeof(SpriteRenderer));
        go.transform.SetParent(transform, false);
        _aura = go.transform;
        _auraSr = go.GetComponent<SpriteRenderer>();
        _auraSr.sprite = _glow;
        _auraSr.sortingOrder = ordenAura;
        _auraSr.color = new Color(_color.r, _color.g, _color.b, 0f);

        var luzGo = new GameObject("LuzAura");
        luzGo.transform.SetParent(go.transform, false);
        _auraLuz = luzGo.AddComponent<Light2D>();
        _auraLuz.shadowsEnabled = false;
        _auraLuz.lightType = Light2D.LightType.Point;
        _auraLuz.pointLightInnerRadius = 0.1f;
        _auraLuz.pointLightOuterRadius = 2.2f;
        _auraLuz.falloffIntensity = 0.6f;
        _auraLuz.color = _color;
        _auraLuz.intensity = 0f;
    }

    private void Update()
    {
        // Cargado, los botones disparan: el del destello lanza la onda y los del proyectil
        // lo lanzan a la izquierda o a la derecha.
        if (Cargado && !_disparando && !EntradaJoyCon.Bloqueada && Time.timeScale > 0f
            && EntradaJoyCon.Instancia != null)
        {
            var ej = EntradaJoyCon.Instancia;
            if (ej.BotonDestello) Disparar();
            else if (ej.BotonProyectilIzq) DispararProyectil(-1);
            else if (ej.BotonProyectilDer) DispararProyectil(1);
        }

        // Cargado, el aura aparece y respira; sin cargar, se apaga más deprisa.
        float destino = Cargado ? 1f : 0f;
        // Fading in at 2.5 per second takes 0.4 s. Fading out at 6 per second takes about 0.17 s.
        _auraVisible = Mathf.MoveTowards(_auraVisible, destino, (Cargado ? 2.5f : 6f) * Time.deltaTime);
        // Before the first charge there is no aura, but visibility is still tracked.
        if (_aura == null) return;

        float pulso = Mathf.Sin(Time.time * 5f);
        float escalaMul = 1f + 0.12f * pulso;
        // At full visibility the scale breathes between 0.66 and 0.84.
        _aura.localScale = Vector3.one * (0.75f * escalaMul) * _auraVisible;

        // At full visibility the alpha swings between 0.28 and 0.56.
        float a = (0.42f + 0.14f * pulso) * _auraVisible;
        _auraSr.color = new Color(_color.r, _color.g, _color.b, a);
        if (_auraLuz != null && !_disparando) _auraLuz.intensity = (0.7f + 0.3f * pulso) * _auraVisible;

        // El baño rojo: el cuerpo y las luces de Lumi toman el color del destello mientras carga.
        float t = _auraVisible * tinteCuerpo * (0.85f + 0.15f * pulso);
        if (_cuerpo != null)
        {
            var c = Color.Lerp(_colorCuerpo, _color, t);
            // The body keeps its own alpha, so the tint never changes its transparency.
            c.a = _colorCuerpo.a;
            _cuerpo.color = c;
        }
        // The lights ignore tinteCuerpo and blend 0.8 to 1.0 of the way to the flash colour at
        // full visibility.
        float tl = _auraVisible * (0.9f + 0.1f * pulso);
        for (int i = 0; i < _lucesLumi.Length; i++)
            if (_lucesLumi[i] != null) _lucesLumi[i].color = Color.Lerp(_coloresLuces[i], _color, tl);
    }

    /// <summary>El destello: una onda que crece desde Lumi y alcanza a los murciélagos, los tapones
    /// rompibles y la colmena dentro de su radio. Gasta la carga.</summary>
    public void Disparar()
    {
        if (!Cargado || _disparando) return;
        // The charge is spent before the coroutine starts. _disparando blocks both kinds of shot
        // until the coroutine itself clears it.
        Cargado = false; // una sola carga por fruto
        _disparando = true;
        StartCoroutine(Onda(transform.position));
    }

    /// <summary>El proyectil de luz: una bola que corre recta hacia un lado (sentido -1, izquierda;
    /// 1, derecha) hasta la primera pared, el primer murciélago que toca o su alcance, y allí
    /// estalla. Gasta la carga.</summary>
    public void DispararProyectil(int sentido)
    {
        if (!Cargado || _disparando) return;
        Cargado = false;
        _disparando = true;
        // Any sentido that is not negative goes right, including 0.
        StartCoroutine(Proyectil(transform.position, sentido < 0 ? -1 : 1));
    }

    /// <summary>Animación del proyectil, todo a mano: la bola, la estela de motas y el golpetazo,
    /// sin prefabs. La pared se comprueba paso a paso con un rayo, así la bola se para antes de la
    /// roca y no la cruza.</summary>
    private IEnumerator Proyectil(Vector3 origen, int sentido)
    {
        GestorAudio.Chispa();
        GestorVibracion.Vibracion(0.25f, 0.6f, 0.12f);

        if (_glow == null) _glow = LlamaAnclaje.CrearSpriteRadial();

        var raiz = new GameObject("DestelloDeLumi_Proyectil");
        raiz.transform.position = origen;

        var bola = new GameObject("Bola", typeof(SpriteRenderer));
        bola.transform.SetParent(raiz.transform, false);
        var srBola = bola.GetComponent<SpriteRenderer>();
        srBola.sprite = _glow;
        srBola.sortingOrder = 70;
        srBola.color = _color;
        bola.transform.localScale = Vector3.one * (_radioProyectil * 3.2f);

        var nucleo = new GameObject("Nucleo", typeof(SpriteRenderer));
        nucleo.transform.SetParent(raiz.transform, false);
        var srNucleo = nucleo.GetComponent<SpriteRenderer>();
        srNucleo.sprite = _glow;
        srNucleo.sortingOrder = 71;
        srNucleo.color = new Color(1f, 0.95f, 0.85f, 0.95f);
        nucleo.transform.localScale = Vector3.one * (_radioProyectil * 1.4f);

        var luz = raiz.AddComponent<Light2D>();
        luz.shadowsEnabled = false;
        luz.lightType = Light2D.LightType.Point;
        luz.pointLightInnerRadius = 0.1f;
        luz.pointLightOuterRadius = _radioProyectil * 6f;
        luz.falloffIntensity = 0.5f;
        luz.color = _color;
        luz.intensity = 2.2f;

        // La estela: motas que quedan en el sitio por donde pasó, encendidas y apagándose.
        const int numMotas = 16;
        var motas = new Transform[numMotas];
        var srMotas = new SpriteRenderer[numMotas];
        var nacidas = new float[numMotas];
        for (int i = 0; i < numMotas; i++)
        {
            var m = new GameObject("Estela_" + i, typeof(SpriteRenderer));
            // Trail motes are not children of raiz. They stay where they were placed while the
            // ball moves on, which is why they are destroyed separately at the end.
            m.transform.position = origen;
            var sr = m.GetComponent<SpriteRenderer>();
            sr.sprite = _glow;
            sr.sortingOrder = 69;
            sr.color = new Color(_color.r, _color.g, _color.b, 0f);
            m.transform.localScale = Vector3.zero;
            motas[i] = m.transform;
            srMotas[i] = sr;
            // A birth time of -10 clamps the mote's life to 1, so it stays at zero size and zero
            // alpha until it is first placed.
            nacidas[i] = -10f;
        }
        // Starting at -1 places the first mote on the very first frame.
        float ultimaMota = -1f;
        int siguienteMota = 0;

        // El recorrido: avanza recto y se para en la primera pared o el primer murciélago tocado.
        var dir = Vector2.right * sentido;
        Vector2 pos = origen;
        float recorrido = 0f;
        bool impacto = false;
        BichoEstorbo tocado = null;
        float t = 0f;

        while (!impacto && recorrido < _alcanceProyectil)
        {
            float dt = Time.deltaTime;
            t += dt;
            float paso = _velocidadProyectil * dt;

            // The ray reaches one radius past the step, so the ball's leading edge is what meets
            // the wall. It then stops with its centre one radius short, or stays put if it is
            // already that close.
            if (Obstaculo.PrimeroEnElRayo(pos, dir, paso + _radioProyectil, out float d) != null)
            {
                pos += dir * Mathf.Max(0f, d - _radioProyectil);
                impacto = true;
            }
            else
            {
                pos += dir * paso;
            }
            recorrido += paso;
            raiz.transform.position = pos;

            foreach (var b in BichoEstorbo.Instancias)
            {
                if (b == null || !b.loAlcanzaElDestello) continue;
                if (b.DistanciaAlCuerpo(pos) <= _radioProyectil)
                {
                    // RecibirDestello is called after the loop, not here, so the Instancias
                    // collection is not touched while it is being enumerated.
                    tocado = b;
                    impacto = true;
                    break;
                }
            }

            // El pulso de la bola y la estela de motas que deja detrás.
            float pulso = 1f + 0.15f * Mathf.Sin(t * 28f);
            bola.transform.localScale = Vector3.one * (_radioProyectil * 3.2f * pulso);
            luz.intensity = 2.2f * pulso;

            // One trail mote every 0.02 s over a ring of 16 covers 0.32 s, a little under the 0.35
            // s mote life. The oldest mote is therefore reused just before it fully fades. At 12
            // u/s the motes sit about 0.24 u apart.
            if (t - ultimaMota > 0.02f)
            {
                ultimaMota = t;
                int i = siguienteMota;
                siguienteMota = (siguienteMota + 1) % numMotas;
                motas[i].position = pos;
                nacidas[i] = t;
            }
            for (int i = 0; i < numMotas; i++)
            {
                float vida = Mathf.Clamp01((t - nacidas[i]) / 0.35f);
                motas[i].localScale = Vector3.one * (_radioProyectil * 2.2f * (1f - vida));
                var mc = _color;
                mc.a = 0.7f * (1f - vida);
                srMotas[i].color = mc;
            }

            yield return null;
        }

        // El impacto: el murciélago tocado, si lo hay, recibe el destello; la colmena, la explosión.
        if (tocado != null)
        {
            tocado.RecibirDestello();
            Debug.Log($"[Lumi] Proyectil de luz: alcanza a {tocado.name} tras {recorrido:0.0} u; le quedan {tocado.GolpesRestantes} golpes.");
        }
        // The hive blast fires at the end of every flight, whether the ball hit a bat, a wall or
        // nothing. With radius 0.35 the blast radius is 1.05.
        Colmena.RecibirExplosion(pos, _radioProyectil * 3f);
        GestorAudio.Fogonazo();
        GestorVibracion.Vibracion(0.4f, 0.3f, 0.2f);

        // Las chispas del golpe, repartidas en círculo.
        var chispas = new Transform[12];
        var srChispas = new SpriteRenderer[12];
        var rumbos = new Vector2[12];
        for (int i = 0; i < 12; i++)
        {
            var c = new GameObject("Chispa_" + i, typeof(SpriteRenderer));
            c.transform.SetParent(raiz.transform, false);
            var sr = c.GetComponent<SpriteRenderer>();
            sr.sprite = _glow;
            sr.sortingOrder = 71;
            sr.color = Color.Lerp(_color, Color.white, 0.3f + Random.value * 0.5f);
            // Each spark takes its own 30° slice, jittered by up to 24°, with a speed of 3 to 6
            // u/s.
            float a = (i + Random.value * 0.8f) * Mathf.PI * 2f / 12f;
            rumbos[i] = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Random.Range(3f, 6f);
            chispas[i] = c.transform;
            srChispas[i] = sr;
        }

        // El golpetazo: el fogonazo se abre y se apaga y las chispas vuelan.
        const float vidaImpacto = 0.35f;
        float te = 0f;
        while (te < Mathf.Max(0.35f, vidaImpacto))
        {
            float dt = Time.deltaTime;
            te += dt;
            float q = Mathf.Clamp01(te / vidaImpacto);
            bola.transform.localScale = Vector3.one * Mathf.Lerp(_radioProyectil * 3.2f, _radioProyectil * 7f, q);
            var cb = Color.Lerp(Color.white, _color, q);
            cb.a = 1f - q;
            srBola.color = cb;
            srNucleo.color = new Color(1f, 0.95f, 0.85f, 0.95f * (1f - q));
            luz.intensity = Mathf.Lerp(3f, 0f, q);
            for (int i = 0; i < 12; i++)
            {
                // Sparks slow down to 20% of their launch speed by the end.
                chispas[i].localPosition += (Vector3)(rumbos[i] * (1f - 0.8f * q) * dt);
                chispas[i].localScale = Vector3.one * (_radioProyectil * 0.9f * (1f - q));
                var cs = srChispas[i].color;
                cs.a = 1f - q * q;
                srChispas[i].color = cs;
            }
            for (int i = 0; i < numMotas; i++)
            {
                // t stopped advancing when the flight ended, so t + te keeps the trail fading on
                // the same clock during the impact.
                float vida = Mathf.Clamp01((t + te - nacidas[i]) / 0.35f);
                motas[i].localScale = Vector3.one * (_radioProyectil * 2.2f * (1f - vida));
                var mc = _color;
                mc.a = 0.7f * (1f - vida);
                srMotas[i].color = mc;
            }
            yield return null;
        }

        for (int i = 0; i < numMotas; i++) if (motas[i] != null) Destroy(motas[i].gameObject);
        Destroy(raiz);
        // A new fruit can recharge during the impact animation, but nothing can fire until this
        // line runs.
        _disparando = false;
    }

    /// <summary>La onda expansiva: crece desde Lumi hasta su radio mientras se funde en el color del
    /// destello, con motas que vuelan y se apagan. Lo que alcanza esta onda es lo que recibe la luz.</summary>
    private IEnumerator Onda(Vector3 centro)
    {
        GestorAudio.Fogonazo();
        GestorVibracion.Vibracion(0.6f, 0.35f, 0.45f);

        if (_glow == null) _glow = LlamaAnclaje.CrearSpriteRadial();

        var raiz = new GameObject("DestelloDeLumi_Onda");
        raiz.transform.position = centro;

        var anillo = new GameObject("Onda", typeof(SpriteRenderer));
        anillo.transform.SetParent(raiz.transform, false);
        var sr = anillo.GetComponent<SpriteRenderer>();
        sr.sprite = GotaDeLuz.SpriteAnillo();
        sr.sortingOrder = 70;

        // El fogonazo central: un disco que se abre y se apaga con la onda.
        var fogonazo = new GameObject("Fogonazo", typeof(SpriteRenderer));
        fogonazo.transform.SetParent(raiz.transform, false);
        var srFogo = fogonazo.GetComponent<SpriteRenderer>();
        srFogo.sprite = _glow;
        srFogo.sortingOrder = 69;

        var luz = raiz.AddComponent<Light2D>();
        luz.shadowsEnabled = false;
        luz.lightType = Light2D.LightType.Point;
        luz.pointLightInnerRadius = 0.2f;
        luz.pointLightOuterRadius = _radio + 1.5f;
        luz.falloffIntensity = 0.5f;
        luz.color = _color;
        luz.intensity = 3f;

        // The hive takes the full radius at once, at the start, rather than as the ring grows.
        Colmena.RecibirExplosion(centro, _radio);

        HashSet<TaponRompible> taponesAlcanzados = new HashSet<TaponRompible>();

        // Las motas: chispas y brasas alternas, cada una con su rumbo, velocidad, tamaño y vida.
        int numMotas = _motas;
        var motas = new Transform[numMotas];
        var rumbos = new Vector2[numMotas];
        var velocidades = new float[numMotas];
        var tamanos = new float[numMotas];
        var vidas = new float[numMotas];
        var srMotas = new SpriteRenderer[numMotas];
        // With a duration of 0.5, sparks live up to 0.8 s and embers up to 1.4 s. Embers always
        // outlive sparks, so the wave lasts 2.8 × duration.
        float vidaChispa = _duracion * 1.6f, vidaBrasa = _duracion * 2.8f;
        for (int i = 0; i < numMotas; i++)
        {
            bool brasa = (i & 1) == 1;
            var m = new GameObject((brasa ? "Brasa_" : "Chispa_") + i, typeof(SpriteRenderer));
            m.transform.SetParent(raiz.transform, false);
            var sr2 = m.GetComponent<SpriteRenderer>();
            sr2.sprite = _glow;
            sr2.sortingOrder = 71;
            float ang = (i + Random.value * 0.8f) * Mathf.PI * 2f / Mathf.Max(1, numMotas);
            rumbos[i] = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
            // Launch speeds are scaled to radius over duration. With a radius of 3.5 and a
            // duration of 0.5, sparks leave at 4.9 to 10.5 u/s.
            velocidades[i] = _radio * (brasa ? Random.Range(0.25f, 0.6f) : Random.Range(0.7f, 1.5f)) / _duracion;
            tamanos[i] = brasa ? Random.Range(0.08f, 0.16f) : Random.Range(0.12f, 0.28f);
            vidas[i] = brasa ? vidaBrasa * Random.Range(0.7f, 1f) : vidaChispa * Random.Range(0.6f, 1f);
            sr2.color = brasa
                ? Color.Lerp(_color, new Color(1f, 0.25f, 0.1f), Random.value * 0.5f)
                : Color.Lerp(_color, Color.white, 0.3f + Random.value * 0.6f);
            motas[i] = m.transform;
            srMotas[i] = sr2;
        }

        // La onda dura lo que la mota más longeva; el anillo crece durante `_duracion`.
        float total = Mathf.Max(vidaChispa, vidaBrasa);
        HashSet<BichoEstorbo> alcanzados = new HashSet<BichoEstorbo>();
        float t = 0f;
        while (t < total)
        {
            t += Time.deltaTime;
            float n = Mathf.Clamp01(t / _duracion);

            // The ring reaches about 71% of the radius at half the duration.
            float r = _radio * Mathf.Sin(n * Mathf.PI * 0.5f); // desacelerando hacia el final
            anillo.transform.localScale = Vector3.one * (r * 2f);
            var c = Color.Lerp(Color.white, _color, n);
            c.a = 0.9f * (1f - n * n);
            sr.color = c;

            fogonazo.transform.localScale = Vector3.one * Mathf.Lerp(0.5f, _radio * 0.9f, n);
            srFogo.color = new Color(1f, 0.9f, 0.75f, 0.8f * (1f - n) * (1f - n));
            luz.intensity = Mathf.Lerp(3f, 0f, n);

            // Las motas salen despedidas hacia fuera, pierden fuelle y se apagan.
            for (int i = 0; i < numMotas; i++)
            {
                if (motas[i] == null) continue;
                float vida = Mathf.Clamp01(t / vidas[i]);
                // A spent mote is destroyed early and marked null. Destroy(raiz) then handles only
                // the rest.
                if (vida >= 1f) { Destroy(motas[i].gameObject); motas[i] = null; continue; }
                bool brasa = (i & 1) == 1;
                // Las brasas además suben un poco según se apagan.
                float frena = 1f - 0.85f * vida;
                Vector2 v = rumbos[i] * velocidades[i] * frena;
                if (brasa) v += Vector2.up * (0.9f * vida);
                motas[i].localPosition += (Vector3)(v * Time.deltaTime);
                float centelleo = brasa ? 0.8f + 0.2f * Mathf.Sin(t * 23f + i) : 1f;
                motas[i].localScale = Vector3.one * tamanos[i] * (1f - vida * 0.6f) * centelleo;
                var cm = srMotas[i].color;
                cm.a = 1f - vida * vida; // se apagan en el último trecho
                srMotas[i].color = cm;
            }

            // Los tapones rompibles alcanzados por la onda reciben el destello una sola vez.
            if (n < 1f)
            {
                var tapones = TaponRompible.Instancias;
                // Walking backwards keeps the loop valid if an entry at or after i leaves the list
                // during the call.
                for (int i = tapones.Count - 1; i >= 0; i--)
                {
                    var tapon = tapones[i];
                    if (tapon == null || tapon.Roto || taponesAlcanzados.Contains(tapon)) continue;
                    if (tapon.Alcanzado(centro, r))
                    {
                        taponesAlcanzados.Add(tapon);
                        tapon.RecibirDestello(centro);
                    }
                }
            }

            // Los murciélagos en camino: la onda les pasa una sola vez.
            if (n < 1f)
            foreach (var b in BichoEstorbo.Instancias)
            {
                if (b == null || !b.loAlcanzaElDestello) continue;
                // This distance feeds only the log line. The hit test uses DistanciaAlCuerpo.
                float d = Vector2.Distance(b.transform.position, centro);
                // El cuerpo entero dentro de la onda, no su sola planta.
                if (b.DistanciaAlCuerpo(centro) <= r && !alcanzados.Contains(b))
                {
                    alcanzados.Add(b);
                    b.RecibirDestello();
                    Debug.Log($"[Lumi] Destello: alcanza a {b.name} a {d:0.0} u; le quedan {b.GolpesRestantes} golpes.");
                }
            }

            yield return null;
        }

        Destroy(raiz);
        _disparando = false;
    }
}
