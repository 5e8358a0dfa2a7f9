using UnityEngine;
using System.Collections;

/// <summary>
/// Aplica una LevelDefinition a la escena: configura los resolutores y los
/// sistemas, y da la pista inicial.
/// </summary>
public class CargadorNivel : MonoBehaviour
{
    [Tooltip("Definición del nivel a aplicar en esta escena.")]
    public LevelDefinition definicion;

    /// <summary>
    /// Each system is optional; a missing one simply keeps its scene values.
    /// </summary>
    private void Start()
    {
        if (definicion == null)
        {
            Debug.LogWarning("[Lumi] CargadorNivel sin LevelDefinition asignada.");
            return;
        }

        // Resolutores en escena
        var resolutor = ResolutorNivel.Instancia;
        if (resolutor != null)
        {
            resolutor.requiereOrden = definicion.requiereOrden;
        }

        // Lumi
        var personaje = Object.FindFirstObjectByType<ComportamientoLumi>();
        if (personaje != null)
        {
            personaje.velocidadMaxima = definicion.velocidadLumi;
        }

        // Linterna
        var linterna = HazDeLuz.Instancia;
        // The flashlight configuration is replaced only when the definition provides one;
        // otherwise the scene's own one stays.
        if (linterna != null && definicion.configuracionLinterna != null)
        {
            linterna.configuracion = definicion.configuracionLinterna;
        }

        // Viento
        var viento = SistemaViento.Instancia;
        if (viento != null)
        {
            viento.fuerzaPuff = definicion.fuerzaPuff;
            viento.drenajeSustain = definicion.drenajeSustain;
            viento.radioAccion = definicion.radioAccionViento;
        }

        // Pista inicial: los cristales se señalan uno tras otro en su orden.
        if (definicion.mostrarPistaInicial)
        {
            StartCoroutine(ReproducirPistaInicial());
        }
    }

    private IEnumerator ReproducirPistaInicial()
    {
        // WaitForSeconds uses scaled time, so a pause also delays the hint sequence.
        yield return new WaitForSeconds(1f);

        var resolutor = ResolutorNivel.Instancia;
        // Without a resolver there are no crystals in order, so no hint is shown.
        if (resolutor == null) yield break;

        foreach (var cristal in resolutor.CristalesEnOrden())
        {
            cristal.MostrarPista();
            // intervaloPista is read on every step, so changing it mid-sequence takes effect at
            // the next crystal.
            yield return new WaitForSeconds(definicion.intervaloPista);
        }
    }
}
