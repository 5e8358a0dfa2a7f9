using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Flor hija: una flor pequeña escondida en un rincón del nivel.
/// Cerrada parece una gota lavanda dormida; <b>se abre cuando Lumi se queda un rato a su lado</b>.
/// <para>
/// Mientras se carga, un anillo muestra cuánto falta; al abrirse suena una nota y salta un destello.
/// </para>
/// <para>
/// La flor hogar compara lo abierto con <see cref="Cuantas"/>, así que en los niveles que reutilizan
/// la flor madre sin flores hijas su luz se enciende en la primera visita, como hasta ahora.
/// </para>
/// </summary>
public class FlorHija : MonoBehaviour
{
    public const bool SoloConLumi = true;

    /// <summary>
    /// Shared by every flower in the loaded scenes. A flower adds itself in Awake and removes
    /// itself in OnDestroy, so the counters below only see live flowers.
    /// </summary>
    public static readonly System.Collections.Generic.List<FlorHija> Instancias
        = new System.Collections.Generic.List<FlorHija>();

    [Header("Despertar")]
    [Tooltip("Distancia de LUMI a la que el capullo se abre. Es lo que se VE: el capullo ocupa media unidad, así que con poco más basta.")]
    public float radioDespertar = 0.85f;

    [Tooltip("Segundos que Lumi tiene que estar posada encima para que se abra (Quararel, 1-dic: con la barra circular se ve cuánto falta). Si se aparta, la carga baja.")]
    public float tiempoDespertar = 0.9f;

    [Tooltip("Grado pentatónico (0..4) de la nota que suena al abrirse. El generador las numera en orden para que abrirlas todas dibuje un arpegio.")]
    public int gradoNota;

    [Tooltip("Desmárcalo y la flor es puro adorno: no hace falta abrirla para que la flor madre resplandezca.")]
    public bool cuentaParaElNivel = true;

    [Tooltip("FLOR LEJANA: se dibuja pequeña porque está al FONDO del claro, donde Lumi no llega. No se abre llevándola: se abre sosteniéndole encima el haz CONCENTRADO de la linterna, como las flores distantes del Nivel 3. Marcar la casilla la encoge en el editor; desmarcarla le devuelve el tamaño normal.")]
    public bool lejana;

    [Tooltip("Holgura de apuntado de la LEJANA, en unidades de mundo: el haz concentrado la carga con tocar este círculo, sin tener que clavar el centro (Quararel, ago-31: apuntar exigía demasiada puntería).")]
    public float holguraApuntado = 0.5f;

    /// <summary>
    /// FLOR LEJANA: ¿se abre con el haz CONCENTRADO de la linterna en vez de con Lumi cerca?
    /// Ahora mismo está desactivado: todas las flores se abren con Lumi cerca.
    /// </summary>
    public bool SeAbreConElHaz => lejana && false;

    private float _bajoLuz;
    private float _escala;
    private float _faseHalo;

    [Header("Piezas (las rellena el generador)")]
    [Tooltip("El sprite de los pétalos.")]
    public SpriteRenderer visual;
    [Tooltip("Halo que late mientras el capullo está cerrado, para que se vea de lejos.")]
    public SpriteRenderer halo;
    [Tooltip("Luz 2D de la flor: apagada mientras duerme, cálida al abrirse.")]
    public Light2D luz;
    [Tooltip("Halo radial para el fogonazo al abrirse. OJO: Glow.png NO está en una carpeta Resources, " +
             "así que no vale cargarlo por Resources.Load — lo deja puesto el generador y por eso está serializado aquí.")]
    public Sprite spriteDestello;

    [Header("Punto de la lejana")]
    [Tooltip("El PUNTO AMARILLO del centro que distingue a la flor LEJANA de la cercana (Quararel, 1-sep). Se crea solo (hijo 'PuntoLejano' con el Glow) y se apaga al abrirse la flor.")]
    public SpriteRenderer puntoLejano;
    public Color colorPunto = new Color(1f, 0.92f, 0.35f, 1f);
    [Tooltip("Tamaño del punto, en unidades de mundo (diámetro aparente).")]
    public float diametroPunto = 0.16f;

    public const float EscalaLejanaCerrada = 0.32f;
    public const float EscalaLejanaAbierta = 0.42f;

    [Header("Aspecto")]
    public float escalaCerrada = 0.45f;
    public float escalaAbierta = 0.62f;
    public Color colorCerrada = new Color(0.55f, 0.46f, 0.78f); // lavanda dormida
    public Color colorAbierta = new Color(1f, 0.78f, 0.92f);    // rosa encendido, como la flor hogar
    public float intensidadLuzAbierta = 0.9f;

