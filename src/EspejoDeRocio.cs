using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gotas de rocío que hacen de espejo: reflejan el rayo que pasa cerca de su centro.
/// El remolino del jugador las gira despacio mientras está cerca; al soltarlo se frenan solas.
/// Mismo tono: estructura por código, rayo con RayoDeCristal.
/// </summary>
public class EspejoDeRocio : MonoBehaviour
{
    /// <summary>
    /// Filled by OnEnable and emptied by OnDisable, so it only holds enabled drops.
    /// </summary>
    public static readonly List<EspejoDeRocio> Instancias = new List<EspejoDeRocio>();

    [Tooltip("Radio de la gota: el rayo que pase a menos de esto se refleja.")]
    public float radio = 0.55f;
    [Tooltip("Velocidad a la que gira mientras le da el remolino (grados por segundo). MUY despacio a propósito: con 70 no había manera de ajustar el ángulo, y 24 seguía yéndose de largo — Quararel lo pidió a la mitad (ago-20). A 12°/s da tiempo a ver a dónde apunta el rayo antes de pasarse. Sin imán de ángulo (Quararel, 1-sep): se queda exactamente donde lo dejas.")]
    public float velocidadGiro = 12f;
    [Tooltip("Distancia a la que le llega el remolino del jugador.")]
    public float alcanceDelViento = 1.9f;
    [Tooltip("Cuánto hay que apretar el gatillo del remolino para que la lente gire.")]
    [Range(0f, 1f)]
    public float umbralRemolino = 0.15f;
    [Tooltip("Se frena solo al soltar el remolino (0 = sigue girando, 1 = se para en seco).")]
    [Range(0f, 1f)]
    public float frenado = 0.25f;

    private float _giro;

    public Vector2 Normal => transform.up;

    private void OnEnable() => Instancias.Add(this);
    private void OnDisable() => Instancias.Remove(this);

    private void Update()
    {
        var sistema = SistemaViento.Instancia;
        var entrada = EntradaJoyCon.Instancia;

        if (sistema != null && entrada != null && entrada.Brisa > umbralRemolino &&
            Vector2.Distance(sistema.PosicionViento, transform.position) <= alcanceDelViento)
        {
            // The speed is set, not accumulated: it stays at velocidadGiro, with the sign
            // SentidoRemolino gives.
            _giro = velocidadGiro * entrada.SentidoRemolino;
        }
        else
        {
            // Braking applies once per frame. Example with frenado 0.25: 12, 9, 6.75, 5.06 and so
            // on, dropping under 1 and snapping to 0 after nine frames.
            _giro *= 1f - frenado;
            if (Mathf.Abs(_giro) < 1f) _giro = 0f;
        }

        if (Mathf.Abs(_giro) > 0f) transform.Rotate(0f, 0f, _giro * Time.deltaTime);
    }

    /// <summary>
    /// Si el rayo (origen + dirección × largo) pasa a menos del radio, devuelve la reflexión.
    /// </summary>
    public bool Refleja(Vector2 origen, Vector2 direccion, float largo, out Vector2 impacto, out Vector2 salida)
    {
        impacto = Vector2.zero;
        salida = direccion;
        Vector2 centro = transform.position;

        // t is a distance along the ray only if direccion is normalized. t ≤ 0.01 rejects drops
        // behind or at the start, so a ray leaving this drop does not hit it again.
        float t = Vector2.Dot(centro - origen, direccion);
        if (t <= 0.01f || t > largo) return false;

        Vector2 c = origen + direccion * t;
        if (Vector2.Distance(centro, c) > radio) return false;

        // The reflection starts from the centre, not from a point on the rim.
        impacto = centro;
        // Normal is transform.up, so turning the drop turns the mirror.
        salida = Vector2.Reflect(direccion, Normal).normalized;
        return true;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.6f, 0.9f, 1f, 0.8f);
        Gizmos.DrawWireSphere(transform.position, radio);
        Gizmos.DrawLine(transform.position, transform.position + (Vector3)(Normal * 1.2f));
    }
}
