/*
 * Drives a door on a repeating clock: each frame it finds where the cycle stands, moves an opening
 * value toward 0 or 1 at a capped speed, eases it, and offsets the door from its Awake position
 * along the direction. Abierta reports true once the opening passes 0.6.
 */
using UnityEngine;

/// <summary>
/// Puerta a ritmo: pasa `tiempoCerrada` segundos cerrada y `tiempoAbierta` abierta,
/// retirándose en `direccion` con un ease-in-out durante `transicion` segundos.
/// </summary>
[RequireComponent(typeof(Obstaculo))]
public class PuertaRitmica : MonoBehaviour
{
    [Tooltip("Segundos que pasa CERRADA.")]
    public float tiempoCerrada = 3.0f;

    [Tooltip("Segundos que pasa ABIERTA.")]
    public float tiempoAbierta = 2.5f;

    [Tooltip("Segundos que tarda en apartarse o volver (el aviso visual).")]
    public float transicion = 0.9f;

    [Tooltip("Hacia dónde se retira al abrirse. Para la mitad de arriba, hacia arriba; para la de abajo, hacia abajo.")]
    public Vector2 direccion = Vector2.up;

    [Tooltip("Cuánto se retira, en unidades de mundo.")]
    public float recorrido = 1.6f;

    [Tooltip("Desfase inicial: dos puertas iguales no respiran a la vez.")]
    public float fase;

    public bool Abierta { get; private set; }

    Vector3 _sitioCerrada;
    float _apertura; // 0 = cerrada, 1 = abierta

    void Awake()
    {
        _sitioCerrada = transform.position;
    }

    void Update()
    {
        // With the defaults the period is 5.5 s; the 0.2 floor keeps Repeat from getting a zero or
        // negative length.
        float periodo = Mathf.Max(0.2f, tiempoCerrada + tiempoAbierta);
        // La fase desplaza el ciclo entero.
        float en = Mathf.Repeat(Time.time + fase, periodo);
        // With the defaults, en from 0 to 3 stays closed and above 3 opens.
        bool deberiaAbrir = en > tiempoCerrada;

        float velocidad = 1f / Mathf.Max(0.05f, transicion);
        _apertura = Mathf.MoveTowards(_apertura, deberiaAbrir ? 1f : 0f,
            velocidad * Time.deltaTime);

        float s = _apertura * _apertura * (3f - 2f * _apertura);
        transform.position = _sitioCerrada + (Vector3)(direccion.normalized * (recorrido * s));
        // It reads as open only once 60% of the way there, so the flag lags the motion in both
        // directions.
        Abierta = _apertura > 0.6f;
    }

    void OnDrawGizmosSelected()
    {
        // Hacia dónde se va a retirar.
        Gizmos.color = new Color(0.6f, 1f, 0.6f, 0.8f);
        Vector3 origen = Application.isPlaying ? _sitioCerrada : transform.position;
        Gizmos.DrawLine(origen, origen + (Vector3)(direccion.normalized * recorrido));
    }
}