    const float LuzCerrada = 0.35f;        // la luz se ENCIENDE al abrirse, no se desvanece: una flor apagada en un cuento mágico es una flor muerta
    const float HaloCerradoBase = 0.3f;
    const float HaloCerradoLatido = 0.12f;
    const float AclaradoCerrada = 0.3f;
    const float PetalosBajoLuz = 0.55f;
    const float HaloBajoLuz = 0.25f;
    const float PuntoBajoLuz = 0.5f;
    const float LuzPropiaBajoLuz = 0.3f;
    const float FactorLuzAbierta = 0.5f;
    const float HaloAbierto = 0.3f;

    private ComportamientoLumi _lumi;
    private LightSensitive _sensor;
    private AnilloDeCarga _anillo;
    private float _cargaCerca;

    public bool Abierta { get; private set; }

    /// <summary>Las que cuentan para iluminar la flor madre en este nivel.</summary>
    public static int Cuantas
    {
        // Destroyed flowers compare equal to null under Unity's == and are skipped. Decorative
        // flowers (cuentaParaElNivel off) never count.
        get
        {
            int n = 0;
            for (int i = 0; i < Instancias.Count; i++)
                if (Instancias[i] != null && Instancias[i].cuentaParaElNivel) n++;
            return n;
        }
    }

    public static int Abiertas
    {
        get
        {
            int n = 0;
            for (int i = 0; i < Instancias.Count; i++)
                if (Instancias[i] != null && Instancias[i].cuentaParaElNivel && Instancias[i].Abierta) n++;
            return n;
        }
    }

    /// <summary>¿Están todas las que cuentan abiertas? Con ninguna que cuente, la puerta queda libre.</summary>
    public static bool TodasAbiertas => Abiertas >= Cuantas;

    // Sube el Halo, el Visual y el PuntoLejano por encima de las zarzas: con los órdenes
    // por defecto quedarían medio tapados.
    void PonerDelanteDeLasZarzas()
    {
        foreach (var sr in GetComponentsInChildren<SpriteRenderer>(true))
        {
            // Each order is raised only if it still holds the exact default. Orders set by hand
            // are kept, and a second pass changes nothing because 7, 8 and 9 no longer match.
            if (sr.name == "Halo" && sr.sortingOrder == 5) sr.sortingOrder = 7;
            else if (sr.name == "Visual" && sr.sortingOrder == 6) sr.sortingOrder = 8;
            else if (sr.name == "PuntoLejano" && sr.sortingOrder == 7) sr.sortingOrder = 9;
        }
    }

    void Awake()
    {
        // The guard keeps a flower from appearing twice, which would inflate Cuantas and Abiertas.
        if (!Instancias.Contains(this)) Instancias.Add(this);
        _escala = escalaCerrada;
        PonerDelanteDeLasZarzas();
        // Cada flor late a su aire: todas al unísono parecía un adorno de escenario.
        _faseHalo = Random.Range(0f, Mathf.PI * 2f);
        if (lejana && Application.isPlaying)
        {
            escalaCerrada = 0.45f;
            escalaAbierta = 0.62f;
            _escala = escalaCerrada;
        }

        if (SeAbreConElHaz)
        {
            _sensor = GetComponent<LightSensitive>();
            if (_sensor == null) _sensor = gameObject.AddComponent<LightSensitive>();
            _sensor.tiempoActivacion = 1.1f;
            _sensor.velocidadDecaimiento = 1.5f;
            _sensor.permanente = true;
            _sensor.intensidadMinima = 0.8f;      // que pida un pulso decidido, no un brillo de paso
            _sensor.radioObjeto = holguraApuntado;
        }

        // Outside play mode no ring is built, which is why every later use of _anillo checks for
        // null. Radius example: radioDespertar 0.85 × 0.65 = 0.55, above the 0.45 floor.
        if (Application.isPlaying)
            _anillo = AnilloDeCarga.Crear(
                transform,
                SeAbreConElHaz ? Mathf.Max(EscalaLejanaCerrada, holguraApuntado * 0.75f) : Mathf.Max(0.45f, radioDespertar * 0.65f),
                colorAbierta);
        if (_anillo != null) _anillo.PorDelanteDe(visual);

        AsegurarPuntoLejano();
        // Paints the closed look at once, so the first frame never shows the prefab colours.
        Pintar(0f);
    }

