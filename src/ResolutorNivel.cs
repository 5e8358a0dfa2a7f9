using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Resolutor del nivel: supervisa los Cristal de la escena y, cuando todos
/// están completados, cambia el estado global del nivel.
/// Si requiereOrden está activo, los cristales deben activarse según su indiceOrden.
/// </summary>
public class ResolutorNivel : MonoBehaviour
{
    private static ResolutorNivel _instancia;

    [Tooltip("Si está marcado, los cristales deben activarse según su indiceOrden (Nivel 7).")]
    public bool requiereOrden;

    public UnityEvent alCompletarTodas;
    public UnityEvent alFallarSecuencia;

    public static ResolutorNivel Instancia
    {
        get
        {
            if (_instancia == null)
            {
                // Lazy lookup, so callers that run before this Awake still get an instance.
                _instancia = FindFirstObjectByType<ResolutorNivel>();
            }
            return _instancia;
        }
        private set { _instancia = value; }
    }

    public bool Completado { get; private set; }

    private void Awake()
    {
        Instancia = this;
    }

    private void OnDestroy()
    {
        // Cleared only if this is the registered instance, so destroying a duplicate does not drop
        // the active one.
        if (Instancia == this)
        {
            Instancia = null;
        }
    }

    // Se lee en Start (no en Awake): así los cristales creados en Awake por otro componente
    // ya existen cuando se recoge la lista.
    private void Start()
    {
        // Sorted by indiceOrden, which SiguienteEnOrden relies on to find the next crystal.
        _cristales = FindObjectsByType<Cristal>(FindObjectsSortMode.None)
            .Where(c => c.cuentaParaElNivel)
            .OrderBy(c => c.indiceOrden)
            .ToList();
        if (_cristales.Count == 0)
        {
            // Nivel sin puzzle de cristales (flujo N19): la flor hogar no espera a nadie.
            Completado = true;
            Debug.Log("[Lumi] ResolutorNivel sin cristales: nivel sin puzzle de cristales, resuelto de salida.");
        }
    }

    private void Update()
    {
        if (Completado || _cristales.Count == 0)
        {
            return;
        }
        // This also completes the level when crystals are lit without IntentarActivar. A destroyed
        // crystal blocks completion.
        if (_cristales.All(c => c != null && c.Estado != EstadoCristal.Dormido))
        {
            CompletarNivel();
        }
    }

    public IReadOnlyList<Cristal> CristalesEnOrden() => _cristales;

    /// <summary>Llamado desde el botón de cada Cristal.</summary>
    public void IntentarActivar(Cristal cristal)
    {
        if (Completado)
        {
            return;
        }

        // A wrong pick turns off every crystal and raises alFallarSecuencia. When no crystal is
        // unlit, -1 is expected.
        if (requiereOrden && cristal.indiceOrden != SiguienteEnOrden())
        {
            ReiniciarSecuencia();
            alFallarSecuencia?.Invoke();
            return;
        }

        cristal.MarcarActivo();

        if (_cristales.All(c => c.Estado != EstadoCristal.Dormido))
        {
            CompletarNivel();
        }
    }

    private int SiguienteEnOrden()
    {
        // Returns the index of the first unlit crystal in ascending order. With repeated indices,
        // any crystal sharing it passes.
        for (int i = 0; i < _cristales.Count; i++)
        {
            if (_cristales[i].Estado == EstadoCristal.Dormido)
            {
                return _cristales[i].indiceOrden;
            }
        }
        return -1;
    }

    private void CompletarNivel()
    {
        Completado = true;
        foreach (var c in _cristales)
        {
            c.Completar();
        }
        alCompletarTodas?.Invoke();
        Debug.Log("[Lumi] Todos los cristales completados: la flor hogar resplandece.");
    }

    /// <summary>
    /// Reabre la secuencia: el nivel deja de estar completado y se reinician del todo los
    /// cristales (o, con `cuales`, solo los elegidos).
    /// </summary>
    public void ReabrirSecuencia(System.Func<Cristal, bool> cuales = null)
    {
        // Clearing Completado lets Update and IntentarActivar complete the level again.
        Completado = false;
        foreach (var c in _cristales)
        {
            if (c != null && (cuales == null || cuales(c)))
            {
                c.ReiniciarDelTodo();
            }
        }
    }

    private void ReiniciarSecuencia()
    {
        foreach (var c in _cristales)
        {
            c.Desactivar();
        }
        GestorAudio.GolpeSordo();
        GestorVibracion.Pinchazo();
    }

    // Los Cristal cuentaParaElNivel de la escena, recogidos UNA vez (Start).
    private List<Cristal> _cristales = new List<Cristal>();
}
