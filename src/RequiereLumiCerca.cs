using UnityEngine;

/// <summary>
/// Hace que un cristal-sensor de puzzle (Flor de noche) SOLO pueda cargarse con Lumi
/// pegada al cristal (≤ radio) y, si hay guardián, con este fuera de su radio de custodia.
/// Mientras no se cumpla y el sensor no esté activado, su carga se reinicia cada frame.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class RequiereLumiCerca : MonoBehaviour
{
    [Tooltip("Distancia máxima de Lumi al punto para que el sensor pueda cargarse.")]
    public float radio = 1.2f;

    [Tooltip("Opcional: guardián (la araña) — si está a menos de radioGuardian del punto, " +
             "el sensor tampoco puede cargarse: hay que atraerla lejos.")]
    public Transform guardian;

    [Tooltip("Radio de custodia del guardián alrededor del punto.")]
    public float radioGuardian = 2f;

    private LightSensitive _sensor;
    private ComportamientoLumi _lumi;

    /// <summary>Lumi está dentro del radio del punto.</summary>
    public bool LumiCerca { get; private set; }

    /// <summary>El guardián está en su radio: el sensor no puede cargarse.</summary>
    public bool GuardianEncima { get; private set; }

    private void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        // N47: el sensor lleva siempre un LlamaAnclaje; se añade si falta.
        if (GetComponent<LlamaAnclaje>() == null) gameObject.AddComponent<LlamaAnclaje>();
    }

    private void Update()
    {
        if (_lumi == null)
        {
            // Lumi is searched for every frame until found. Until then the sensor is not held
            // back.
            _lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (_lumi == null) return;
        }
        LumiCerca = Vector2.Distance(_lumi.transform.position, transform.position) <= radio;
        // An inactive guardian counts as absent.
        GuardianEncima = guardian != null && guardian.gameObject.activeInHierarchy
                         && Vector2.Distance(guardian.position, transform.position) <= radioGuardian;
        if (!LumiCerca || GuardianEncima)
        {
            // The reset applies only before activation. Once activated, the sensor stays so even
            // if Lumi leaves or the guardian returns.
            if (!_sensor.Activado)
            {
                _sensor.Reiniciar();
            }
        }
    }
}