    /// <summary>
    /// Crea (o recolorea) el PUNTO AMARILLO del centro de la flor lejana. Se hace HIJO de la flor
    /// para que herede sus escalas y, al abrirse, desaparezca con ella. La flor cercana lo tiene apagado.
    /// </summary>
    public void AsegurarPuntoLejano()
    {
        var hijo = transform.Find("PuntoLejano");
        // Flowers that don't open with the beam hide any existing PuntoLejano child and stop here.
        if (!SeAbreConElHaz)
        {
            if (hijo != null) hijo.gameObject.SetActive(false);
            return;
        }
        var go = hijo != null ? hijo.gameObject : null;
        if (go == null)
        {
            if (spriteDestello == null) return;
            go = new GameObject("PuntoLejano");
            go.transform.SetParent(transform, false);
            puntoLejano = go.AddComponent<SpriteRenderer>();
            puntoLejano.sprite = spriteDestello;
        }
        go.SetActive(true);
        if (puntoLejano == null) puntoLejano = go.GetComponent<SpriteRenderer>();
        if (puntoLejano.sprite == null) puntoLejano.sprite = spriteDestello;
        puntoLejano.sortingOrder = (visual != null ? visual.sortingOrder : 8) + 1;
        puntoLejano.color = colorPunto;
        puntoLejano.enabled = !Abierta;
        go.transform.localPosition = Vector3.zero;
        float escalaSprite = puntoLejano.sprite != null ? Mathf.Max(0.01f, puntoLejano.sprite.bounds.size.x) : 1f;
        float escalaPadre = Mathf.Approximately(transform.lossyScale.x, 0f) ? 1f : transform.lossyScale.x;
        go.transform.localScale = Vector3.one * (diametroPunto * 1.6f / escalaSprite / escalaPadre);
    }

    void OnDestroy()
    {
        // Without this, the static list would keep dead entries after a scene unloads.
        Instancias.Remove(this);
    }

    void Update()
    {
        // The lookup is repeated each frame until Lumi exists and is then cached. Until then the
        // flower neither charges nor animates.
        if (_lumi == null)
        {
            _lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (_lumi == null) return;
        }

        if (!Abierta)
        {
            if (SeAbreConElHaz)
            {
                // No hay carga al acercarse Lumi; la exposición se mete sola en cuanto el haz la lleva.
                if (_sensor != null && _sensor.Activado) Abrir();
                if (_anillo != null) _anillo.Fijar(Abierta || _sensor == null ? 0f : _sensor.Exposicion01);
            }
            else
            {
                // La carga sube mientras Lumi está cerca y decae si se aparta.
                bool cerca = Vector2.Distance(_lumi.transform.position, transform.position) <= radioDespertar;
                // Charge grows 1 per second while Lumi is within radioDespertar and drains 1.5 per
                // second otherwise. With 0.9 s needed, 0.6 s spent close drains away 0.4 s after
                // Lumi leaves.
                _cargaCerca = cerca ? _cargaCerca + Time.deltaTime : Mathf.Max(0f, _cargaCerca - Time.deltaTime * 1.5f);
                // Because charge starts at 0, a tiempoDespertar of 0 or less opens the flower on
                // the first frame Lumi is found, wherever she is.
                if (_cargaCerca >= tiempoDespertar) Abrir();
                else if (_anillo != null) _anillo.Fijar(_cargaCerca / Mathf.Max(0.01f, tiempoDespertar));
            }
        }

        float objetivo = Abierta ? escalaAbierta : escalaCerrada;
        // Exponential easing that doesn't depend on frame rate: about 63% of the gap to the target
        // closes every 1/6 s.
        _escala = Mathf.Lerp(_escala, objetivo, 1f - Mathf.Exp(-6f * Time.deltaTime));

        // Dimming moves at most 4 per second, so a full change from lit to sheltered takes 0.25 s.
        _bajoLuz = Mathf.MoveTowards(_bajoLuz, LuzDeLinterna(), Time.deltaTime * 4f);
        Pintar(Time.time);
    }

