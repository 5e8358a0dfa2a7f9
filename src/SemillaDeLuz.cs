using UnityEngine;

/// <summary>
/// SEMILLA de luz: el jugador la ilumina con la linterna mientras concentra → va cargándose →
/// al pasar el umbral prende y luce su llamita → atrae a los faroles dormidos que tiene cerca y,
/// tras arder un momento, les entrega su luz. Mientras arde quema a los bichos que toca.
///
/// REQUIERE un LightSensitive: es el sensor que dice si el haz la está iluminando.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class SemillaDeLuz : MonoBehaviour
{
    /// <summary>LAS instancias vivas en la escena.</summary>
    public static readonly System.Collections.Generic.List<SemillaDeLuz> Instancias = new System.Collections.Generic.List<SemillaDeLuz>();

    /// <summary>El puzzle cuyos cristales son los faroles que esta semilla prende.</summary>
    [Tooltip("Resolutor del puzzle (sus cristales son los faroles).")]
    public ConstelacionCristales constelacion;
    /// <summary>Halo visual de la semilla (hijo).</summary>
    [Tooltip("SpriteRenderer del brillo (hijo) — su alfa sigue a la luz restante.")]
    public SpriteRenderer brillo;

    /// <summary>Duración de la carga bajo el foco: lo que aguanta ENCENDIDA sin que la re-iluminen.</summary>
    [Tooltip("Segundos de luz que aguanta encendida sin re-iluminarla. (Nora, ago-31: se apagaba demasiado pronto — todo al doble: claros 28, placa 32, N50 14.)")]
    public float duracionLuz = 28f;
    /// <summary>Cuánto se carga por segundo mientras dura el foco.</summary>
    [Tooltip("Velocidad de recarga bajo el haz (segundos de luz por segundo).")]
    public float velocidadRecarga = 3f;
    /// <summary>Cómo de cerca tiene que estar de un CRISTAL para entregarle la luz (unidades).</summary>
    [Tooltip("Distancia a un farol para entregarle la luz.")]
    public float radioEntrega = 0.95f;
    /// <summary>Cómo de cerca le ATRAE un farol dormido.</summary>
    [Tooltip("Distancia a la que un farol dormido ATRAE a la semilla encendida (acople magnético: enseña que es de tocar).")]
    public float radioAtraccion = 2.2f;
    /// <summary>Fuerza de esa atracción.</summary>
    [Tooltip("Fuerza de la atracción del farol.")]
    public float fuerzaAtraccion = 2.5f;
    /// <summary>Cuánto crece el HALO visual mientras se carga (1 = no crece): que se hinche
    /// cuando va cargada hace que se lea de un vistazo cuál va encendida.</summary>
    [Tooltip("Cuánto CRECE el halo a plena luz (1 = no crece). Que se hinche al cargarse es lo que hace que se lea de un vistazo si la semilla va encendida.")]
    public float crecimientoBrillo = 1.55f;

    [Header("El momento de encenderse")]
    /// <summary>Multiplicador del destello del instante de encenderse: el halo y la luz dan un
    /// pop grande y vuelven a su valor en <see cref="duracionDestello"/> s.</summary>
    [Tooltip("Fogonazo del instante en que prende: multiplica halo y luz, y se apaga solo.")]
    public float destelloAlEncender = 2.4f;
    /// <summary>Lo que dura el fogonazo de encendido.</summary>
    [Tooltip("Segundos que dura el fogonazo.")]
    public float duracionDestello = 0.45f;
    /// <summary>Si la semilla ENCENDIDA ilumina de verdad (Light2D propia): es lo que hace
    /// que el encendido se note en el claro y no solo en el sprite.</summary>
    [Tooltip("La semilla encendida ALUMBRA de verdad (Light2D propia creada al vuelo). Es lo que hace que el encendido se note en el claro y no solo en el sprite.")]
    public bool alumbra = true;
    /// <summary>Intensidad de esa luz a plena carga.</summary>
    [Tooltip("Brillo de esa luz a plena carga.")]
    public float intensidadLuz = 1.15f;
    /// <summary>Alcance de esa luz (unidades).</summary>
    [Tooltip("Alcance de esa luz.")]
    public float radioLuz = 2.4f;
    /// <summary>Color del halo/brillo cargado.</summary>
    [Tooltip("Color del brillo encendida.")]
    public Color colorBrillo = new Color(1f, 0.88f, 0.55f, 0.85f);

    [Header("Llama de encendida")]
    /// <summary>La semilla ENCENDIDA luce una LLAMITA (las mismas lenguas de fuego que los anclajes):
    /// se ve de lejos que va prendida y, por su tamaño, cuánta luz le queda.
    /// Integrada en el objeto, no un componente aparte. 0 = sin llama.</summary>
    [Tooltip("La semilla encendida luce una LLAMITA (las mismas lenguas de fuego que los anclajes): se ve de lejos que va prendida y, por su tamaño, cuánta luz le queda. 0 = sin llama.")]
    public float tamanoLlama = 0.34f;
    /// <summary>Cuánto se ve la llamita (alfa de las lenguas + luz que da).</summary>
    [Tooltip("Cuánto se ve la llamita (alfa de las lenguas y luz que da). Nora, 1-dic: a 1 era demasiado fuerte.")]
    [Range(0f, 1f)]
    public float intensidadLlama = 0.3f;
    /// <summary>Multiplica el brillo de la semilla encendida: su luz propia Y su halo.</summary>
    [Tooltip("Multiplica el brillo de la semilla encendida: su luz propia y su halo (Nora, 1-dic: deslumbraba). Por código, igual en todos los niveles.")]
    [Range(0f, 1f)]
    public float brilloGeneral = 0.5f;
    /// <summary>Color de la base de la llamita.</summary>
    [Tooltip("Color de la base de la llamita.")]
    public Color colorLlamaBase = new Color(1f, 0.45f, 0.12f);
    /// <summary>Color de la punta de la llamita.</summary>
    [Tooltip("Color de la punta de la llamita.")]
    public Color colorLlamaPunta = new Color(1f, 0.92f, 0.5f);
    /// <summary>Segundos de luz que hay que acumular para PRENDER la semilla. Una
    /// vez prendida, sigue encendida hasta gastar toda la luz acumulada.</summary>
    [Tooltip("Segundos de luz que tiene que acumular para PRENDER (Nora, 3-dic: con solo rozarla con la linterna ya contaba como encendida y prendía los faroles sin verse encendida). Una vez prendida sigue encendida hasta gastar toda la luz.")]
    public float umbralEncendido = 1.5f;

    /// <summary>Segundos de luz que GASTA cada bicho que quema (0 = no gasta).</summary>
    [Tooltip("Segundos de luz que gasta cada bicho quemado (0 = no gasta).")]
    public float luzPorBicho = 2f;

    /// <summary>Holgura del contacto con el bicho, sumada a los radios de los dos (unidades).</summary>
    [Tooltip("Holgura del contacto con el bicho, sumada a los radios de los dos (unidades).")]
    public float holguraQuemado = 0.1f;

    float _radioPropio = -1f;   // radio propio de la semilla (mundo), en cuanto se sabe calcularlo

    /// <summary>Antorcha (N53): marca ESTA semilla como «la antorcha» del nivel para que el
    /// obelisco ponga su pista.</summary>
    [Header("Antorcha (N53)")]
    [Tooltip("ANTORCHA (Nora, 4-dic, N53): marca la semilla como 'la antorcha' del nivel para que el obelisco ponga su pista. Desde el 7-dic TODAS las semillas queman al bicho que toquen mientras arden (Nora: \"debe de quemarlos en todos los niveles\"), esté o no marcada.")]
    public bool quemaBichos;

    /// <summary>Mínimo de apretón del gatillo de concentrar: a medio apretar la semilla
    /// no se carga; a tope, sí.</summary>
    [Tooltip("Cuánto hay que apretar el gatillo de concentrar para que la semilla se cargue (0-1).")]
    [Range(0f, 1f)]
    public float concentracionMinima = 0.6f;

    /// <summary>¿Va encendida? Se queda así hasta gastar toda la luz acumulada.</summary>
    public bool Encendida => _encendida;

    bool _encendida;            // se queda encendida hasta gastar TODA la carga; recargar no la apaga
    float _tiempoArdiendo;      // segundos seguidos con la llama encendida (umbral de ardiendoParaEntregar)

    /// <summary>Segundos que debe llevar ARDIENDO (llamita encendida) antes de poder prender un
    /// cristal: si prendiera en el mismo instante que la semilla, parecería que lo ha encendido
    /// la linterna.</summary>
    [Tooltip("Segundos que tiene que llevar ARDIENDO (llamita visible) antes de poder prender un farol (Nora, 3-dic: el farol solo se enciende con la semilla ardiendo; si prende en el mismo instante que la semilla, parece que lo ha encendido la linterna).")]
    public float ardiendoParaEntregar = 0.6f;
    /// <summary>Lo que se ve de llama/halo/luz en cuanto ARDE (luego crece con la carga hasta 1).</summary>
    [Tooltip("Lo que se ve de llama, halo y luz en cuanto prende (luego crece con la carga hasta 1). Que se vea ARDIENDO desde el primer instante.")]
    [Range(0f, 1f)]
    public float verArdiendoMinimo = 0.75f;

    LightSensitive _sensor;     // dice si el haz la ilumina
    Rigidbody2D _rb;
    /// <summary>
    /// Seconds of light, kept between 0 and duracionLuz.
    /// </summary>
    float _luz;
    /// <summary>
    /// Last frame's state, used to catch the instant of lighting.
    /// </summary>
    bool _estabaEncendida;
    float _destello;            // ≥0; decae en Update
    Vector3 _escalaBrillo;
    UnityEngine.Rendering.Universal.Light2D _luzPropia;  // la luz de la semilla (creada al vuelo)

    void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        _rb = GetComponent<Rigidbody2D>();
        // Must run after _rb is fetched: freezing rotation and adding CogibleConViento both depend
        // on it.
        PasarACirculo();
    }

    /// <summary>
    /// Los faroles no se activan con la linterna: a su LightSensitive se le pone un tiempo de
    /// activación inalcanzable, así que solo los prende la semilla.
    /// </summary>
    void Start()
    {
        if (constelacion == null || constelacion.cristales == null) return;
        foreach (var c in constelacion.cristales)
        {
            if (c == null) continue;
            var ls = c.GetComponent<LightSensitive>();
            // A huge activation time means the lanterns' own sensors never light them from the
            // flashlight, so only IntentarActivar from this seed does. It runs once in Start, so
            // lanterns added to the constellation later keep their own time.
            if (ls != null) ls.tiempoActivacion = 1e9f;
        }
    }

    /// <summary>
    /// Cambia la hitbox rectangular por un círculo (mismo offset, material y modo trigger),
    /// congela la rotación, amplía el radio de viento de la hoja, limita el fogonazo de
    /// encendido y, si falta, le añade su CogibleConViento.
    /// </summary>
    void PasarACirculo()
    {
        var bc = GetComponent<BoxCollider2D>();          // hitbox rectangular
        // Only swaps when there is no circle yet. Destroy is deferred, so both colliders exist
        // until the end of the frame.
        if (bc != null && GetComponent<CircleCollider2D>() == null)
        {
            var c = gameObject.AddComponent<CircleCollider2D>();
            c.offset = bc.offset;
            c.sharedMaterial = bc.sharedMaterial;
            c.isTrigger = bc.isTrigger;
            // The same 0.36 is used as the fallback radius in QuemarBichosQueToca.
            c.radius = 0.36f;
            Destroy(bc);
        }

        if (_rb != null) _rb.freezeRotation = true;

        var hv = GetComponent<HojaViento>();
        // Max only ever raises the wind radius, never lowers it.
        if (hv != null) hv.radioViento = Mathf.Max(hv.radioViento, 0.85f);

        // Encendido calmo: el fogonazo era excesivo y la semilla «explotaba» al encenderse.
        destelloAlEncender = Mathf.Min(destelloAlEncender, 1.5f);

        // CogibleConViento is added only when a Rigidbody2D is present.
        if (GetComponent<CogibleConViento>() == null && _rb != null) gameObject.AddComponent<CogibleConViento>();
    }

    /// <summary>Crea la luz propia de la semilla cuando arranca a iluminar.</summary>
    void CrearLuzPropia()
    {
        if (!alumbra || _luzPropia != null) return;
        var go = new GameObject("LuzSemilla");
        go.transform.SetParent(transform, false);
        _luzPropia = go.AddComponent<UnityEngine.Rendering.Universal.Light2D>();
        _luzPropia.shadowsEnabled = false;
        _luzPropia.lightType = UnityEngine.Rendering.Universal.Light2D.LightType.Point;
        _luzPropia.color = new Color(1f, 0.88f, 0.6f);
        _luzPropia.pointLightOuterRadius = radioLuz;
        _luzPropia.pointLightInnerRadius = 0.15f;
        _luzPropia.intensity = 0f;
        _luzPropia.falloffIntensity = 0.6f;
    }

    /// <summary>
    /// Instancias holds only enabled seeds.
    /// </summary>
    void OnEnable() { Instancias.Add(this); }
    void OnDisable() { Instancias.Remove(this); }

    // ----- La llamita de encendida -----
    Transform _llama;                 // hijo de la semilla
    SpriteRenderer[] _lenguas;        // 3 lenguas de fuego (sprite de LlamaAnclaje.CrearSpriteRadial)
    Vector3[] _baseLenguas;
    UnityEngine.Rendering.Universal.Light2D _luzLlama;

    /// <summary>Arma la llamita una vez (hija de la semilla). Sus lenguas se animan en AnimarLlama.</summary>
    void CrearLlama()
    {
        if (tamanoLlama <= 0f || _llama != null) return;
        // ¿Viene ya del prefab (hijo «Llama» con sus 3 lenguas y su luz)? Se conectan por nombre;
        // si no, se crean por código.
        var llamaExistente = transform.Find("Llama");
        // Prefab children are reused by exact name ("Llama", "Lengua0"–"Lengua2", "LuzLlama"); any
        // other name makes the code build new ones.
        _llama = llamaExistente != null ? llamaExistente : new GameObject("Llama").transform;
        if (llamaExistente == null) _llama.SetParent(transform, false);
        _llama.localPosition = Vector3.zero;
        _lenguas = new SpriteRenderer[3];
        _baseLenguas = new Vector3[3];
        var spriteLengua = LlamaAnclaje.CrearSpriteRadial();   // mismas lenguas, más pequeñas (tamanoLlama)
        for (int i = 0; i < 3; i++)
        {
            string nombre = "Lengua" + i;
            var hijo = _llama.Find(nombre);
            var go = hijo != null ? hijo.gameObject : new GameObject(nombre, typeof(SpriteRenderer));
            if (hijo == null) go.transform.SetParent(_llama, false);
            var sr = go.GetComponent<SpriteRenderer>(); sr.sprite = spriteLengua; sr.sortingOrder = 60;
            // Tongues are spaced 0.1 × tamanoLlama apart: with 0.34 they sit at -0.034, 0 and
            // 0.034.
            go.transform.localPosition = new Vector3((i - 1) * 0.1f * tamanoLlama, 0f, 0f);
            _baseLenguas[i] = go.transform.localPosition;
            _lenguas[i] = sr;
        }
        var luzHijo = _llama.Find("LuzLlama");
        var luzGo = luzHijo != null ? luzHijo.gameObject : new GameObject("LuzLlama");
        if (luzHijo == null) luzGo.transform.SetParent(_llama, false);
        _luzLlama = luzGo.GetComponent<UnityEngine.Rendering.Universal.Light2D>();
        if (_luzLlama == null) _luzLlama = luzGo.AddComponent<UnityEngine.Rendering.Universal.Light2D>();
        _luzLlama.shadowsEnabled = false;
        _luzLlama.lightType = UnityEngine.Rendering.Universal.Light2D.LightType.Point;
        _luzLlama.color = colorLlamaBase;
        _luzLlama.pointLightInnerRadius = 0f;
        _luzLlama.pointLightOuterRadius = tamanoLlama * 1.6f;
        _luzLlama.intensity = 0f;
        _llama.gameObject.SetActive(false);                 // se enciende al arder
    }

    /// <summary>Pone las lenguas y la luz de la llamita según lo ENCENDIDA que está (0-1) y el golpe del destello.</summary>
    void AnimarLlama(float t, float golpe)
    {
        if (tamanoLlama <= 0f) return;
        if (_llama == null) CrearLlama();
        bool ard = t > 0.02f;
        if (_llama.gameObject.activeSelf != ard) _llama.gameObject.SetActive(ard);
        if (!ard) return;
        float ahora = Time.time;
        for (int i = 0; i < _lenguas.Length; i++)
        {
            var sr = _lenguas[i];
            float fase = i * 1.7f;
            // Flicker ranges 0.4–1.0. Each tongue has its own speed (11, 14, 17) and phase.
            float viva = 0.7f + 0.3f * Mathf.Sin(ahora * (11f + i * 3f) + fase); // parpadeo de fuego
            // At t = 1 with no flicker or flash, height is 0.34 × 1.4 ≈ 0.48, and the y scale
            // becomes 0.81.
            float alto = tamanoLlama * (0.7f + 0.7f * t) * viva * golpe;       // crece con la carga
            float ancho = tamanoLlama * (0.45f + 0.25f * t) * (0.9f + 0.1f * Mathf.Sin(ahora * 14f + fase));
            sr.transform.localScale = new Vector3(ancho, alto * 1.7f, 1f);
            float ondula = Mathf.Sin(ahora * 8f + fase) * 0.03f * tamanoLlama;
            sr.transform.localPosition = _baseLenguas[i] + new Vector3(ondula, alto * 0.85f, 0f);
            var c = Color.Lerp(colorLlamaBase, colorLlamaPunta, Mathf.Clamp01(0.25f + 0.6f * t));
            // Alpha never exceeds intensidadLlama, so it reaches at most 0.3 by default.
            c.a = Mathf.Clamp01(t) * viva * intensidadLlama;   // intensidadLlama: la llamita se ve, no domina
            sr.color = c;
        }
        if (_luzLlama != null)
        {
            float tem = 0.8f + 0.2f * Mathf.Sin(ahora * 19f);     // la luz de la llama también parpadea
            _luzLlama.color = Color.Lerp(colorLlamaBase, colorLlamaPunta, 0.3f);
            // Peaks at 0.55 × 0.3 = 0.165 at full charge, with no flash.
            _luzLlama.intensity = 0.55f * intensidadLlama * t * tem * golpe;
            _luzLlama.pointLightOuterRadius = tamanoLlama * (1.2f + 0.8f * t);
        }
    }

    void FixedUpdate()
    {
        if (!Encendida || _rb == null || constelacion == null || constelacion.cristales == null) return;
        // Magnetismo: los faroles DORMIDOS cercanos atraen a la semilla ENCENDIDA, así se ve
        // de un vistazo "están llamándome".
        foreach (var c in constelacion.cristales)
        {
            if (c == null || c.Estado != EstadoCristal.Dormido) continue;
            Vector2 d = (Vector2)c.transform.position - _rb.position;
            float dist = d.magnitude;
            // Distances under 0.01 are skipped so d / dist never divides by almost zero.
            if (dist > radioAtraccion || dist < 0.01f) continue;
            _rb.WakeUp();
            // The pull weakens with distance: 2.5 right next to a lantern, and 2.5 × 0.5 = 1.25 at
            // radioAtraccion.
            _rb.AddForce(d / dist * fuerzaAtraccion * (1f - dist / radioAtraccion * 0.5f));
        }
    }

    /// <summary>¿Hay mando y se aprieta el gatillo de concentrar al menos <see cref="concentracionMinima"/>?</summary>
    bool HazConcentrado()
    {
        // With no controller the seed can never charge.
        var mando = EntradaJoyCon.Instancia;
        return mando != null && mando.Concentracion >= concentracionMinima;
    }

    void Update()
    {
        // Se carga si el haz la ilumina y se está concentrando; si no, va gastando luz.
        if (_sensor.IluminadoAhora && HazConcentrado()) _luz = Mathf.Min(duracionLuz, _luz + velocidadRecarga * Time.deltaTime);
        else _luz = Mathf.Max(0f, _luz - Time.deltaTime);

        // Hysteresis: it lights at umbralEncendido but only goes out near zero, so recharging
        // never switches it off. With velocidadRecarga 3 it lights after 0.5 s under the beam; a
        // full 28 s charge drains at 1 per second and lasts 28 s.
        if (!_encendida && _luz >= umbralEncendido) _encendida = true;          // con umbral: un parpadeo no la prende
        else if (_encendida && _luz <= 0.05f) _encendida = false;                // ya se apagó del todo

        // Resets to 0 whenever the seed is out, so the burn and delivery delays count from each
        // new ignition.
        _tiempoArdiendo = _encendida ? _tiempoArdiendo + Time.deltaTime : 0f;   // cuánto lleva ardiendo (para entregar luz)

        // Con poca luz todavía se ve encendida (al menos verArdiendoMinimo).
        float t = _encendida ? Mathf.Lerp(verArdiendoMinimo, 1f, _luz / Mathf.Max(0.01f, duracionLuz)) : 0f;

        // Momento de encenderse: un fogonazo breve (halo + luz propia) para que se vea de un vistazo
        // que se ha encendido.
        if (Encendida && !_estabaEncendida)
        {
            _destello = 1f;               // pop al instante de encender
            GestorAudio.Chispa();
            GestorVibracion.Cristal();
        }
        _estabaEncendida = Encendida;
        // The flash falls linearly from 1 to 0 over duracionDestello. The 0.05 floor keeps a zero
        // or negative duration from dividing by zero.
        _destello = Mathf.Max(0f, _destello - Time.deltaTime / Mathf.Max(0.05f, duracionDestello));
        // Goes from destelloAlEncender (at most 1.5 after Awake) down to 1. Halfway through the
        // flash, d = 1 + 0.5 × 0.5 = 1.25.
        float d = 1f + (destelloAlEncender - 1f) * _destello;   // multiplicador del fogonazo

        // Se HINCHA cargada (el halo crece) — que se lea de un vistazo cuál va encendida,
        // con un pulso suave; brilloGeneral la atenúa.
        if (brillo != null)
        {
            Color c = colorBrillo;
            // The square root keeps the halo strong early. When lit, t ≥ 0.75, so sqrt ≥ 0.87, and
            // the alpha is about 0.85 × 0.87 × 0.5 ≈ 0.37 at the pulse peak. The clamp is there
            // because d can push it past 1.
            c.a *= Mathf.Sqrt(t) * (0.85f + 0.15f * Mathf.Sin(Time.time * 6f)) * d * brilloGeneral;
            c.a = Mathf.Clamp01(c.a);
            brillo.color = c;
            if (_escalaBrillo == Vector3.zero) _escalaBrillo = brillo.transform.localScale;
            // At full charge the halo is 1.55 × its base scale, with a ±6% pulse, then multiplied
            // by the flash.
            float crece = Mathf.Lerp(1f, crecimientoBrillo, Mathf.Sqrt(t)) * (1f + 0.06f * Mathf.Sin(Time.time * 6f) * t) * d;
            brillo.transform.localScale = _escalaBrillo * crece;
            // t is 0 when out and at least verArdiendoMinimo when lit, so 0.02 only separates out
            // from lit.
            bool brilloVisible = t > 0.02f;
            if (brillo.enabled != brilloVisible) brillo.enabled = brilloVisible;
        }

        // La luz de la semilla: crece y se enciende con la carga (Light2D propia, creada al vuelo).
        if (alumbra)
        {
            if (_luzPropia == null) CrearLuzPropia();
            if (_luzPropia != null)
            {
                // Raíz cuadrada de la carga; el destello del fogonazo MULTIPLICA la luz al prenderse.
                _luzPropia.intensity = intensidadLuz * brilloGeneral * Mathf.Sqrt(t) * d;
                // The reach grows from 75% to 100% of radioLuz with charge. The flash only
                // enlarges it when d exceeds about 1.18.
                _luzPropia.pointLightOuterRadius = radioLuz * (0.75f + 0.25f * t) * Mathf.Max(1f, d * 0.85f);
                bool lv = t > 0.02f;
                if (_luzPropia.enabled != lv) _luzPropia.enabled = lv;
            }
        }

        // Called every frame, even when out, so the flame gets hidden again.
        AnimarLlama(t, d);   // llamita de encendida: lenguas + luz (con el golpe del destello)
        // QUEMAR BICHOS: mientras la semilla ARDE (al menos ~0'15 s de llama), cualquier bicho que
        // toque su cuerpo se quema. Cada bicho quemado le resta luz a la semilla.
        if (Encendida && _tiempoArdiendo >= 0.15f) QuemarBichosQueToca();

        // Delivery waits ardiendoParaEntregar (0.6 s), which is longer than the 0.15 s before it
        // can burn pests.
        if (!Encendida || _tiempoArdiendo < ardiendoParaEntregar) return;   // no da luz hasta llevar un rato ARDIENDO (así se ve que la encendió ella)
        if (constelacion == null || constelacion.cristales == null) return;
        // Entrega de la luz: al farol que tenga delante y siga dormido.
        foreach (var c in constelacion.cristales)
        {
            if (c == null || c.Estado != EstadoCristal.Dormido) continue;
            // Every sleeping lantern in range gets IntentarActivar, and its velocity is cut to
            // 20%, every frame while it stays Dormido.
            if (Vector2.Distance(c.transform.position, transform.position) <= radioEntrega)
            {
                Debug.Log($"[Lumi] {name} (ardiendo {_tiempoArdiendo:0.0} s, luz {_luz:0.0}) prende {c.name}");
                constelacion.IntentarActivar(c);
                // Se queda quieta ante el que ilumina (se deja, no se mete dentro).
                if (_rb != null) _rb.linearVelocity *= 0.2f;
            }
        }
    }

    /// <summary>Quema a CUALQUIER bicho que ahora mismo se esté solapando con su cuerpo (más la
    /// holgura). Cada quemado le resta calor (luz) a la semilla.</summary>
    void QuemarBichosQueToca()
    {
        // A negative value means not yet computed. The radius is cached on the first burn and uses
        // the larger absolute axis of lossyScale, so later scale changes are ignored. A radius of
        // 0.36 at scale (2, 1.5) gives 0.72.
        if (_radioPropio < 0f)
        {
            var col = GetComponent<CircleCollider2D>();
            float k = Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));
            _radioPropio = col != null ? col.radius * k : 0.36f * k;
        }
        var bichos = BichoEstorbo.Instancias;
        Vector2 centro = transform.position;
        // Walks backwards, so an entry removed at the current index during Arder doesn't make the
        // loop skip the next one.
        for (int i = bichos.Count - 1; i >= 0; i--)
        {
            var bicho = bichos[i];
            // Pests already burning are skipped, so each one costs light only once.
            if (bicho == null || !bicho.isActiveAndEnabled || bicho.Ardiendo) continue;
            if (!bicho.loQuemanLosCristales) continue;               // a este bicho no lo quema la semilla
            // Touching means the pest's body is within this seed's radius plus holguraQuemado.
            if (bicho.DistanciaAlCuerpo(centro) > _radioPropio + holguraQuemado) continue;   // no se toca
            bicho.Arder();
            // The floor of 0.1 sits above the 0.05 switch-off level, so burning a pest never puts
            // the seed out by itself. With luz 1.0 and luzPorBicho 2, luz drops to 0.1 and the
            // seed keeps burning about 0.05 s more.
            _luz = Mathf.Max(0.1f, _luz - luzPorBicho);              // quemar consume «calor» de la semilla
        }
    }
}
