using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Un TAPÓN: un bloqueo que cae con la onda de un destello y revienta en
/// piedras. La onda lo alcanza sobre la caja real del Obstaculo más una
/// holgura pequeña (holguraAlcance).
///
/// Con seRompeConDestello = false el destello solo lo hace temblar y el tapón
/// cae únicamente por RecibirGolpe o Romper llamados desde otro sitio.
/// </summary>
[RequireComponent(typeof(SpriteRenderer), typeof(Obstaculo))]
public class TaponRompible : MonoBehaviour
{
    [Tooltip("Cuántas explosiones aguanta antes de romperse (1 = la primera lo rompe).")]
    public int golpes = 1;

    [Tooltip("Holgura extra (u) con la que la onda lo alcanza, sumada a la CAJA real " +
             "del Obstaculo (que ya lleva la escala del objeto). 0 = la onda tiene que " +
             "tocar el dibujo.")]
    public float holguraAlcance = 0.15f;

    [Tooltip("Piedras que salen despedidas al reventar (partículas con forma de " +
             "piedra, con física).")]
    [Range(4, 80)] public int piedras = 26;

    [Tooltip("Color de las piedras: gris azulado para el tapón de rocas, marrón para el de tierra.")]
    public Color colorPiedras = new Color(0.55f, 0.60f, 0.68f);

    [Tooltip("Desmarcado: la onda de la flor roja NO lo rompe; solo cae con Romper() " +
             "desde otro sitio, como la EMBESTIDA del blindado (Quararel, 4-dic, N54).")]
    public bool seRompeConDestello = true;

    // Registro estático: se llena en OnEnable/OnDisable.
    public static readonly List<TaponRompible> Instancias = new List<TaponRompible>();

    private Obstaculo _obstaculo;
    private SpriteRenderer _sprite;
    // Sacudidas en marcha y dónde estaba el tapón antes de la primera.
    private int _temblores;
    private Vector3 _reposo;

    public int GolpesRestantes { get; private set; }
    public bool Roto { get; private set; }

    private void Awake()
    {
        _obstaculo = GetComponent<Obstaculo>();
        _sprite = GetComponent<SpriteRenderer>();
        // At least one hit is always required, so golpes of 0 or less behaves like 1.
        GolpesRestantes = Mathf.Max(1, golpes);
    }

    private void OnEnable() { Instancias.Add(this); }
    private void OnDisable() { Instancias.Remove(this); }

    /// <summary>
    /// La onda lo alcanza cuando cae sobre su caja real de bloqueo (la del
    /// Obstaculo) o, si no tiene Obstaculo, cuando cae sobre el centro con la
    /// holgura del alcance.
    /// </summary>
    public bool Alcanzado(Vector2 centroOnda, float radioOnda)
    {
        if (_obstaculo == null) _obstaculo = GetComponent<Obstaculo>();
        // Without an Obstaculo, the reach is a circle. For example, a wave of radius 2 reaches a
        // centre up to 2.15 away with the default holgura.
        if (_obstaculo == null)
            return Vector2.Distance(centroOnda, transform.position) <= radioOnda + holguraAlcance;
        return _obstaculo.Bloquea(centroOnda, radioOnda + holguraAlcance);
    }

    /// <summary>Lo llama la onda cuando le da. Si no es de los rompibles por
    /// destello, solo tiembla con un golpe sordo.</summary>
    public void RecibirDestello(Vector3 desde)
    {
        if (Roto) return;
        // Plugs that don't break with a flash only shake and lose no hits, so a later RecibirGolpe
        // still needs the full count.
        if (!seRompeConDestello)
        {
            StartCoroutine(Temblor());
            GestorAudio.GolpeSordo();
            return;
        }
        RecibirGolpe(desde);
    }

    /// <summary>Un golpe cualquiera: resta uno y, al agotarlos, se rompe.</summary>
    public void RecibirGolpe(Vector3 desde)
    {
        if (Roto) return;
        GolpesRestantes--;
        if (GolpesRestantes > 0)
        {
            StartCoroutine(Temblor());
            GestorAudio.GolpeSordo();
            return;
        }
        Romper(desde);
    }

    /// <summary>Cae y revienta sin pasar por los golpes.</summary>
    public void Romper(Vector3 desde)
    {
        if (Roto) return;
        // Destroy only takes effect at the end of the frame. Setting Roto first stops a second
        // wave or ram from breaking it twice in the meantime.
        Roto = true;
        // Blocking stops at once rather than waiting for the destroy.
        if (_obstaculo != null) _obstaculo.enabled = false;
        GestorAudio.Fogonazo();
        GestorAudio.Crujido();
        GestorVibracion.Vibracion(0.9f, 0.5f, 0.45f);
        // Piedras saliendo despedidas desde la silueta del tapón.
        Vector2 tam = _obstaculo != null ? _obstaculo.tamano
            : (_sprite != null ? (Vector2)_sprite.bounds.size : Vector2.one);
        DerrumbeDeMuro.RomperEnPiedras(transform.position, tam, desde,
            colorPiedras, piedras,
            _sprite != null ? _sprite.sortingOrder : 6);
        Destroy(gameObject);
    }

    // Sacudida corta para el que todavía aguanta (varios golpes).
    private System.Collections.IEnumerator Temblor()
    {
        // A shake that starts during another keeps the first one's resting place, so the plug ends
        // where it was and the offsets never add up.
        if (_temblores++ == 0) _reposo = transform.position;
        Vector3 origen = _reposo;
        float t = 0f;
        while (t < 0.35f)
        {
            t += Time.deltaTime;
            // The shake amplitude fades linearly from 0.06 to 0 over 0.35 s. The line after the
            // loop restores the exact starting position.
            transform.position = origen + (Vector3)(Random.insideUnitCircle * 0.06f * (1f - t / 0.35f));
            yield return null;
        }
        transform.position = origen;
        _temblores--;
    }

    private void OnDrawGizmosSelected()
    {
        Obstaculo obs = GetComponent<Obstaculo>();
        // La caja real del Obstaculo más la holgura del alcance.
        Gizmos.color = new Color(1f, 0.55f, 0.2f, 0.8f);
        // The scale is left at one because the Obstaculo size already carries the object's scale.
        // The box grows by holguraAlcance on each side.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        if (obs != null)
            Gizmos.DrawWireCube(Vector3.zero, new Vector3(obs.tamano.x + 2f * holguraAlcance,
                obs.tamano.y + 2f * holguraAlcance, 0f));
    }
}
