using UnityEngine;

public class GeneradorObjetos : MonoBehaviour
{
    [Header("Configuración de Spawn")]
    [SerializeField] private GameObject objetoPrefab;

    [Header("Rango de Aleatoriedad (Opcional)")]
    [SerializeField] private float radioAleatorio = 0f; // 0 aparece exacto, 2 aparece en un área de 2m

    // Start is called before the first frame update
    void Start()
    {
        // Repetir la función SpawnObjeto cada 'intervaloSpawn' segundos
        InvokeRepeating("SpawnObjeto", 0.5f, intervaloSpawn);
    }

    /// <summary>
    /// This is read once in Start, so changing it at runtime leaves the repeat rate unchanged. The
    /// first spawn comes 0.5 s after start.
    /// </summary>
    [SerializeField] private float intervaloSpawn = 2f;

void SpawnObjeto()
{
    // Spread is a square on the XZ plane, not a circle. With 2, each axis gets up to ±2 m and Y
    // stays unchanged.
    if (objetoPrefab == null) return;

    // Calcular posición (con pequeña variación aleatoria opcional)
    Vector3 posicionFinal = transform.position + new Vector3(
        Random.Range(-radioAleatorio, radioAleatorio),
        0f,
        Random.Range(-radioAleatorio, radioAleatorio)
    );

    // Instanciar el objeto
    Instantiate(objetoPrefab, posicionFinal, transform.rotation);
}
}
