using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lumi: luciérnaga UFO que sigue a la Bola de Luz, esquiva obstáculos y se asusta con las zarzas.
/// </summary>
public class ComportamientoLumi : MonoBehaviour
{
    private static readonly Color ColorBase = new Color(1.0f, 0.96f, 0.75f);
    private static readonly Color ColorSusto = new Color(1.0f, 0.45f, 0.4f);

    [Header("Seek y Arrival")]
    [Tooltip("Velocidad máxima. Más lenta en niveles tempranos para enseñar paciencia.")]
    public float velocidadMaxima = 3.5f;
    public float aceleracion = 8.0f;
    [Tooltip("Radio alrededor del foco donde Lumi empieza a decelerar.")]
    public float radioLlegada = 1.3f;

    [Header("Wander (reposo)")]
    public float amplitudReposo = 0.2f;
    public float frecuenciaReposo = 0.7f;

    [Header("Pulso de brillo")]
    public float escalaPulso = 0.12f;
    [Tooltip("Ritmo del parpadeo cuando está atrapada en niebla densa (pide ayuda sin texto).")]
    public float ritmoAtrapada = 10.0f;

    [Header("Susto (zarzas)")]
    [Tooltip("Duración del susto al tocar una zarza, en segundos.")]
    public float duracionSusto = 0.7f;
    [Tooltip("Velocidad del retroceso al último punto seguro.")]
    public float velocidadRetroceso = 7.0f;
    [Tooltip("Distancia mínima a cualquier zarza para memorizar un punto como seguro (hace visible el retroceso).")]
    public float margenPuntoSeguro = 0.9f;

    [Header("Navegación (pathfinding A*)")]
    [Tooltip("Lumi calcula una ruta rodeando los obstáculos hacia la luz. Desmarcado = seek directo (sin evasión).")]
    public bool esquivarObstaculos = true;
    [Tooltip("Tamaño de celda de la rejilla de navegación (u). Más fino = rutas más precisas y más coste.")]
    public float tamanoCelda = 0.3f;
    [Tooltip("Segundos entre recálculos de la ruta (capta niebla despejada, obstáculos móviles, etc.).")]
    public float intervaloRecalculo = 0.15f;
    [Tooltip("Margen de seguridad alrededor de una zarza al planear la ruta (para no rozarla y no asustarse).")]
    public float margenEvasionZarza = 0.35f;

    [Tooltip("Margen de seguridad alrededor de un obstáculo al PLANIFICAR la ruta (rejilla + línea de visión): deja holgura para que Lumi rodee las esquinas de 90° con espacio de sobra.")]
    public float margenEvasionObstaculo = 0.45f;
    [Tooltip("BORDE DE SEGURIDAD del A*: unidades extra que se engordan los setos y demás bloqueos SOLO para planificar. Cierra los huecos en diagonal entre esquinas, que era por donde Lumi apuntaba y se quedaba clavada. Si el borde tapona el único paso, se vuelve a buscar sin él: nunca deja a Lumi sin camino.")]
    public float bordeSeguridadAstar = 0.30f;
    [Tooltip("Margen del CHEQUEO DE MOVIMIENTO por frame (red de seguridad: solo impide ENTRAR en el obstáculo real). Debe ser MUCHO menor que el de planificación; si fuera igual, la red congelaría a Lumi en la zona de holgura al rozar una esquina (la rejilla la veía libre y el chequeo continuo no → se quedaba trabada).")]
    public float margenSeguridadMovimiento = 0.1f;
    [Tooltip("Margen interior de la pantalla: Lumi NUNCA sale del encuadre de la cámara. El borde acota la rejilla.")]
    public float margenPantalla = 0.3f;

    [Tooltip("Segundos entre gritos de socorro mientras Lumi sigue atrapada en la niebla.")]
    public float intervaloSocorro = 2.5f;

    public bool Atrapada { get; private set; }
    public bool Quieta { get; private set; }
    public bool EnCasa { get; private set; }

    /// <summary>Lumi deja de seguir la luz y se va volando hasta la flor indicada, flotando sobre ella.</summary>
    public void PosarseEnCasa(Vector3 flor)
    {
        // Only the first call counts, so a later flower does not replace the first one.
        if (EnCasa) return;
        EnCasa = true; _casa = flor;
        _velocidad = Vector2.zero;
        _ruta = null;
        if (_aviso != null) _aviso.gameObject.SetActive(false);
    }

