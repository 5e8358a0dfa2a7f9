using UnityEngine;

public class ActivadorPorContacto : MonoBehaviour
{
    [Header("Configuración de Referencias")]
    [SerializeField] private GameObject objetoAControlar; // Grupo o Emisor de partículas

    /// <summary>
    /// The controlled object starts hidden whatever its scene state. It is shown only while a
    /// collider tagged etiquetaObjetivo is inside this trigger, and trigger callbacks need a
    /// Rigidbody on one side.
    /// </summary>
    private void Start()
    {
        // 1. Desactivar el grupo completo al inicio del juego
        if (objetoAControlar != null)
        {
            objetoAControlar.SetActive(false);
        }
        else
        {
            Debug.LogWarning("No has asignado el 'Objeto A Controlar' en el Inspector de " + gameObject.name);
        }
    }
    [SerializeField] private string etiquetaObjetivo = "Player"; // La etiqueta que debe tener el personaje

    // 2. Activar cuando el objetivo entra
    private void OnTriggerEnter(Collider other)
    {
        // 1. Confirmamos que el motor físico detecta algo (verá en consola el nombre)
        Debug.Log("Objeto detectado: " + other.name);

        // 2. Comprobamos si tiene la etiqueta 'Player'
        if (other.CompareTag(etiquetaObjetivo))
        {
            // 3. Activamos el GameObject padre (el que tiene el emisor o los efectos)
            objetoAControlar.SetActive(true);
        }
    }

    // 3. Desactivar cuando el objetivo se aleja
    private void OnTriggerExit(Collider other)
    {
        Debug.Log("Objeto salió del área: " + other.name);
        // Any tagged collider leaving hides the object, even if another tagged collider is still
        // inside.
        if (other.CompareTag(etiquetaObjetivo))
        {
            objetoAControlar.SetActive(false);
        }
    }
}
