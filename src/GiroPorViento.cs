using UnityEngine;

/// <summary>
/// Hace girar un objeto mientras el remolino del jugador le llega: NO gira
/// solo en ningún momento. Al soltar el remolino se frena y se queda donde
/// esté. Si en el prefab lo lleva también un Cristal, marcar "Solo
/// despierto" — si no, gira aunque el cristal esté dormido.
/// </summary>
public class GiroPorViento : MonoBehaviour
{
    [Tooltip("Velocidad a la que gira mientras le da el remolino (grados por " +
             "segundo). Los 12°/s son los de la lente: da tiempo a ver a dónde " +
             "apunta el rayo antes de pasarse.")]
    public float velocidadGiro = 12f;
    [Tooltip("Distancia a la que le llega el remolino del jugador.")]
    public float alcanceDelViento = 1.9f;
    [Tooltip("Solo gira si el cristal está DESPIERTO (si el objeto lleva " +
             "Cristal). Desmarcado, gira también dormido.")]
    public bool soloDespierto;
    [Tooltip("Cuánto hay que apretar el gatillo del remolino para que gire.")]
    [Range(0f, 1f)]
    public float umbralRemolino = 0.15f;
    [Tooltip("Se frena solo al soltar el remolino (0 = sigue girando, " +
             "1 = se para en seco).")]
    [Range(0f, 1f)]
    public float frenado = 0.25f;

    public bool Girando { get; private set; }

    Cristal _cristal;
    float _giro;

    void Awake()
    {
        _cristal = GetComponent<Cristal>();
    }

    void Update()
    {
        SistemaViento viento = SistemaViento.Instancia;
        EntradaJoyCon joyCon = EntradaJoyCon.Instancia;
        // soloDespierto only matters when the object carries a Cristal. The spin also needs the
        // wind, the Joy-Con, enough trigger and the gust within range.
        bool activo = (!soloDespierto || _cristal == null || _cristal.Estado != EstadoCristal.Dormido)
            && viento != null && joyCon != null
            && joyCon.Brisa > umbralRemolino
            && Vector2.Distance(viento.PosicionViento, transform.position) <= alcanceDelViento;

        if (activo)
        {
            // The speed is set at once with no ramp-up. SentidoRemolino gives the direction.
            _giro = velocidadGiro * joyCon.SentidoRemolino;
        }
        else                                    // se frena y se queda donde esté
        {
            // frenado is applied once per frame, not per second. At 0.25 and 12°/s, the speed
            // falls under 1°/s after 9 frames.
            _giro *= 1f - frenado;
            // The snap to zero ends the decay, so Rotate stops being called.
            if (Mathf.Abs(_giro) < 1f) _giro = 0f;
        }
        // Girando reflects the wind only. A leftover spin that is still slowing down reports
        // false.
        Girando = activo;
        if (Mathf.Abs(_giro) > 0f) transform.Rotate(0f, 0f, _giro * Time.deltaTime);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.6f, 0.9f, 1f, 0.5f);
        Gizmos.DrawWireSphere(transform.position, alcanceDelViento);
    }
}