    private Vector2 _velocidad;
    private Vector2 _anclaReposo;
    private Vector3 _escalaBase;
    private float _semilla;
    private Material _material;

    private Vector2 _ultimoPuntoSeguro;
    private float _sustoRestante;

    private RejillaNavegacion _rejilla;
    private List<Vector2> _ruta;
    private float _proximoRecalculo;

    // Vuelta a casa: Lumi flota sobre la flor.
    private Vector3 _casa;
    private float _tiempoEnCasa;
    private Transform _aviso;
    private SpriteRenderer _avisoSr;
    private float _avisoAlfa;
    private float _proximoSocorro;

    private void Awake()
    {
        _anclaReposo = transform.position;
        _ultimoPuntoSeguro = transform.position;
        _escalaBase = transform.localScale;
        _semilla = Random.Range(0f, 100f);

        Renderer r = GetComponentInChildren<Renderer>();
        if (r != null)
        {
            // Each instance gets its own material, so the colour changes affect only this Lumi.
            _material = UtilGrayBox.CrearMaterial(ColorBase);
            r.sharedMaterial = _material;
        }

        // Anuncio pop-up: exclamación sobre Lumi, visible sólo cuando está quieta o atrapada.
        Sprite exc = Resources.Load<Sprite>("Exclamacion");
        if (exc != null)
        {
            GameObject av = new GameObject("AvisoLumi");
            _avisoSr = av.AddComponent<SpriteRenderer>();
            _avisoSr.sprite = exc;
            _avisoSr.sortingOrder = 25;
            Color ca = ColorBase; ca.a = 0f;
            _avisoSr.color = ca;
            _aviso = av.transform;
            _aviso.localScale = Vector3.one * 0.5f;
            av.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        // The sign is created without a parent, so it has to be destroyed together with Lumi.
        if (_aviso != null) Destroy(_aviso.gameObject);
    }

    private void Update()
    {
        // The fright overrides everything else, including the home state. While it lasts, no safe
        // point is stored and the pulse and alert sign are not updated.
        if (_sustoRestante > 0f)
        {
            ActualizarSusto();
            return;
        }

        if (EnCasa)
        {
            _tiempoEnCasa += Time.deltaTime;
            // Flota suave sobre la flor.
            Vector3 flotar = _casa + new Vector3(0f, 0.35f + 0.08f * Mathf.Sin(_tiempoEnCasa * 2.2f), 0f);
            // The exponential factor makes the smoothing independent of frame rate. At 60 fps,
            // Lumi covers about 6.4% of the gap per frame.
            transform.position = Vector3.Lerp(transform.position, flotar, 1f - Mathf.Exp(-4f * Time.deltaTime));
            return;
        }

        HazDeLuz haz = HazDeLuz.Instancia;
        EntradaJoyCon joy = EntradaJoyCon.Instancia;
        // Lumi is considered still only when a Joy-Con input exists and is not following the
        // flashlight.
        Quieta = joy != null && !joy.SigueLinterna;
        bool siguiendoLuz = haz != null && haz.Encendido && !Quieta;

        if (siguiendoLuz)
        {
            Vector2 pos = transform.position;
            Vector2 foco = haz.PuntoFoco;
            float distanciaFoco = Vector2.Distance(pos, foco);

            // Ruta A* recalculada cada intervalo. Sin esquiva: seek directo.
            if (esquivarObstaculos)
            {
                // While no route exists, _ruta stays null, so a recalculation is attempted every
                // frame instead of every interval.
                if (Time.time >= _proximoRecalculo || _ruta == null)
                {
                    RecalcularRuta(pos, foco);
                    _proximoRecalculo = Time.time + intervaloRecalculo;
                }
            }

            Vector2 objetivo = foco;
            // With avoidance off, ObjetivoSeek is skipped and objetivo keeps the focus assigned
            // just above.
            bool quiereAvanzar = !esquivarObstaculos || ObjetivoSeek(pos, foco, out objetivo);
            if (quiereAvanzar)
            {
                Vector2 hacia = objetivo - pos;
                float dist = hacia.magnitude;
                // Inside the arrival radius, the target speed scales with distance. At 0.65 from
                // the focus with a radius of 1.3, the speed is 3.5 × 0.5 = 1.75.
                float velObjetivo = distanciaFoco < radioLlegada
                    ? velocidadMaxima * (distanciaFoco / radioLlegada)
                    : velocidadMaxima;
                Vector2 velocidadDeseada = dist > 0.001f ? (hacia / dist) * velObjetivo : Vector2.zero;

                // The change in velocity is capped per frame. At 8 u/s², going from rest to 3.5
                // takes about 0.44 s.
                _velocidad = Vector2.MoveTowards(_velocidad, velocidadDeseada, aceleracion * Time.deltaTime);
                Vector2 delta = _velocidad * Time.deltaTime;
                Vector2 destino = pos + delta;
                // Mover con deslizamiento: si el paso completo choca o sale de la pantalla, se prueba cada eje por separado.
                bool pasaX = Mathf.Abs(delta.x) > 0.0001f && !EsBloqueoMovimiento(pos + new Vector2(delta.x, 0f)) && PasoEnPantalla(pos, pos + new Vector2(delta.x, 0f));
                bool pasaY = Mathf.Abs(delta.y) > 0.0001f && !EsBloqueoMovimiento(pos + new Vector2(0f, delta.y)) && PasoEnPantalla(pos, pos + new Vector2(0f, delta.y));
                // When the full step would enter a block or leave the screen, Lumi slides along
                // whichever single axis still passes, preferring the larger component, and zeroes
                // the velocity on the blocked axis so it does not keep pushing into the wall. With
                // avoidance off, the full step is always taken.
                if (esquivarObstaculos && (EsBloqueoMovimiento(destino) || !PasoEnPantalla(pos, destino)))
                {
                    if (pasaX && (!pasaY || Mathf.Abs(delta.x) >= Mathf.Abs(delta.y)))
                    { transform.position = pos + new Vector2(delta.x, 0f); _velocidad.y = 0f; }
                    else if (pasaY)
                    { transform.position = pos + new Vector2(0f, delta.y); _velocidad.x = 0f; }
                    else _velocidad = Vector2.zero;
                }
                else
                {
                    transform.position = destino;
                }
            }
            else
            {
                _velocidad = Vector2.zero;
            }

            // While following, the anchor tracks Lumi, so when the light stops, Lumi hovers around
            // where it stopped.
            _anclaReposo = transform.position;
        }
        else
        {
            // La linterna está quieta o apagada: Lumi revolotea en reposo, sin perseguir nada.
            _velocidad = Vector2.zero;
            _ruta = null;
            Vector2 centro = _anclaReposo;
            // Perlin noise is remapped from about 0..1 to -1..1. Swapping the arguments gives the
            // two axes different noise.
            float ruidoX = (Mathf.PerlinNoise(Time.time * frecuenciaReposo, _semilla) - 0.5f) * 2f;
            float ruidoY = (Mathf.PerlinNoise(_semilla, Time.time * frecuenciaReposo) - 0.5f) * 2f;
            // Position is set to the anchor plus the offset rather than accumulated, so the hover
            // stays within about ±amplitudReposo of the anchor.
            Vector2 objetivoReposo = centro + new Vector2(ruidoX, ruidoY) * amplitudReposo;
            // El revoloteo de reposo no entra en bloqueos ni se va de la pantalla.
            if (!PuntoBloqueado(objetivoReposo) && PasoEnPantalla(transform.position, objetivoReposo))
                transform.position = objetivoReposo;
        }

        // Si me comí una zarza, el susto se activa con pinchazo háptico al instante.
        if (ZonaSusto.PuntoEnZarza(transform.position, 0f))
        {
            IniciarSusto();
            return;
        }

        // Memorizo punto seguro lejos de las zarzas (con margen, para que el retroceso se vea).
        if (!ZonaSusto.PuntoEnZarza(transform.position, margenPuntoSeguro))
            _ultimoPuntoSeguro = transform.position;

        // Atrapada: su posición está dentro de niebla densa u otro bloqueo.
        bool atrapada = PuntoBloqueado(transform.position);
        Atrapada = atrapada;

        // Pulso de brillo: más rápido si persigue, más rápido e intenso si está atrapada.
        float ritmo = atrapada ? ritmoAtrapada : (siguiendoLuz ? 3.5f : 1.6f);
        float intensidad = atrapada ? escalaPulso * 1.8f : escalaPulso;
        float factor = 1f + Mathf.Sin(Time.time * ritmo) * intensidad;
        transform.localScale = _escalaBase * factor;

        // Atrapada, el color parpadea; si no, brillo pleno.
        if (_material != null)
        {
            // While trapped, the brightness oscillates between 0.55 and 1.0 of the base colour.
            float fundido = atrapada ? 0.55f + 0.45f * (0.5f + 0.5f * Mathf.Sin(Time.time * ritmoAtrapada)) : 1f;
            UtilGrayBox.CambiarColor(_material, ColorBase * fundido);
        }

        // Atrapada: grita socorro cada cierto intervalo.
        if (atrapada)
        {
            if (Time.time >= _proximoSocorro)
            {
                GestorAudio.Socorro();
                _proximoSocorro = Time.time + intervaloSocorro;
            }
        }
        else
        {
            // Resetting to 0 makes the next trap call for help on its first frame.
            _proximoSocorro = 0f;
        }

        // Anuncio pop-up: aparece cuando Lumi está quieta o atrapada; se desvanece al moverse.
        if (_aviso != null)
        {
            bool quiereAviso = atrapada || Quieta;
            // At 4 per second, a full fade in or out takes 0.25 s.
            _avisoAlfa = Mathf.MoveTowards(_avisoAlfa, quiereAviso ? 1f : 0f, Time.deltaTime * 4f);
            bool visible = _avisoAlfa > 0.001f;
            // SetActive is called only when visibility actually changes.
            if (_aviso.gameObject.activeSelf != visible) _aviso.gameObject.SetActive(visible);
            if (visible)
            {
                float velFlota = atrapada ? 3.0f : 1.5f;
                float velPulso = atrapada ? 6.0f : 2.5f;
                float flota = Mathf.Sin(Time.time * velFlota) * 0.06f;
                _aviso.position = transform.position + Vector3.up * (0.85f + flota);
                float pulso = 1f + 0.12f * Mathf.Sin(Time.time * velPulso);
                // The scale grows from 0.35 to 0.5 as the fade completes, and the ±12% pulse is
                // applied on top.
                _aviso.localScale = Vector3.one * (0.5f * pulso) * (0.7f + 0.3f * _avisoAlfa);
                Color ca = ColorBase; ca.a = _avisoAlfa;
                _avisoSr.color = ca;
            }
        }
    }

    private void RecalcularRuta(Vector2 pos, Vector2 destino)
    {
        Camera cam = Camera.main;
        if (cam == null || !cam.orthographic) { _ruta = null; return; }

        if (_rejilla == null) _rejilla = new RejillaNavegacion();
        // For an orthographicSize of 5 and an aspect of 16/9, the usable half-width is 8.89 − 0.3
        // = 8.59 and the usable half-height is 4.7.
        float hH = cam.orthographicSize - margenPantalla;          // semialto de la pantalla visible
        float hW = cam.orthographicSize * cam.aspect - margenPantalla; // semiancho de la pantalla visible

        // 1º Margen de planificación con borde de seguridad. 2º El mismo margen sin borde.
        // 3º Solo el margen de movimiento, sin borde. IntentoRuta indica cuál dio la ruta.
        _ruta = BuscarRuta(cam, hW, hH, pos, destino, margenEvasionObstaculo, bordeSeguridadAstar);
        // Each later attempt runs only if the previous one found nothing, so the tightest-margin
        // route is used only as a last resort.
        IntentoRuta = 1;
        if (_ruta == null)
        {
            _ruta = BuscarRuta(cam, hW, hH, pos, destino, margenEvasionObstaculo, 0f);
            IntentoRuta = 2;
        }
        if (_ruta == null)
        {
            _ruta = BuscarRuta(cam, hW, hH, pos, destino, margenSeguridadMovimiento, 0f);
            IntentoRuta = 3;
        }
        if (_ruta == null) IntentoRuta = 0;

        DestinoRuta = destino;
    }

    /// <summary>Rejilla construida en el último recálculo de Lumi (para pintar el mapa del nivel sin recomputarla). Null si aún no se ha podido calcular.</summary>
    public RejillaNavegacion RejillaActual => _rejilla;

    /// <summary>Ruta elegida en el último recálculo (null si no se encontró ninguna).</summary>
    public List<Vector2> RutaActual => _ruta;

    /// <summary>Foco al que se calculó la ruta (normalmente el de la linterna que sigue Lumi).</summary>
    public Vector2 DestinoRuta { get; private set; }

    /// <summary>Qué intento ha dado la ruta: 1 con borde, 2 sin borde, 3 con el margen de movimiento, 0 ninguno.</summary>
    public int IntentoRuta { get; private set; }

    private List<Vector2> BuscarRuta(Camera cam, float hW, float hH, Vector2 pos, Vector2 destino, float margenObstaculo, float borde)
    {
        // Preparar runs on every attempt, so one recalculation may build and mark the grid up to
        // three times.
        _rejilla.Preparar(cam.transform.position, hW, hH, tamanoCelda);

        // Obstáculos: los circulares se marcan con su radio más el margen; los de caja, por región
        // con su propia prueba de bloqueo.
        List<Obstaculo> obstaculos = Obstaculo.Instancias;
        for (int i = 0; i < obstaculos.Count; i++)
        {
            Obstaculo o = obstaculos[i];
            Vector2 centro = o.transform.position;
            if (o.forma == Obstaculo.Forma.Circulo)
            {
                _rejilla.MarcarCirculo(centro, o.radio + margenObstaculo);
            }
            else
            {
                // A square whose half-side is the half-diagonal plus the margin contains the box's
                // corners, and Bloquea decides each cell. For a size of (2,1): 1.118 + 0.45 ≈
                // 1.57.
                float m = 0.5f * o.tamano.magnitude + margenObstaculo;
                _rejilla.MarcarRegion(centro - Vector2.one * m, centro + Vector2.one * m,
                    q => o.Bloquea(q, margenObstaculo));
            }
        }

        // Zarzas: se marcan con su radio más el margen de evasión.
        List<ZonaSusto> zarzas = ZonaSusto.Instancias;
        for (int i = 0; i < zarzas.Count; i++)
            _rejilla.MarcarCirculo(zarzas[i].transform.position, zarzas[i].RadioMundo + margenEvasionZarza);

        // Solo los círculos de niebla que bloquean en su centro.
        List<CirculoNiebla> nieblas = CirculoNiebla.Instancias;
        for (int i = 0; i < nieblas.Count; i++)
        {
            CirculoNiebla n = nieblas[i];
            // A fog circle is marked with its full radius only if it blocks at its centre. Other
            // fog is ignored when planning.
            if (!n.Bloquea(n.transform.position)) continue;
            _rejilla.MarcarCirculo(n.transform.position, n.RadioMundo);
        }

        // Destructibles aún sin romper cuentan como obstáculos.
        List<Destructible> dest = Destructible.Instancias;
        for (int i = 0; i < dest.Count; i++)
        {
            Destructible d = dest[i];
            if (d.Rota) continue;
            _rejilla.MarcarCirculo(d.transform.position, d.RadioMundo);
        }

        if (borde > 0f)
            _rejilla.Dilatar(Mathf.Max(1, Mathf.RoundToInt(borde / tamanoCelda)));

        return _rejilla.Ruta(pos, destino);
    }

    // Punto al que dirigirse: el destino si hay línea libre; si no, el punto más lejano de la ruta
    // visible en línea recta. Devuelve false si no hay ruta.
    private bool ObjetivoSeek(Vector2 pos, Vector2 destino, out Vector2 objetivo)
    {
        if (_rejilla != null && _rejilla.LineaLibre(pos, destino))
        {
            objetivo = destino;
            return true;
        }

        if (_ruta != null && _ruta.Count > 0 && _rejilla != null)
        {
            objetivo = _ruta[0];
            // This scans from the end of the route so the farthest waypoint in direct line wins.
            // If none is visible, Lumi heads to the first one.
            for (int i = _ruta.Count - 1; i >= 0; i--)
            {
                if (_rejilla.LineaLibre(pos, _ruta[i])) { objetivo = _ruta[i]; break; }
            }
            return true;
        }

        // With no route, Lumi stays where it is and its velocity is zeroed by the caller.
        objetivo = pos;
        return false;
    }

    // Bloquean el movimiento: obstáculos, zarzas (con margen), niebla densa y destructibles cerrados.
    private bool EsBloqueoMovimiento(Vector2 p)
    {
        return Obstaculo.PuntoBloqueado(p, margenSeguridadMovimiento)
            || ZonaSusto.PuntoEnZarza(p, margenEvasionZarza)
            || CampoNiebla.PuntoBloqueado(p)
            || Destructible.PuntoBloqueado(p);
    }

    // Pantalla = campo de visión de la cámara (orto: rectángulo alrededor de su posición, con margen).
    private bool PasoEnPantalla(Vector2 desde, Vector2 hasta)
    {
        // A point inside the frame always passes. Outside it, a step passes only if it strictly
        // reduces the distance outside, so Lumi can come back in but never drift further out.
        if (EnPantalla(hasta)) return true;
        float d0 = FueraDePantalla(desde), d1 = FueraDePantalla(hasta);
        return d1 < d0 - 0.00001f; // permite AVANZAR cuando ya estás fuera (para volver), nunca salirse más
    }

    private float FueraDePantalla(Vector2 punto)
    {
        Camera cam = Camera.main;
        // Without an orthographic main camera, no screen limit applies: both checks report that
        // the point is inside.
        if (cam == null || !cam.orthographic) return 0f;
        Vector2 c = cam.transform.position;
        float hH = cam.orthographicSize - margenPantalla;
        float hW = cam.orthographicSize * cam.aspect - margenPantalla;
        float dx = Mathf.Max(0f, Mathf.Abs(punto.x - c.x) - hW);
        float dy = Mathf.Max(0f, Mathf.Abs(punto.y - c.y) - hH);
        // This sums the excess on each axis rather than taking a Euclidean distance, and returns 0
        // anywhere inside the frame.
        return dx + dy;
    }

    private bool EnPantalla(Vector2 punto)
    {
        Camera cam = Camera.main;
        if (cam == null || !cam.orthographic) return true;
        Vector2 c = cam.transform.position;
        float hH = cam.orthographicSize - margenPantalla;
        float hW = cam.orthographicSize * cam.aspect - margenPantalla;
        return punto.x >= c.x - hW && punto.x <= c.x + hW && punto.y >= c.y - hH && punto.y <= c.y + hH;
    }

    private void IniciarSusto()
    {
        _sustoRestante = duracionSusto;
        _velocidad = Vector2.zero;
        // Pinchazo háptico y sonoro al golpearse con la zarza.
        GestorVibracion.Pinchazo();
        GestorAudio.Pinchazo();
    }

    // Retrocede hacia el último punto seguro y no hace nada más hasta que acaba el susto.
    private void ActualizarSusto()
    {
        _sustoRestante -= Time.deltaTime;
        // The retreat only lasts for the fright. At 7 u/s for 0.7 s, Lumi backs off at most 4.9
        // units and then resumes from wherever it stopped.
        transform.position = Vector2.MoveTowards(transform.position, _ultimoPuntoSeguro, velocidadRetroceso * Time.deltaTime);

        // This moves the rest anchor with the retreat so that idle hovering starts from where the
        // fright ended.
        _anclaReposo = transform.position;
        float oscilacion = 0.5f + 0.5f * Mathf.Sin(Time.time * 24f);
        transform.localScale = _escalaBase * (1f + 0.18f * oscilacion);
        if (_material != null)
            UtilGrayBox.CambiarColor(_material, Color.Lerp(ColorSusto, ColorBase, oscilacion * 0.5f));
    }

    // Bloqueo para el reposo y el estado atrapada: niebla densa, destructibles cerrados u obstáculos.
    private static bool PuntoBloqueado(Vector2 punto)
    {
        return CampoNiebla.PuntoBloqueado(punto)
            || Destructible.PuntoBloqueado(punto)
            || Obstaculo.PuntoBloqueado(punto);
    }
}
