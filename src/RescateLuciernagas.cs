using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contabilidad del rescate de luciérnagas del banco de vapor (Nivel 3, Crónica XIII):
/// cuando todas han salido de su fase perdida, DISUELVE LA NIEBLA EXPLOTANDO — el vapor
/// estalla en bocanadas de izquierda a derecha mientras se desvanece y, al final, el grupo
/// se apaga.
/// </summary>
public class RescateLuciernagas : MonoBehaviour
{
    [Tooltip("Las luciérnagas perdidas del banco de vapor.")]
    public LuciernagaPerdida[] luciernagas;

    [Tooltip("El grupo CampoNiebla del banco de vapor (se disuelve al rescatarlas).")]
    public CampoNiebla vapor;

    [Tooltip("La flor madre: destino de las rescatadas.")]
    public Transform flor;

    [Tooltip("Sprite de mota para las bocanadas de la disolución (Glow.png).")]
    public Sprite spriteEstallido;

    [Tooltip("Segundos de drenaje del vapor al disolverse.")]
    public float duracionDisolucion = 1.6f;

    public bool Completado { get; private set; }

    private void Start()
    {
        if (luciernagas == null)
        {
            return;
        }
        foreach (var l in luciernagas)
        {
            // Only empty slots are filled, so a firefly's own flor is kept.
            if (l != null && l.flor == null)
            {
                l.flor = flor;
            }
        }
    }

    private void Update()
    {
        if (Completado || luciernagas == null || luciernagas.Length == 0)
        {
            return;
        }
        foreach (var l in luciernagas)
        {
            // A null entry also stops the check, so every slot must hold a firefly for the rescue
            // to complete.
            if (l == null || l.Fase == LuciernagaPerdida.Estado.Dormida)
            {
                return;
            }
        }
        // Set before the effects so they fire only once.
        Completado = true;
        GestorAudio.AcordeResolucion();
        GestorVibracion.Vibracion(0.5f, 0.35f, 0.8f);
        if (vapor != null)
        {
            StartCoroutine(DisolverVapor());
        }
    }

    // Las bocanadas salen de IZQUIERDA a DERECHA (en cascada, una cada 0,12 s) MIENTRAS
    // el vapor se disipa; al terminar, el grupo se apaga.
    private IEnumerator DisolverVapor()
    {
        var circulos = new List<CirculoNiebla>(vapor.GetComponentsInChildren<CirculoNiebla>());
        circulos.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
        int lanzadas = 0;
        float t = 0f;
        while (t < duracionDisolucion)
        {
            t += Time.deltaTime;
            // One puff every 0.12 s, with the first launched at once. At t = 0.3, three have gone.
            // Within the default 1.6 s, at most 14 launch.
            int tocan = Mathf.Min(circulos.Count, Mathf.FloorToInt(t / 0.12f) + 1);
            while (lanzadas < tocan)
            {
                var c = circulos[lanzadas];
                EstallidoNiebla.Lanzar(c.transform.position, c.RadioMundo, vapor.colorNiebla,
                    spriteEstallido, 9, 31);
                lanzadas++;
            }
            // Cada círculo recibe su parte de drenaje en cada frame.
            foreach (var c in circulos)
            {
                c.RecibirSustain(3f * Time.deltaTime);
            }
            yield return null;
        }
        // The group is switched off when the drain time ends, whatever the circles' state.
        vapor.gameObject.SetActive(false);
    }
}
