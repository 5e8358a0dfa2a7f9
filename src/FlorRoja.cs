using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Flor roja del bosque: cuando LUMI se acerca lo bastante, la flor se consume
/// sola (sin tecla) y le entrega un destello cargado (la explosión y el
/// proyectil de luz roja).
///
/// Si Lumi ya lleva un destello cargado, la flor no se recoge.
///
/// Además se REGENERA: gastada se encoge y apaga y, al cabo de segundosRebrote,
/// vuelve a estar viva con un brote de luz. segundosRebrote = 0 ⇒ nunca vuelve.
/// </summary>
public class FlorRoja : MonoBehaviour
{
    /// <summary>
    /// Registry of every live flower. Awake adds each one once and OnDestroy removes it, so no
    /// destroyed flower is left in the list.
    /// </summary>
    public static readonly List<FlorRoja> Instancias = new List<FlorRoja>();

    [Header("Recoger")]
    [Tooltip("Distancia de LUMI a la que la flor se consume y le entrega el poder. " +
             "Es lo que se VE: la flor ocupa media unidad, con poco más basta.")]
    public float radioRecoger = 0.85f;
    [Tooltip("Segundos que tarda la flor en RECARGARSE y volver a regalar otro destello " +
             "(Quararel, 1-sep: 5 s). 0 = se gasta para siempre, un solo poder por flor.")]
    public float segundosRebrote = 5f;

    [Header("El destello que regala")]
    [Tooltip("Radio de la explosión, en unidades de mundo, con centro en Lumi: todo bicho " +
             "a esta distancia o menos arde (también los acorazados).")]
    public float radioDestello = 3.5f;
    [Tooltip("Segundos que tarda la onda en llegar a su radio.")]
    public float duracionOnda = 0.5f;
    [Tooltip("Color de la onda y de las chispas del destello (y del aura de Lumi mientras lo lleva).")]
    public Color colorDestello = new Color(1f, 0.3f, 0.2f);
    [Tooltip("Chispas que salen despedidas en la explosión.")]
    public int motasDestello = 36;

    [Tooltip("Halo radial (Glow.png de Arte/Cristal, que NO está en Resources: por eso va " +
             "serializado). Lo usan el fogonazo al recogerla, el aura de Lumi y las chispas.")]
    public Sprite   spriteDestello;

    [Header("El proyectil de luz (Quararel, 2-sep, N55): cruceta izquierda / derecha")]
    [Tooltip("Velocidad del proyectil de luz, en unidades por segundo. " +
             "Con el destello cargado, cruceta IZQUIERDA lo lanza en horizontal a " +
             "la izquierda y cruceta DERECHA a la derecha; gasta el destello igual " +
             "que la explosión.")]
    public float velocidadProyectil = 12f;
    [Tooltip("Alcance máximo del proyectil en unidades de mundo: si no toca " +
             "nada, se apaga ahí.")]
    public float alcanceProyectil = 14f;
    [Tooltip("Radio del proyectil (lo que se ve y lo que toca). Al primer " +
             "bicho que roza le da un golpe de destello (los acorazados " +
             "incluidos) y estalla; los setos y muros lo paran.")]
    public float radioProyectil = 0.35f;

    [Header("Piezas (las rellena el generador del prefab)")]
    [Tooltip("El sprite de los pétalos.")]
    public SpriteRenderer visual;
    [Tooltip("Halo que late mientras la flor está viva, para que se vea de lejos.")]
    public SpriteRenderer halo;
    [Tooltip("Luz 2D de la flor: roja y viva; casi apagada cuando está gastada.")]
    public Light2D luz;
    [Header("Aspecto")]
    public float escalaViva = 0.55f;
    public float escalaGastada = 0.38f;
    public Color colorViva = new Color(1f, 0.22f, 0.18f);
    public Color colorGastada = new Color(0.42f, 0.20f, 0.18f);
    public float intensidadLuzViva = 0.9f;

    public bool Gastada { get; private set; }

    float _escala, _faseHalo;
    /// <summary>Segundo (Time.time) en que vuelve a estar viva; -1 mientras está viva.</summary>
    float _rebroteEn = -1f;
    ComportamientoLumi _lumi;

    void Awake()
    {
        if (!Instancias.Contains(this)) Instancias.Add(this);
        _escala = escalaViva;
        // A random phase per flower keeps neighbouring halos from pulsing in step.
        _faseHalo = Random.Range(0f, Mathf.PI * 2f);
        // This paints the live look before the first frame. With time 0 the halo phase comes only
        // from _faseHalo.
        Pintar(0f);
    }

    void OnDestroy() => Instancias.Remove(this);

