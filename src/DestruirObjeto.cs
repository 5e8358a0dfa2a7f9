using UnityEngine;

public class DestruirObjeto : MonoBehaviour
{
    public float tiempoActivo = 10f; // Segundos antes de que se destruya solo
    public string etiquetaJugador = "Player";

    /// <summary>
    /// The object is removed after tiempoActivo seconds even if never touched. Touching the player
    /// first destroys it at once, through either a collision or a trigger.
    /// </summary>
    void Start()
    {
        // 1. Autodestrucción secundaria por seguridad
        Destroy(gameObject, tiempoActivo);
    }

    // Caso A: Si el objeto no tiene Collider de tipo Trigger
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag(etiquetaJugador))
        {
            Eliminar();
        }
    }

    // Caso B: Si el objeto actúa como un sensor Trigger
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(etiquetaJugador))
        {
            Eliminar();
        }
    }

    private void Eliminar()
    {
        Destroy(gameObject); // Se destruye a sí mismo
    }
}
