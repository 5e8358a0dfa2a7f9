using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;

/// <summary>
/// La coreografía silenciosa del final. Al completarse el nivel (<see cref="ResolutorNivel.alCompletarTodas"/>)
/// se llama a <see cref="Lanzar"/>. Primero baja por la ruta una cascada de pulsos dorados, cristal a cristal.
/// Luego viene un zoom corto de contemplación hacia la flor madre con una subida de la luz global. Al final
/// todo vuelve a su sitio. No hay sonido ni cartel: toda la fiesta es silencio, zoom y luz.
/// </summary>
public class CoreografiaFinal : MonoBehaviour
{
    void Start()
    {
        var resolutor = ResolutorNivel.Instancia;
        // Without a ResolutorNivel instance at Start, nothing calls Lanzar.
        if (resolutor != null) resolutor.alCompletarTodas.AddListener(Lanzar);
    }

    private bool _lanzada;
    [Tooltip("Sprite de mota para los brotes dorados (Glow.png).")]
    public Sprite spriteMotas;

    [Header("Cámara")]
    [Tooltip("Tamaño ortográfico del zoom de contemplación (base: 5).")]
    public float zoomObjetivo = 4.3f;
    [Tooltip("Magnitud de la deriva del centro de cámara hacia la flor madre.")]
    public float derivaHaciaFlor = 1.2f;
    public float duracionZoom = 2.5f;
    public float sosten = 2f;

    [Header("Cascada")]
    [Tooltip("Segundos entre el pulso de un cristal y el siguiente.")]
    public float cadenciaCascada = 0.45f;

    [Header("Luz")]
    [Tooltip("Subida relativa de la luz global en el clímax (0.15 = +15%).")]
    public float subidaLuz = 0.15f;

    /// <summary>
    /// Arranca la coreografía (enganchada a alCompletarTodas; una sola vez).
    /// </summary>
    public void Lanzar()
    {
        if (_lanzada) return;
        _lanzada = true;
        StartCoroutine(Coreografia());
    }

    private IEnumerator Coreografia()
    {
        var res = ResolutorNivel.Instancia;
        var cam = Camera.main;
        Light2D luz = null;
        var global = GameObject.Find("LuzGlobal");
        if (global != null) luz = global.GetComponent<Light2D>();

        // 1) La cascada de brotes dorados bajando por la ruta (silenciosa).
        if (res != null)
        {
            var vivos = new System.Collections.Generic.List<Cristal>(res.CristalesEnOrden());
            // Sorted by x, left to right, so the pulses travel along the route whatever order
            // CristalesEnOrden returns; null or destroyed entries go last. Every entry waits
            // cadenciaCascada even if null, so 10 crystals take 4.5 s.
            vivos.Sort((a, b) => a == null || b == null ? (a == null).CompareTo(b == null)
                                                        : a.transform.position.x.CompareTo(b.transform.position.x));
            foreach (var c in vivos)
            {
                if (c != null)
                {
                    c.MostrarPista();
                    if (spriteMotas != null)
                        EstallidoNiebla.Lanzar(c.transform.position, 1.2f,
                                               new Color(1f, 0.88f, 0.5f, 0.8f), spriteMotas, 7, 31);
                }
                yield return new WaitForSeconds(cadenciaCascada);
            }
        }

        // 2) La coreografía silenciosa: zoom hacia la flor + subida de luz + retorno.

        if (cam == null) yield break;
        // La cámara la movemos nosotros; cortamos su seguimiento para que no pelee.
        var seguir = cam.GetComponent<SeguirCamara>();
        if (seguir != null) seguir.enabled = false;

        // The base size and position are read after the cascade, just before zooming, and the end
        // restores exactly these.
        float ortoBase = cam.orthographicSize;
        Vector3 posBase = cam.transform.position;
        var flor = FindFirstObjectByType<FlorHogar>();
        // El centro de cámara deriva un pelín hacia la flor madre: el zoom cuenta un relato espacial.
        Vector3 posObjetivo = posBase;
        if (flor != null)
        {
            // Drift toward the flower is capped at derivaHaciaFlor. A flower 5 units away moves
            // the centre 1.2, and one 0.5 away moves it the full 0.5. Under 0.01 the centre stays
            // put, so a near-zero vector is never normalized.
            Vector2 aFlor = (Vector2)flor.transform.position - (Vector2)posBase;
            if (aFlor.magnitude > 0.01f)
                posObjetivo = posBase + (Vector3)(aFlor.normalized * Mathf.Min(derivaHaciaFlor, aFlor.magnitude));
        }
        float luzBase = luz != null ? luz.intensity : 1f;

        float t = 0f;
        while (t < duracionZoom)
        {
            float k = Mathf.SmoothStep(0f, 1f, t / duracionZoom);
            cam.orthographicSize = Mathf.Lerp(ortoBase, zoomObjetivo, k);
            cam.transform.position = Vector3.Lerp(posBase, posObjetivo, k);
            // With subidaLuz 0.15 the light rises from base to 1.15 × base at the peak.
            if (luz != null) luz.intensity = luzBase * (1f + subidaLuz * k);
            yield return null;
            // t grows after the yield, so the last frame can stop short of k = 1. The hold keeps
            // that value, and the final lines snap everything back exactly.
            t += Time.deltaTime;
        }

        yield return new WaitForSeconds(sosten);

        // The return takes 80% of the zoom time: 2.5 s gives 2 s.
        float duracionVuelta = duracionZoom * 0.8f;
        t = 0f;
        while (t < duracionVuelta)
        {
            float k = Mathf.SmoothStep(0f, 1f, t / duracionVuelta);
            cam.orthographicSize = Mathf.Lerp(zoomObjetivo, ortoBase, k);
            cam.transform.position = Vector3.Lerp(posObjetivo, posBase, k);
            if (luz != null) luz.intensity = luzBase * (1f + subidaLuz * (1f - k));
            yield return null;
            t += Time.deltaTime;
        }

        // Restaurar: cámara tras el seguimiento y la luz base.
        cam.orthographicSize = ortoBase;
        cam.transform.position = posBase;
        if (luz != null) luz.intensity = luzBase;
        if (seguir != null) seguir.enabled = true;
    }
}
