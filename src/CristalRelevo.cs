using UnityEngine;

/// <summary>
/// El rayo que sale de un cristal viaja hasta el siguiente y lo despierta: el nivel pasa a ser un CAMINO.
/// Pieza que se cuelga del cristal que ha de despertar: cuando un rayo de otro cristal le pasa cerca
/// durante un momento, lo enciende y activa su propio rayo.
///
///   • Con <see cref="soloMientrasLeLlega"/>: emite solo MIENTRAS le llega el rayo; si el anterior deja
///     de darle, se apaga y apaga a los de detrás.
///   • Sin él: una vez encendido se queda encendido.
///
/// Bajo la niebla densa no se despierta. Un rayo que depende de este mismo cristal no cuenta como apoyo.
/// </summary>
[RequireComponent(typeof(Cristal))]
public class CristalRelevo : MonoBehaviour
{
    [Tooltip("A qué distancia del centro tiene que pasarle el rayo para despertarlo.")]
    public float radioSensible = 0.75f;
    [Tooltip("Segundos que tarda en prender desde que le llega el rayo: se ve la cadena avanzar.")]
    public float retardo = 0.35f;
    [Tooltip("El rayo que dispara este cristal al despertar (normalmente el suyo propio).")]
    public RayoDeCristal miRayo;
    [Tooltip("Marcado (Quararel, 8-dic: \"es una cadena\"): solo emite MIENTRAS le llega el rayo del anterior; si el anterior deja de darle, se apaga y apaga a los de detrás. Desmarcado: una vez encendido se queda encendido (como antes).")]
    public bool soloMientrasLeLlega = true;
    [Tooltip("Segundos sin rayo antes de apagarse (evita parpadeos al girar el cristal anterior).")]
    public float graciaAlApagar = 0.12f;

    private Cristal _cristal;
    private float _recibiendo;
    private float _sinRayo;
    private bool _encendido;
    private RayoDeCristal _fuente; // el rayo que lo ha despertado: para no colgarse de sí mismo

    public bool Encendido => _encendido;

    private void Awake()
    {
        _cristal = GetComponent<Cristal>();
        if (miRayo == null) miRayo = GetComponent<RayoDeCristal>();
        // The relay's ray stays off until the crystal is woken.
        if (miRayo != null) miRayo.enabled = false;
    }

    private void Update()
    {
        // If something else put the crystal to sleep, only the ray goes off and the crystal is
        // left as it is.
        if (_encendido)
        {
            // Dormido por su cuenta o tumbado por la niebla: deja de emitir.
            if (_cristal.Estado == EstadoCristal.Dormido) Apagar(dormirCristal: false);
            else if (soloMientrasLeLlega)
            {
                if (MeDaUnRayo()) { _sinRayo = 0f; return; }
                else
                {
                    _sinRayo += Time.deltaTime;
                    // A gap shorter than graciaAlApagar (0.12 s by default) is ignored.
                    if (_sinRayo < graciaAlApagar) return;
                    Apagar(dormirCristal: true); // se rompe la cadena: pierde su luz y ya no riega a los de detrás
                }
            }
            else return;
        }

        // Un cristal bajo la niebla densa ni se despierta aunque le pase el rayo.
        if (_cristal.laNieblaLoDesactiva && CampoNiebla.PuntoBloqueadoQueApaga(transform.position))
        {
            _recibiendo = 0f;
            return;
        }

        if (!MeDaUnRayo())
        {
            _recibiendo = 0f;
            // In chain mode an Activo crystal with no incoming ray is put back to sleep, even if
            // its own light sensor charged it.
            if (soloMientrasLeLlega && _cristal.Estado == EstadoCristal.Activo)
                _cristal.Desactivar(); // si deja de llegarle el rayo, vuelve a dormido
            return;
        }

        // The ray must arrive for retardo seconds in a row; a single frame without it restarts the
        // count at 0.
        _recibiendo += Time.deltaTime;
        if (_recibiendo < retardo) return;

        _encendido = true;
        _sinRayo = 0f;
        // Only a dormant crystal is marked active, so Completado is never downgraded.
        if (_cristal.Estado == EstadoCristal.Dormido) _cristal.MarcarActivo();
        if (miRayo != null) miRayo.enabled = true;
        GestorAudio.Chispa();
        GestorVibracion.Cristal();
    }

    /// <summary>Deja de emitir (y, si toca, se queda el cristal otra vez dormido).</summary>
    private void Apagar(bool dormirCristal)
    {
        _encendido = false;
        _recibiendo = 0f;
        _sinRayo = 0f;
        _fuente = null;
        if (miRayo != null) miRayo.enabled = false;
        if (dormirCristal && _cristal.Estado == EstadoCristal.Activo) _cristal.Desactivar();
    }

    /// <summary>¿Le llega el rayo activo de otro cristal que no dependa de este? Guarda el rayo en <see cref="_fuente"/>.</summary>
    private bool MeDaUnRayo()
    {
        var rayos = RayoDeCristal.Instancias;
        for (int i = 0; i < rayos.Count; i++)
        {
            var r = rayos[i];
            // The relay's own ray and any ray on this same object never count.
            if (r == null || !r.enabled || r == miRayo || r.gameObject == gameObject) continue;
            if (r.DistanciaAlRayo(transform.position) > radioSensible) continue;
            if (DependeDeMi(r)) continue;
            // The first qualifying ray in Instancias order becomes the source.
            _fuente = r;
            return true;
        }
        _fuente = null;
        return false;
    }

    /// <summary>¿El rayo <paramref name="r"/> está encendido gracias a este cristal? Sigue la cadena de fuentes
    /// hacia atrás, hasta 32 pasos.</summary>
    private bool DependeDeMi(RayoDeCristal r)
    {
        // The 32-step limit ends the walk even if the chain of sources loops.
        for (int paso = 0; paso < 32 && r != null; paso++)
        {
            var quienLoDespierto = r.GetComponent<CristalRelevo>();
            if (quienLoDespierto == null) return false; // el origen no es de relevo
            if (quienLoDespierto == this) return true;
            // An unlit relay has had its source cleared, so the chain stops there.
            if (!quienLoDespierto._encendido) return false; // apagado: no depende de mí
            r = quienLoDespierto._fuente; // sigue hacia el rayo que lo despertó
        }
        return false;
    }


    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.9f, 0.6f, 0.7f);
        Gizmos.DrawWireSphere(transform.position, radioSensible);
        var r = miRayo != null ? miRayo : GetComponent<RayoDeCristal>();
        if (r != null) Gizmos.DrawLine(transform.position, transform.position + (Vector3)r.DireccionSalida * 3f);
    }
}
