using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Puzzle de cristales: se completa cuando todos los <see cref="cristales"/> (con
/// cuentaParaElNivel desmarcado) están activos. Si <see cref="requiereOrden"/>, hay que
/// activarlos por su indiceOrden; un fallo reinicia la secuencia entera. El remate es la
/// <see cref="barrera"/> de ramas, que se abre cuando el puzzle se resuelve.
/// </summary>
public class ConstelacionCristales : MonoBehaviour
{
    [Tooltip("Cristales del puzzle (hijos de este GO, cada uno con cuentaParaElNivel desmarcado).")]
    public Cristal[] cristales;
    [Tooltip("Si está marcado, deben activarse según su indiceOrden; un fallo reinicia la secuencia.")]
    public bool requiereOrden;
    [Tooltip("Barrera de hojas y ramas que se abre al completarse el puzzle.")]
    public BarreraRamas barrera;
    public UnityEvent alCompletar;
    public UnityEvent alFallarSecuencia;

    public bool Completado { get; private set; }

    /// <summary>
    /// Lo llaman los cristales al intentar activarse. Sin orden, se marcan activos;
    /// con orden, un cristal fuera de turno hace que se apaguen todos y empiecen de cero.
    /// </summary>
    public void IntentarActivar(Cristal cristal)
    {
        if (Completado)
        {
            return;
        }

        // The expected crystal is the lowest indiceOrden still Dormido, or −1 if none. Any other
        // crystal switches off the whole set.
        if (requiereOrden && cristal.indiceOrden != SiguienteEnOrden())
        {
            foreach (Cristal otro in cristales)
            {
                if (otro != null)
                {
                    otro.Desactivar();
                }
            }
            alFallarSecuencia?.Invoke();
            return;
        }

        cristal.MarcarActivo();
    }

    private int SiguienteEnOrden()
    {
        Cristal siguiente = null;
        foreach (Cristal c in cristales)
        {
            // Null entries are skipped here, but in Update a null entry blocks completion forever.
            if (c == null || c.Estado != EstadoCristal.Dormido)
            {
                continue;
            }
            if (siguiente == null || c.indiceOrden < siguiente.indiceOrden)
            {
                siguiente = c;
            }
        }
        return siguiente != null ? siguiente.indiceOrden : -1;
    }

    private void Update()
    {
        if (Completado || cristales == null || cristales.Length == 0)
        {
            return;
        }

        for (int i = 0; i < cristales.Length; i++)
        {
            if (cristales[i] == null)
            {
                // Completion is re-checked every frame. Any null or Dormido crystal postpones it.
                return;
            }
            if (cristales[i].Estado == EstadoCristal.Dormido)
            {
                return;
            }
        }

        // This is set before the side effects so completion fires only once. Every crystal is
        // known to be non-null by this point.
        Completado = true;
        foreach (Cristal cristal in cristales)
        {
            cristal.Completar();
        }
        // Acorde de resolución del puzzle y vibración.
        GestorAudio.AcordeResolucion();
        GestorVibracion.Vibracion(0.5f, 0.35f, 0.6f);
        // El remate: se abre la barrera de ramas.
        if (barrera != null)
        {
            barrera.Abrir();
        }
        alCompletar?.Invoke();
    }
}