    /// <summary>
    /// Cuánto baña a la flor el haz de luz de la linterna: 0 = a cubierto, 1 = bajo la luz de lleno.
    /// La flor iluminada se atenúa mientras la bañe.
    /// </summary>
    float LuzDeLinterna()
    {
        var haz = HazDeLuz.Instancia;
        // Returns 1 within half the beam radius and 0 beyond 1.3 radii, with a smooth step
        // between. With radius 2: full up to 1, none past 2.6. The 0.1 floor keeps the range from
        // collapsing.
        if (haz == null || !haz.Encendido) return 0f;
        float radio = Mathf.Max(0.1f, haz.RadioActual);
        float d = Vector2.Distance(haz.PuntoFoco, transform.position);
        return 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(radio * 0.5f, radio * 1.3f, d));
    }

    /// <summary>
    /// Only RGB is scaled: dimming darkens the flower without making it transparent.
    /// </summary>
    static Color Atenuar(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a);

    /// <summary>El color cerrado, aclarado para que el capullo se vea.</summary>
    private Color ColorCerradaVisible => Color.Lerp(colorCerrada, Color.white, AclaradoCerrada);

    public void Abrir()
    {
        // Guarantees the note, vibration and sparkle play only once per flower.
        if (Abierta) return;
        Abierta = true;
        if (_anillo != null) _anillo.Fijar(0f);
        GestorAudio.NotaCristal(gradoNota);
        GestorVibracion.Cristal();

        if (spriteDestello != null)
            DestelloLuciernaga.Lanzar(transform.position, colorAbierta, spriteDestello, 6);

        // Checked after Abierta is set, so the flower that completes the set triggers the chord
        // itself. A decorative flower opening after that, or when none count, also triggers it.
        if (TodasAbiertas)
        {
            GestorAudio.AcordeResolucion();
            GestorVibracion.Vibracion(0.25f, 0.4f, 0.3f);
            Debug.Log($"[Lumi] Flores hijas: {Abiertas}/{Cuantas} — la flor madre puede abrir.");
        }
    }

    /// <summary>Lanza un destello desde cada flor que cuenta y todavía duerme.</summary>
    public static void ReclamarLasQueFaltan()
    {
        for (int i = 0; i < Instancias.Count; i++)
        {
            var flor = Instancias[i];
            if (flor == null || flor.Abierta || !flor.cuentaParaElNivel) continue;
            if (flor.spriteDestello != null)
                DestelloLuciernaga.Lanzar(flor.transform.position, flor.colorCerrada * 2f, flor.spriteDestello, 3);
        }
    }

    void Pintar(float tiempo)
    {
        if (visual != null)
        {
            visual.transform.localScale = Vector3.one * _escala;
            // Under full beam the petals drop to 55% brightness.
            visual.color = Atenuar(Abierta ? colorAbierta : ColorCerradaVisible, Mathf.Lerp(1f, PetalosBajoLuz, _bajoLuz)); // apagada si la luz la está bañando
        }
        if (halo != null)
        {
            float carga = !Abierta && SeAbreConElHaz && _sensor != null ? _sensor.Exposicion01 : 0f;
            // Closed halo alpha swings 0.3 ± 0.12, capped at 0.6. Under full beam it is then
            // scaled to a quarter, so a 0.42 peak becomes about 0.105.
            float latido = Abierta ? HaloAbierto : Mathf.Min(0.6f,
                HaloCerradoBase + HaloCerradoLatido * Mathf.Sin(tiempo * 2.2f + _faseHalo) + 0.25f * carga);
            latido *= Mathf.Lerp(1f, HaloBajoLuz, _bajoLuz);
            var colorHalo = Abierta ? colorAbierta : Color.Lerp(colorCerrada, colorAbierta, carga * 0.7f);
            halo.color = new Color(colorHalo.r, colorHalo.g, colorHalo.b, latido);
            // The halo is drawn larger than the petals: 2.1× closed and 2.6× open.
            halo.transform.localScale = Vector3.one * (_escala * (Abierta ? 2.6f : 2.1f));
        }
        if (luz != null)
        {
            luz.color = Abierta ? colorAbierta : colorCerrada;
            // Open intensity is 0.9 × 0.5 = 0.45 and closed is 0.35. Either falls to 30% under
            // full beam.
            luz.intensity = (Abierta ? intensidadLuzAbierta * FactorLuzAbierta : LuzCerrada) * Mathf.Lerp(1f, LuzPropiaBajoLuz, _bajoLuz);  // bajo el haz, su propia luz cede
        }
        if (puntoLejano != null)
        {
            puntoLejano.enabled = SeAbreConElHaz && !Abierta;
            // Bajo la luz se apaga un poco como el resto.
            Color cp = colorPunto; cp.a *= Mathf.Lerp(1f, PuntoBajoLuz, _bajoLuz);
            puntoLejano.color = cp;
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.75f, 0.9f, 0.6f);
        // Shows radioDespertar, the distance at which Lumi charges the flower.
        Gizmos.DrawWireSphere(transform.position, radioDespertar);
    }
}
