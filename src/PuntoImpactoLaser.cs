using UnityEngine;

public class PuntoImpactoLaser : MonoBehaviour
{
    [Header("Configuración del Rayo")]
    public Transform puntoOrigen;       // Arrastra aquí la puntaLeft_001
    public float distanciaMax = 50f;
    public LayerMask capaSuelo;         // Asegúrate de que coincida con tu suelo (Default)

    [Header("Referencia del Indicador")]
    public GameObject esferaIndicadora; // Arrastra la esfera roja

    /// <summary>
    /// While the origin is unassigned, this logs an error every frame.
    /// </summary>
    void Update()
    {
        if (puntoOrigen == null)
        {
            Debug.LogError("⚠️ ERROR: No has asignado el 'Punto Origen' en el Inspector.");
            return;
        }

        LanzarRayo();
    }

void LanzarRayo()
{
    // Dibujar línea amarilla larga en la ventana Scene siempre
    Debug.DrawRay(puntoOrigen.position, puntoOrigen.forward * distanciaMax, Color.yellow);

    RaycastHit hit;

    // Only colliders in capaSuelo within distanciaMax move the marker, which sits on the first hit
    // point.
    if (Physics.Raycast(puntoOrigen.position, puntoOrigen.forward, out hit, distanciaMax, capaSuelo))
    {
        if (esferaIndicadora != null)
        {
            esferaIndicadora.SetActive(true);
            esferaIndicadora.transform.position = hit.point;
        }
    }
    else
    {
        if (esferaIndicadora != null) esferaIndicadora.SetActive(false);
        CheckNoHitReason();
    }
}

/// <summary>
/// This diagnostic ray ignores capaSuelo and reaches 1000 units. It reports the first collider on
/// the default raycast layers, or a message when nothing is hit.
/// </summary>
void CheckNoHitReason()
{
    // Comprobación táctica: Si el rayo pega a algo pero no puntúa, te lo va a decir en la consola
    RaycastHit checkHit;
    if (Physics.Raycast(puntoOrigen.position, puntoOrigen.forward, out checkHit, 1000f))
    {
        Debug.LogWarning($"❓ AVISO: El rayo toca a '{checkHit.collider.name}', pero NO está en la capa correcta (LayerMask).");
    }
    else
    {
        Debug.Log("☁️ INFO: El rayo no está tocando absolutamente nada en su camino.");
    }
}
}
