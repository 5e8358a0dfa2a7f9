using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Director de audio creado por código: los clips se cargan de Resources al arrancar.
/// Campanillas de cristal pentatónicas (los átomos suenan entonándose), puertas con carácter, viento que
/// acompaña a cada átomo, chisporroteo y pad de pentatónica menor.
/// </summary>
public class GestorAudio : MonoBehaviour
{
    static GestorAudio _instancia;
    AudioClip[] _notas;
    AudioClip _puff, _crujido, _chispa, _pinchazo, _socorro, _fogonazo, _gritoHormiga, _gritoHormigaCorto;
    AudioSource _viento, _fuego, _pad, _grillos, _agua;
    AudioSource[] _pool;
    float _objetivoViento, _objetivoFuego, _intensidadMusica;
    int _poolIdx;
    // En los niveles con agua hay una sala submarina con rejilla: el canto marino la acompaña.
    bool _hayAgua;

    /// <summary>Se alza el director en cada escena antes de que corra ningún script, y sobrevive entre escenas.</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Arrancar() { var _ = I; }

    static GestorAudio I
    {
        get
        {
            if (_instancia == null)
            {
                var go = new GameObject("GestorAudio");
                // Keeps the sources and loops alive between scenes.
                DontDestroyOnLoad(go);
                _instancia = go.AddComponent<GestorAudio>();
            }
            return _instancia;
        }
    }

    void Awake()
    {
        _notas = new AudioClip[5];
        for (int i = 0; i < 5; i++) _notas[i] = Resources.Load<AudioClip>("Nota_" + i);
        _puff = Resources.Load<AudioClip>("Puff");
        _crujido = Resources.Load<AudioClip>("Crujido");
        _chispa = Resources.Load<AudioClip>("Chispa");
        _pinchazo = Resources.Load<AudioClip>("Pinchazo");
        _socorro = Resources.Load<AudioClip>("Socorro");
        _fogonazo = Resources.Load<AudioClip>("Fogonazo");
        _gritoHormiga = Resources.Load<AudioClip>("GritoHormiga");
        _gritoHormigaCorto = Resources.Load<AudioClip>("GritoHormigaCorto");

        _pool = new AudioSource[8];
        for (int i = 0; i < 8; i++) _pool[i] = gameObject.AddComponent<AudioSource>();

        _viento = CrearLazo("VientoSustain");
        _fuego = CrearLazo("Chisporroteo");
        _grillos = CrearLazo("Grillos");
        _agua = CrearLazo("Agua");
        _pad = CrearLazo("AmbientePad");
        SceneManager.sceneLoaded += AlCargarEscena;
        // Applies the music of the scene already active when this runs. Later scenes arrive
        // through sceneLoaded.
        AlCargarEscena(SceneManager.GetActiveScene(), LoadSceneMode.Single);
    }

    AudioSource CrearLazo(string clip)
    {
        var src = gameObject.AddComponent<AudioSource>();
        src.clip = Resources.Load<AudioClip>(clip);
        src.loop = true; src.volume = 0f;
        // A missing clip leaves a silent source in place, so Update can still set its volume
        // without a null check.
        if (src.clip != null) src.Play();
        return src;
    }

    // Cada escena lleva su propia música: se funde a ella según entra (si la escena no trae música propia,
    // los menús usan la del menú principal y el resto el pad genérico).
    void AlCargarEscena(Scene escena, LoadSceneMode modo)
    {
        _hayAgua = FindFirstObjectByType<AnimacionAgua>() != null;
        bool esMenu = escena.name == "MenuPrincipal" || escena.name == "SeleccionNiveles" || escena.name == "Ajustes";
        AudioClip musica = Resources.Load<AudioClip>("Musica_" + escena.name);
        if (musica == null && esMenu) musica = Resources.Load<AudioClip>("Musica_MenuPrincipal");
        if (musica == null) musica = Resources.Load<AudioClip>("AmbientePad");

        // The pad restarts only when the clip changes, so the same music carries across scenes
        // without cutting. A new clip starts silent and rises at 0.25 per second, reaching 0.6 in
        // 2.4 s.
        if (_pad.clip != musica)
        {
            _pad.Stop();
            _pad.clip = musica;
            _pad.volume = 0f;
            if (musica != null) _pad.Play();
        }
        // The base level is 0.6 in menus and 0.15 elsewhere. Each crystal note lifts it by 0.18,
        // up to 1.
        _intensidadMusica = esMenu ? 0.6f : 0.15f;
    }

    void OnDestroy() => SceneManager.sceneLoaded -= AlCargarEscena;

