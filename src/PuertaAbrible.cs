using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puerta que se aparta de su sitio al abrirse, recorriendo `recorrido` con un
/// ease-in-out, y vuelve a su posición al cerrarse.
/// </summary>
public class PuertaAbrible : MonoBehaviour
{
    [Tooltip("Hacia dónde se corre al abrirse, en unidades de mundo (normalmente hacia fuera de pantalla).")]
    public Vector2 recorrido = new Vector2(0f, 3.2f);

    [Tooltip("Se abre nada más empezar (para dejarla montada abierta en el editor).")]
    public bool abiertaDeSalida;

    [Tooltip("Segundos que tarda en apartarse del todo.")]
    public float duracion = 1.1f;

    public bool Abierta { get; private set; }

    /// <summary>Las puertas abribles vivas.</summary>
    public static readonly List<PuertaAbrible> Instancias = new List<PuertaAbrible>();

    void OnEnable() { Instancias.Add(this); }
    void OnDisable() { Instancias.Remove(this); }

    Vector3 _cerrada;
    float _avance;

    void Start()
    {
        // The closed spot is whatever position the door holds at Start, even when it begins open,
        // so place it closed in the scene.
        _cerrada = transform.position;
        if (abiertaDeSalida)
        {
            Abierta = true;
            _avance = 1f;
            transform.position = _cerrada + (Vector3)recorrido;
        }
    }

    void Update()
    {
        float objetivo = Abierta ? 1f : 0f;
        if (Mathf.Approximately(_avance, objetivo)) return;

        // Progress runs 0 to 1 in `duracion` seconds (1.1 s by default). The 0.05 floor keeps a
        // zero or negative duration from dividing by zero.
        _avance = Mathf.MoveTowards(_avance, objetivo,
            Time.deltaTime / Mathf.Max(0.05f, duracion));
        // Ease-in-out: ni salta de golpe ni resbala.
        float s = _avance * _avance * (3f - 2f * _avance);
        transform.position = _cerrada + (Vector3)(recorrido * s);
    }

    /// <summary>Abre la puerta y suena la selección.</summary>
    public void Abrir()
    {
        // An already open door returns here, so the sound plays only on a real opening.
        if (Abierta) return;
        Abierta = true;
        GestorAudio.Seleccionar();
    }

    /// <summary>Vuelve a cerrarse.</summary>
    public void Cerrar() => Abierta = false;

    void OnDrawGizmosSelected()
    {
        // Hacia dónde se va a abrir.
        Gizmos.color = new Color(0.6f, 1f, 0.8f, 0.7f);
        // While playing, the transform has moved, so the gizmo starts from the stored closed spot.
        Vector3 origen = Application.isPlaying ? _cerrada : transform.position;
        Gizmos.DrawLine(origen, origen + (Vector3)recorrido);
        Gizmos.DrawWireSphere(origen + (Vector3)recorrido, 0.3f);
    }
}
