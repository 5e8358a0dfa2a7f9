using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;

/// <summary>
/// CRISTAL DE LUZ. Una fuente de luz que espera a oscuras:
/// al cargarse con la luz se activa. Si cuenta para el nivel, lo decide el <see cref="ResolutorNivel"/>
/// de la escena; si pertenece a un puzzle local, lo decide ese puzzle.
///
/// Paleta compartida: cristal dormido azul grisáceo, activo dorado, completado dorado pálido.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class Cristal : MonoBehaviour
{
    [Tooltip("Posición en la secuencia (solo relevante si el nivel requiere orden).")]
    public int indiceOrden = 0;

    [Tooltip("Nota MIDI del tono de este cristal (60 = Do central). El audio llegará con el sistema adaptativo.")]
    public int notaMidi = 60;
    [Tooltip("Grado pentatónico FIJO de la nota (0=Do 1=Re 2=Mi 3=Sol 4=La). -1 = automático (indiceOrden o hash de posición). Lo usa el pentagrama del N8: la altura en la partitura es el tono real.")]
    public int gradoNota = -1;
    [Tooltip("Si está marcado, la niebla densa que lo cubra lo desactiva / impide cargarlo (Nivel 7).")]
    public bool laNieblaLoDesactiva = true;

    [Tooltip("Desmarcado: pertenece a un puzzle local (p. ej. la constelación del N8) — no cuenta para la flor madre ni para el HUD de flores.")]
    public bool cuentaParaElNivel = true;

    [Header("Glow (HDR + bloom)")]
    [Tooltip("Multiplicador HDR del color al estar activo: >1 dispara el bloom. El glow exterior lo ponen GlowCristal y LuzCristal2D.")]
    public float brilloActivo = 1.15f;
    [Tooltip("Multiplicador HDR del color al completarse (glow sereno).")]
    public float brilloCompletado = 1.05f;
    [Tooltip("Multiplicador del color dormido (1 = silueta clásica). Subirlo deja el cristal visible en reposo, como las estrellas de la constelación.")]
    public float brilloDormido = 1f;

    [Tooltip("Tiñe el dibujo con el color del estado (dormido / activo / completado). Desmarcado para arte PINTADO (el farol de las semillas, Quararel 3-dic): el dibujo se ve tal cual y el encendido lo cuentan su glow y su luz.")]
    public bool tintarVisual = true;
    private static readonly Color ColorDormido = new Color(0.25f, 0.27f, 0.33f);
    private static readonly Color ColorActivo = new Color(1f, 0.80f, 0.30f);
    private static readonly Color ColorCompletado = new Color(1f, 0.90f, 0.55f);

    public EstadoCristal Estado { get; private set; } = EstadoCristal.Dormido;

    private LightSensitive _sensor;
    private Material _material;
    /// <summary>Destello de atención cuando el jugador pide la pista (SistemaPistas).</summary>
    private float _pulsoPista;

    private ConstelacionCristales _puzzleLocal;   // puzzle local si cuelga de un padre (Nivel 8)
    private AnilloDeCarga _anillo;                // aro de carga

    private void Awake()
    {
        // GetComponentInParent also checks this object itself.
        _puzzleLocal = GetComponentInParent<ConstelacionCristales>();
        _sensor = GetComponent<LightSensitive>();

        // Al cargarse el sensor, el cristal intenta activarse.
        _sensor.alActivar.AddListener(AlCargarseElSensor);

        // Without tinting there is no own material, so ActualizarVisual returns at once and the
        // drawing keeps its own colours.
        var rend = tintarVisual ? GetComponentInChildren<Renderer>() : null;
        if (rend != null)
        {
            // Material propio para tintarlo según el estado.
            _material = UtilGrayBox.CrearMaterial(ColorDormido);
            // Each crystal gets a new material, so tinting one never recolours others that share
            // the original.
            rend.sharedMaterial = _material;
        }

        // Aro de carga alrededor del cristal.
        if (Application.isPlaying)
        {
            // Radio: el menor semieje más grande de los renderers (sin las líneas), como mínimo 0.35.
            float radio = 0.35f;
            // The ring is built only in play mode. Line renderers are skipped so a ray's bounds
            // never inflate it. Example: extents 0.5 × 0.4 give 0.4, so the ring radius is 0.44,
            // capped at 0.9.
            foreach (var rr in GetComponentsInChildren<Renderer>())
                if (!(rr is LineRenderer))
                    radio = Mathf.Max(radio, Mathf.Min(rr.bounds.extents.x, rr.bounds.extents.y));
            _anillo = AnilloDeCarga.Crear(transform, Mathf.Min(radio * 1.10f, 0.9f), ColorActivo);
            // El aro se ordena respecto al sprite del cristal.
            var sr = GetComponentInChildren<SpriteRenderer>();
            if (sr != null) _anillo.PorDelanteDe(sr);
        }
    }

    private void Update()
    {
        // Bajo niebla densa: se vuelve a dormir.
        // (El estado completado nunca se contradice.)
        if (laNieblaLoDesactiva && CampoNiebla.PuntoBloqueadoQueApaga(transform.position))
        {
            // Activo drops back to Dormido. A dormant crystal has its sensor reset every frame, so
            // no charge builds up under fog. Completado is left untouched.
            if (Estado == EstadoCristal.Activo) Desactivar();
            else if (Estado == EstadoCristal.Dormido) _sensor.Reiniciar();
        }

        ActualizarVisual();

        // Aro de carga: muestra la exposición mientras el cristal está dormido.
        if (_anillo != null)
            _anillo.Fijar(Estado == EstadoCristal.Dormido ? _sensor.Exposicion01 : 0f);
    }

    private void ActualizarVisual()
    {
        if (_material == null) return;
        // The hint flash fades at 1.6 per second, from 1 to 0 in about 0.63 s. It only fades while
        // the crystal has its own material.
        _pulsoPista = Mathf.Max(0f, _pulsoPista - Time.deltaTime * 1.6f);

        switch (Estado)
        {
            case EstadoCristal.Dormido:
                // Al exponerse a la luz se va despertando (azul → dorado): feedback inmediato de "estás cargando".
                // El brillo del dormido (brilloDormido, escena) lo deja visible sin desequilibrar el bloom.
                var mezcla = Mathf.Max(_sensor.Exposicion01 * 0.6f, _pulsoPista);
                UtilGrayBox.CambiarColor(_material, Color.Lerp(ColorDormido * brilloDormido, ColorActivo, mezcla));
                break;

            case EstadoCristal.Activo:
                // Latido del brillo (±25% a 5 rad/s) con el multiplicador HDR del activo.
                float pulso = 0.75f + 0.25f * Mathf.Sin(Time.time * 5f);
                // The multiplier swings between 0.5 and 1.0 with a period of about 1.26 s. With
                // brilloActivo 1.15 the peak is 1.15.
                UtilGrayBox.CambiarColor(_material, ColorActivo * pulso * brilloActivo);
                break;

            case EstadoCristal.Completado:
                // Brillo sereno del completado.
                UtilGrayBox.CambiarColor(_material, ColorCompletado * brilloCompletado);
                break;
        }
    }

    /// <summary>Llamado cuando el sensor de luz acaba de cargar este cristal.</summary>
    private void AlCargarseElSensor()
    {
        // Diagnóstico: ¿hay un farol bajo el cristal?
        if (GetComponentInChildren<FarolQueLlama>(true) != null)
            Debug.LogWarning($"[Lumi] {name} se ha cargado con la LUZ (tiempoActivacion {_sensor.tiempoActivacion})");
        // Puzzle local: lo decide la constelación; si no, el resolutor del nivel.
        if (!cuentaParaElNivel)
        {
            // A local crystal without a constellation activates straight away.
            if (_puzzleLocal != null) _puzzleLocal.IntentarActivar(this);
            else MarcarActivo();
            return;
        }
        var resolutor = ResolutorNivel.Instancia;
        // With no resolver in the scene, the crystal activates with no level rule applied.
        if (resolutor == null) { MarcarActivo(); return; }
        resolutor.IntentarActivar(this);
    }

    public void MarcarActivo()
    {
        // Sets Activo whatever the previous state was; every call plays the vibration and the note
        // again.
        Estado = EstadoCristal.Activo;
        if (GetComponentInChildren<FarolQueLlama>(true) != null) Debug.Log($"[Lumi] FAROL ENCENDIDO: {name}");
        GestorVibracion.Cristal();
        // Note degree: gradoNota if set, otherwise indiceOrden when above 0, otherwise a position
        // hash folded into 0–4. Example: position (2, 1) gives 14.6 + 3.1 = 17.7, which rounds to
        // 18, and 18 % 5 = 3. An indiceOrden of 0 always falls through to the hash.
        GestorAudio.NotaCristal(gradoNota >= 0 ? gradoNota : (indiceOrden > 0 ? indiceOrden : Mathf.Abs(Mathf.RoundToInt(transform.position.x * 7.3f + transform.position.y * 3.1f)) % 5));
    }

    public void Desactivar()
    {
        // Completado is final here; only ReiniciarDelTodo takes it back to Dormido.
        if (Estado == EstadoCristal.Completado) return;
        Estado = EstadoCristal.Dormido;
        _sensor.Reiniciar();
    }

    public void Completar()
    {
        Estado = EstadoCristal.Completado;
    }

    /// <summary>Reinicio completo (cambio de nivel del ResolutorNivel).</summary>
    public void ReiniciarDelTodo()
    {
        // Unlike Desactivar, this also clears Completado.
        Estado = EstadoCristal.Dormido;
        _sensor.Reiniciar();
    }

    /// <summary>El SistemaPistas lo ilumina un instante.</summary>
    public void MostrarPista()
    {
        _pulsoPista = 1f;
    }
}