    void Update()
    {
        var ajustes = SistemaGuardado.Ajustes;
        // Unscaled time keeps every fade moving while the game is paused with a time scale of
        // zero.
        float dt = Time.unscaledDeltaTime;
        _viento.volume = Mathf.MoveTowards(_viento.volume, _objetivoViento * 0.6f * ajustes.volumenEfectos, dt * 2.2f);
        // The target decays at 4 per second, so VientoContinuo must be fed every frame. A target
        // of 1 left unfed reaches 0 in 0.25 s, and the volume follows at 2.2 per second.
        _objetivoViento = Mathf.MoveTowards(_objetivoViento, 0f, dt * 4f);

        _fuego.volume = Mathf.MoveTowards(_fuego.volume, _objetivoFuego * 0.7f * ajustes.volumenEfectos, dt * 3f);
        _objetivoFuego = Mathf.MoveTowards(_objetivoFuego, 0f, dt * 5f);

        // Grillos de fondo y canto marino de las salas submarinas con rejilla.
        _grillos.volume = Mathf.MoveTowards(_grillos.volume, 0.55f * ajustes.volumenAmbiente, dt * 0.6f);
        _agua.volume = Mathf.MoveTowards(_agua.volume, (_hayAgua ? 0.7f : 0f) * ajustes.volumenAmbiente, dt * 0.6f);
        _pad.volume = Mathf.MoveTowards(_pad.volume, _intensidadMusica * ajustes.volumenMusica, dt * 0.25f);
    }

    void Tocar(AudioClip clip, float volumen, float tono = 1f)
    {
        if (clip == null) return;
        // Round robin over the 8 sources. A ninth overlapping shot lands on the first source
        // again, and the pitch set here also applies to any earlier shot still sounding on that
        // source.
        var src = _pool[_poolIdx++ % _pool.Length];
        src.pitch = tono;
        src.PlayOneShot(clip, volumen * SistemaGuardado.Ajustes.volumenEfectos);
    }

    System.Collections.IEnumerator Arpegio(int[] grados, float paso, float volumen)
    {
        foreach (int g in grados)
        {
            Tocar(_notas[g], volumen);
            // A realtime wait keeps the arpeggio going during pause. Degrees index _notas, so they
            // must stay between 0 and 4.
            yield return new WaitForSecondsRealtime(paso);
        }
    }

    // ----- Llamadas desde la mecánica (más abajo todo es estático) -----

    public static void NotaCristal(int grado)
    {
        // Abs and modulo keep any degree inside the five notes, so -7 plays note 2.
        I.Tocar(I._notas[Mathf.Abs(grado) % 5], 0.9f);
        I._intensidadMusica = Mathf.Min(1f, I._intensidadMusica + 0.18f);
    }
    public static void Confirmar() => I.Tocar(I._notas[4], 0.45f);
    public static void Seleccionar() => I.Tocar(I._notas[0], 0.22f, tono: 1.6f);
    public static void Pausa(bool abre) => I.Tocar(I._notas[2], 0.4f, abre ? 1f : 0.84f);
    public static void Puff() => I.Tocar(I._puff, 0.8f, Random.Range(0.92f, 1.08f));
    public static void VientoContinuo(float intensidad) => I._objetivoViento = Mathf.Max(I._objetivoViento, Mathf.Clamp01(intensidad));
    public static void Crujido() => I.Tocar(I._crujido, 0.85f);
    /// <summary>
    /// Progress 0 gives 0.35 and progress 1 gives 1. Max keeps the strongest caller of the frame.
    /// </summary>
    public static void Chisporroteo(float progreso) => I._objetivoFuego = Mathf.Max(I._objetivoFuego, Mathf.Clamp01(0.35f + 0.65f * progreso));
    public static void Fogonazo() => I.Tocar(I._fogonazo, 0.9f, Random.Range(0.94f, 1.06f));
    public static void GolpeSordo() => I.Tocar(I._puff, 0.35f, 0.6f);
    public static void Chispa() => I.Tocar(I._chispa, 0.8f);
    public static void DestelloPista() => I.Tocar(I._chispa, 0.16f, 1.3f);
    public static void Pinchazo() => I.Tocar(I._pinchazo, 0.8f);
    public static void Socorro() => I.Tocar(I._socorro, 0.5f, Random.Range(0.95f, 1.05f));
    public static void GritoHormiga() => I.Tocar(I._gritoHormiga, 0.8f, Random.Range(0.92f, 1f));
    public static void GritoHormigaCorto() => I.Tocar(I._gritoHormigaCorto, 0.7f, Random.Range(0.95f, 1.1f));
    public static void AcordeFlor() => I.StartCoroutine(I.Arpegio(new[] { 0, 2, 3 }, 0.13f, 0.7f));
    public static void AcordeResolucion() => I.StartCoroutine(I.Arpegio(new[] { 0, 1, 2, 3, 4 }, 0.15f, 0.9f));

    /// <summary>Melodía final al volumen de la música; sin su clip, suena el acorde de resolución.</summary>
    public static void MelodiaFinal()
    {
        var clip = Resources.Load<AudioClip>("MelodiaFinal");
        if (clip == null) { AcordeResolucion(); return; }
        var src = I._pool[I._poolIdx++ % I._pool.Length];
        src.pitch = 1f;
        // Uses the music volume, not the effects volume, and bypasses Tocar.
        src.PlayOneShot(clip, 0.95f * SistemaGuardado.Ajustes.volumenMusica);
        // Lowers the pad so the melody stands out over it.
        I._intensidadMusica = 0.06f;
    }
}
