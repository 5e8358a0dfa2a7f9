using UnityEngine;

/// <summary>
/// Si el jugador no ha encendido ningún cristal en los primeros segundos, los
/// cristales sin activar muestran su pista, y se repite cada cierto intervalo.
/// En cuanto se enciende uno, el componente se apaga.
/// </summary>
public class SugerenciaInicial : MonoBehaviour
{
    [Tooltip("Segundos de inactividad (sin encender ningún cristal) antes del primer empujón.")]
    public float segundosAntesDePista = 8f;

    [Tooltip("Segundos entre empujones mientras el jugador siga sin encender nada.")]
    public float intervaloRepeticion = 4f;

    private Cristal[] _cristales;
    private float _tiempo;
    private float _proximoEmpujon;

    private void Start()
    {
        _cristales = FindObjectsByType<Cristal>(FindObjectsSortMode.None);
        // With no crystals in the scene there is nothing to hint at, so the component switches
        // itself off for good.
        if (_cristales == null || _cristales.Length == 0) { enabled = false; return; }
        _proximoEmpujon = segundosAntesDePista;
    }

    private void Update()
    {
        // Alguien encendió un cristal: la sugerencia ya no hace falta.
        foreach (Cristal c in _cristales)
        {
            if (c != null && c.Estado != EstadoCristal.Dormido)
            { enabled = false; return; }
        }

        _tiempo += Time.deltaTime;
        // _tiempo counts from Start. With the defaults, nudges come at 8 s, then 12, 16 and so on.
        if (_tiempo < _proximoEmpujon) return;

        bool algunaPista = false;
        foreach (Cristal c in _cristales)
        {
            if (c == null || c.Estado != EstadoCristal.Dormido) continue;
            c.MostrarPista();
            algunaPista = true;
        }
        // The sound plays once per nudge, and only if at least one crystal actually showed its
        // hint.
        if (algunaPista) GestorAudio.DestelloPista();

        _proximoEmpujon = _tiempo + intervaloRepeticion;
    }
}
