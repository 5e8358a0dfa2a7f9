using UnityEngine;

/// <summary>
/// Coordinador de los modos de viento:
/// - Puff: aplica fuerza de disolución a los campos de niebla cercanos al cursor de viento.
/// - Sustain: aplica drenaje continuado mientras se mantiene el botón.
/// - Brisa: drenaje suave a la niebla muy cerca del cursor.
/// Escucha a EntradaJoyCon por eventos.
/// </summary>
public class SistemaViento : MonoBehaviour
{
    public static SistemaViento Instancia { get; private set; }

    [Tooltip("Reducción de densidad que aplica cada puff a los campos de niebla cercanos.")]
    public float fuerzaPuff = 0.7f;

    [Tooltip("Densidad drenada por segundo en los campos cercanos durante el sustain.")]
    public float drenajeSustain = 1.6f;

    [Tooltip("Radio de acción del viento alrededor de su cursor, en unidades de mundo.")]
    public float radioAccion = 2.5f;

    /// <summary>true si el viento está sosteniéndose ahora mismo (consultable por otros sistemas).</summary>
    public bool SustainActivo { get; private set; }

    /// <summary>
    /// Posición en mundo del cursor de viento: el puff, el sustain y la brisa actúan alrededor de
    /// aquí. Se calcula cada frame a partir del apuntado de EntradaJoyCon.
    /// </summary>
    public Vector2 PosicionViento { get; private set; }

    /// <summary>
    /// The last Awake wins; OnDestroy only clears the instance if it is still this one.
    /// </summary>
    void Awake() { Instancia = this; }

    void Start()
    {
        // Prepara el punto inicial del apuntado en la posición de este objeto.
        EntradaJoyCon e = EntradaJoyCon.Instancia;
        if (e != null) e.EstablecerApuntadoVientoInicial(transform.position);
    }

    void OnDestroy()
    {
        if (Instancia == this) Instancia = null;
        if (_suscrito && EntradaJoyCon.Instancia != null)
            EntradaJoyCon.Instancia.AlPuff -= AlPuff;
    }

    void Update()
    {
        EntradaJoyCon entrada = EntradaJoyCon.Instancia;
        if (entrada == null) return;
        // While paused the cursor does not move and no brisa, sustain or grab is applied.
        if (Time.timeScale == 0f) return;

        // Se suscribe la primera vez que la entrada está lista.
        if (!_suscrito)
        {
            // Subscribed here rather than in Awake so it waits until the input exists; the flag
            // prevents a double subscription and tells OnDestroy whether to unsubscribe.
            entrada.AlPuff += AlPuff;
            _suscrito = true;
        }

        // Posición del cursor de viento: EntradaJoyCon da el apuntado normalizado; lo pasamos
        // a unidades de mundo.
        Camera cam = Camera.main;
        // Without a main camera the previous cursor position is kept.
        if (cam != null)
        {
            Vector2 p = entrada.ApuntadoViento;                       // normalizado, -1..1
            // Maps -1..1 to viewport 0..1, e.g. (0,0) is the screen centre. A z of minus the
            // camera's z, e.g. 10 for a camera at -10, places the point on the z = 0 plane.
            Vector3 viewport = new Vector3((p.x + 1f) * 0.5f, (p.y + 1f) * 0.5f, -cam.transform.position.z);
            Vector3 world = cam.ViewportToWorldPoint(viewport);
            PosicionViento = new Vector2(world.x, world.y);
        }

        // Runs before brisa and sustain, using this frame's cursor.
        ActualizarAgarre(entrada.Agarre);

        // Brisa suave: solo a la niebla muy CERCA del cursor y con poco efecto.
        if (entrada.Brisa > 0.01f)
        {
            // Scales with how far the trigger is pressed, e.g. 1.0 × 0.5 × 0.016 s = 0.008 per
            // frame.
            float drenajeBrisaFinal = drenajeBrisa * entrada.Brisa * Time.deltaTime;
            var niebla = CirculoNiebla.Instancias;
            for (int n = 0; n < niebla.Count; n++)
                if (Vector2.Distance(PosicionViento, niebla[n].transform.position) <= radioBrisa)
                    niebla[n].RecibirSustain(drenajeBrisaFinal);
            AplicarVientoAHojas(h => h.RecibirBrisa(PosicionViento, entrada.Brisa));
            // Vibración suave continua y MUY bajita mientras la brisa está activa; pulsa levemente con el tiempo.
            float pulso = 0.8f + 0.2f * Mathf.Sin(Time.time * 7f);
            GestorVibracion.VibracionContinua(0.14f * entrada.Brisa * pulso, 0f);
            GestorAudio.VientoContinuo(0.45f * entrada.Brisa);   // mucho más baja que el sustain
        }

        SustainActivo = entrada.SustainActivo;
        if (SustainActivo)
        {
            Direccion = entrada.DireccionViento;
            float drenaje = drenajeSustain * Time.deltaTime;
            AplicarVientoCercano(circulo => circulo.RecibirSustain(drenaje));
            AplicarVientoADestructibles(d => d.RecibirSustain(d.danoSustainPorSegundo * Time.deltaTime));
            AplicarVientoAHojas(h => h.RecibirSustain(PosicionViento));
            // This runs after the brisa block, so when both are active the sustain values are the
            // last sent this frame.
            GestorVibracion.VibracionContinua(0.22f, 0.025f);
            GestorAudio.VientoContinuo(1f);
        }
    }