    void Update()
    {
        // The lookup is cached and retried every frame until a ComportamientoLumi exists. Until
        // then the flower gives nothing, never regrows and is not repainted.
        if (_lumi == null)
        {
            _lumi = Object.FindFirstObjectByType<ComportamientoLumi>();
            if (_lumi == null) return;
        }
        if (Gastada)
        {
            // With segundosRebrote at 0 this never passes, so a spent flower stays spent.
            if (segundosRebrote > 0f && Time.time >= _rebroteEn) Rebrotar();
        }
        else if (Vector2.Distance(_lumi.transform.position, transform.position) <= radioRecoger)
        { Entregar(); }

        float objetivo = Gastada ? escalaGastada : escalaViva;
        // Frame-rate independent easing. At 60 fps the fraction is 1 - e^-0.1 ≈ 0.095 per frame,
        // which closes about 63% of the gap in 1/6 s.
        _escala = Mathf.Lerp(_escala, objetivo, 1f - Mathf.Exp(-6f * Time.deltaTime));
        Pintar(Time.time);
    }

    /// <summary>Lumi toca la flor: le entrega un destello cargado, salvo que ya lleve uno.</summary>
    public void Entregar()
    {
        // This method is public, so it guards against being called while spent or before Lumi has
        // been found.
        if (Gastada || _lumi == null) return;            // gastada/rebrotando: nada que entregar
        // Si ya lleva un destello cargado, la flor no se recoge.
        DestelloDeLumi destello = DestelloDeLumi.Obtener(_lumi);
        // The flower stays alive here. Update calls again every frame while Lumi is in range, so
        // the flower is taken as soon as the current destello is spent.
        if (destello.Cargado) return;
        destello.Cargar(radioDestello, duracionOnda, colorDestello, motasDestello, spriteDestello);
        destello.ConfigurarProyectil(velocidadProyectil, alcanceProyectil, radioProyectil);
        Gastada = true;
        _rebroteEn = Time.time + segundosRebrote;
        GestorAudio.Chispa();
        GestorVibracion.Cristal();
        // Brote de luz al recogerla.
        if (spriteDestello != null) DestelloLuciernaga.Lanzar(transform.position, colorViva, spriteDestello, 8);
        Debug.Log($"[Lumi] Flor roja: Lumi lleva un destello (radio {radioDestello}).");
    }

    void Rebrotar()
    {
        // _escala is not reset here. Update eases it back up to escalaViva.
        Gastada = false;
        GestorAudio.DestelloPista();                     // se nota en el oído que vuelve (campana suave)
        if (spriteDestello != null) DestelloLuciernaga.Lanzar(transform.position, colorViva, spriteDestello, 4);
    }

    void Pintar(float tiempo)
    {
        if (visual != null)
        {
            visual.transform.localScale = Vector3.one * _escala;
            visual.color = Gastada ? colorGastada : colorViva;
        }
        if (halo != null)
        {
            // A live halo's alpha swings between 0.14 and 0.46. A spent halo stays fixed at 0.08.
            float lat = Gastada ? 0.08f : 0.30f + 0.16f * Mathf.Sin(tiempo * 3.4f + _faseHalo);
            Color baseHalo = Gastada ? colorGastada : colorViva;
            halo.color = new Color(baseHalo.r, baseHalo.g, baseHalo.b, lat);
            // The halo size follows the petals. With escalaViva 0.55, the live halo is 0.55 × 2.4
            // = 1.32.
            halo.transform.localScale = Vector3.one * (_escala * (Gastada ? 1.8f : 2.4f));
        }
        if (luz != null)
        {
            luz.color = Gastada ? colorGastada : colorViva;
            luz.intensity = Gastada ? 0.1f : intensidadLuzViva;
        }
    }

    /// <summary>El generador reajusta el aspecto del prefab guardado en caliente.</summary>
    public void AspectoEnEditor()
    {
        // This sets the live look without Time, because Update does not run here. The halo takes
        // alpha 0.3, the centre of its pulse.
        _escala = escalaViva;
        if (visual != null)
        {
            visual.color = colorViva;
            visual.transform.localScale = Vector3.one * escalaViva;
        }
        if (halo != null)
        {
            halo.color = new Color(colorViva.r, colorViva.g, colorViva.b, 0.3f);
            halo.transform.localScale = Vector3.one * (escalaViva * 2.4f);
        }
        if (luz != null) { luz.color = colorViva; luz.intensity = intensidadLuzViva; }
    }

    void OnDrawGizmosSelected()
    {
        // The inner circle is the pickup radius. The faint outer one is the blast radius the
        // flower hands over.
        Gizmos.color = new Color(1f, 0.3f, 0.25f, 0.7f);
        Gizmos.DrawWireSphere(transform.position, radioRecoger);
        Gizmos.color = new Color(1f, 0.5f, 0.3f, 0.25f);
        Gizmos.DrawWireSphere(transform.position, radioDestello);
    }
}
