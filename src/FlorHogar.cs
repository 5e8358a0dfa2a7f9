using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Events;

/// <summary>
/// Flor de destino del nivel. Resplandece cuando todo lo que cuenta está hecho y, al llegar Lumi,
/// completa el nivel. Un anillo segmentado muestra lo que falta.
/// </summary>
public class FlorHogar : MonoBehaviour
{
    private Material _material;
    private static readonly Color ColorTenue = new Color(0.45f, 0.35f, 0.5f);
    private static readonly Color ColorResplandor = new Color(1f, 0.75f, 0.9f);

    private ComportamientoLumi _lumi;
    private bool _resplandece;
    private float _proximoAviso;
    private AnilloSegmentado _anillo;
    public bool NivelCompletado { get; private set; }

    public UnityEvent alLlegarLumi;

    [Tooltip("Distancia a la que Lumi se considera 'en casa'.")]
    public float radioLlegada = 0.9f;

    [Tooltip("Multiplicador HDR del color al resplandecer: >1 dispara el bloom cuando la flor llama a Lumi.")]
    public float brilloResplandor = 1.3f;

    [Tooltip("TAPIADA (Quararel, 4-dic, N54): mientras este tapón siga en pie la flor NO se abre y Lumi, " +
             "que puede pasar por encima del muro, no se posa en ella. Se abre al romperse. Vacío = sin tapia.")]
    public TaponRompible tapadaPor;

    void Awake()
    {
        Renderer r = GetComponentInChildren<Renderer>();
        if (r != null)
        {
            // Each home flower gets its own material, so the glow pulse recolours only this
            // renderer.
            _material = UtilGrayBox.CrearMaterial(ColorTenue);
            r.sharedMaterial = _material;
        }
    }

    void Start()
    {
        _lumi = FindFirstObjectByType<ComportamientoLumi>();

        Renderer visual = null;
        Transform v = transform.Find("Visual");
        if (v != null) visual = v.GetComponent<Renderer>();
        if (visual == null) visual = GetComponentInChildren<SpriteRenderer>();
        // Ring radius is 1.22 × the smaller half-extent, clamped to 0.55–1.3. Without a renderer:
        // 0.7 × 1.22 ≈ 0.85.
        float extent = visual != null ? Mathf.Min(visual.bounds.extents.x, visual.bounds.extents.y) : 0.7f;

        _anillo = AnilloSegmentado.Crear(transform, Mathf.Clamp(extent * 1.22f, 0.55f, 1.3f), ColorResplandor);
        _anillo.PorDelanteDe(visual);
        ActualizarAnillo();
    }

    /// <summary>Un segmento por cada flor hija y cristal que cuentan; los ya hechos quedan encendidos.</summary>
    void ActualizarAnillo()
    {
        if (_anillo == null) return;

        if (NivelCompletado || _resplandece)
        {
            // Once glowing or done, the ring shows no segments.
            _anillo.Fijar(0, 0);
            return;
        }

        int total = FlorHija.Cuantas;
        int abiertas = FlorHija.Abiertas;
        var resolutor = ResolutorNivel.Instancia;
        if (resolutor != null)
        {
            var cristales = resolutor.CristalesEnOrden();
            for (int i = 0; i < cristales.Count; i++)
            {
                Cristal c = cristales[i];
                if (c == null || !c.cuentaParaElNivel) continue;
                total++;
                // Once the resolver reports completion, every counted crystal shows as done,
                // whatever its own state.
                if (c.Estado != EstadoCristal.Dormido || resolutor.Completado) abiertas++;
            }
        }
        _anillo.Fijar(total, abiertas);
    }

    void Update()
    {
        // Resplandece cuando el nivel está resuelto, todas las flores hijas están abiertas,
        // no queda ningún espino y la tapia, si la hay, está rota.
        var resolutor = ResolutorNivel.Instancia;
        // The glow latches: once set it never turns off, even if a condition later fails. A
        // missing resolver counts as solved.
        if (!_resplandece && (resolutor == null || resolutor.Completado)
            && FlorHija.TodasAbiertas && EspinoDeLaFlor.NingunoVivo
            && (tapadaPor == null || tapadaPor.Roto)) _resplandece = true;
        ActualizarAnillo();
        if (!_resplandece)
        {
            AvisarDeLasQueFaltan();
            return;
        }

        if (_material != null)
        {
            float pulso = 0.8f + 0.2f * Mathf.Sin(Time.time * 3f);
            UtilGrayBox.CambiarColor(_material, ColorResplandor * pulso * brilloResplandor);
        }

        // The wall is checked again on arrival. NivelCompletado makes this block run only once.
        if (!NivelCompletado && _lumi != null && (tapadaPor == null || tapadaPor.Roto)
            && Vector2.Distance(_lumi.transform.position, transform.position) <= radioLlegada)
        {
            NivelCompletado = true;
            _lumi.PosarseEnCasa(transform.position);
            alLlegarLumi?.Invoke();
            Debug.Log("[Lumi] Lumi ha llegado a la flor hogar. Nivel completado.");
            GestorVibracion.Vibracion(0.3f, 0.45f, 0.35f);
            GestorAudio.AcordeFlor();
            // Progress is saved before the next level starts loading.
            SistemaGuardado.MarcarNivelCompletado(gameObject.scene.name);
            TransicionNivel transicion = FindFirstObjectByType<TransicionNivel>();
            if (transicion != null) transicion.CargarSiguienteNivel();
        }
    }

    /// <summary>
    /// Al acercarse Lumi sin terminar, relanza las flores quietas. Es la respuesta justa a «me
    /// vuelvo sin saber si me equivoco»: el aviso llega en cuanto Lumi está al alcance de la flor
    /// hogar; las ya hechas ni se tocan.
    /// </summary>
    void AvisarDeLasQueFaltan()
    {
        // No reminder in levels without counted flowers or once all are open. Reminders come at
        // most every 1.5 s and only within radioLlegada + 0.8 (1.7 by default).
        if (_lumi == null || FlorHija.Cuantas == 0 || FlorHija.TodasAbiertas) return;
        if (Time.time < _proximoAviso) return;
        if (Vector2.Distance(_lumi.transform.position, transform.position) > radioLlegada + 0.8f) return;

        _proximoAviso = Time.time + 1.5f;
        FlorHija.ReclamarLasQueFaltan();
        GestorAudio.DestelloPista();
    }
}