    /// <summary>
    /// Lo que el viento tiene cogido ahora mismo.
    /// </summary>
    CogibleConViento _cogido;

    /// <summary>Lo que el viento tiene cogido (null si nada).</summary>
    public CogibleConViento Cogido => _cogido;

    /// <summary>Con el agarre pulsado coge el cogible más cercano y lo hace seguir al cursor; al soltar
    /// el agarre (o si el cogible se desactiva) lo suelta.</summary>
    void ActualizarAgarre(bool agarre)
    {
        if (_cogido != null && (!agarre || !_cogido.isActiveAndEnabled)) { _cogido.Soltar(); _cogido = null; }

        if (!agarre) return;
        if (_cogido == null)
        {
            // A new object is looked up only when nothing is held, so a held object is kept even
            // if another gets closer.
            _cogido = CogibleConViento.MasCercano(PosicionViento);
            if (_cogido != null) { _cogido.Coger(PosicionViento); GestorAudio.DestelloPista(); GestorVibracion.Cristal(); }
        }
        if (_cogido != null) _cogido.Seguir(PosicionViento);
    }

    private void AlPuff(float direccion)
    {
        Direccion = direccion;
        AplicarVientoCercano(circulo => circulo.RecibirPuff(fuerzaPuff));
        AplicarVientoADestructibles(d => d.RecibirPuff());
        AplicarVientoAHojas(h => h.RecibirPuff(PosicionViento));
        GestorVibracion.Puff();
        GestorAudio.Puff();
    }

    // Hojas del suelo: las que tienen el centro dentro del radio de acción más su propio radio.
    private void AplicarVientoAHojas(System.Action<HojaViento> efecto)
    {
        var hojas = HojaViento.Instancias;
        // Walked backwards so an effect that removes the current entry from the list does not skip
        // the next one.
        for (int i = hojas.Count - 1; i >= 0; i--)
            if (Vector2.Distance(PosicionViento, hojas[i].transform.position) <= radioAccion + hojas[i].radioViento)
                efecto(hojas[i]);
    }

    private void AplicarVientoADestructibles(System.Action<Destructible> efecto)
    {
        var destructibles = Destructible.Instancias;
        for (int i = destructibles.Count - 1; i >= 0; i--)
            if (Vector2.Distance(PosicionViento, destructibles[i].transform.position)
                <= radioAccion + destructibles[i].RadioMundo * 0.5f)   // la mitad de su radio cuenta como alcance extra
                efecto(destructibles[i]);
    }

    private void AplicarVientoCercano(System.Action<CirculoNiebla> efecto)
    {
        // Banco de niebla por el registro de instancias.
        var niebla = CirculoNiebla.Instancias;
        for (int n = 0; n < niebla.Count; n++)
            if (Vector2.Distance(PosicionViento, niebla[n].transform.position) <= radioAccion)
                efecto(niebla[n]);
    }

    /// <summary>
    /// Stays 1 until the first puff or sustain sets it.
    /// </summary>
    public float Direccion { get; private set; } = 1f;

    private bool _suscrito;

    [Header("Brisa suave (gatillo derecho; Ctrl izq. con teclado; o gesto suave con giroscopio)")]
    [Tooltip("Densidad drenada por segundo a la niebla que toca el cursor mientras se mantiene el botón de brisa.")]
    public float drenajeBrisa = 1.0f;
    [Tooltip("Radio de la brisa (menor que el radio de acción del puff/sustain).")]
    public float radioBrisa = 1.0f;
}
