/*
 * Drives a lost firefly through three phases. While Dormida it pulses faintly with periodic
 * distress flashes and brightens with the light sensor's exposure. The sensor's alActivar event
 * switches it to Volando, where it flies toward flor. Once close enough it switches to Orbitando
 * and circles flor indefinitely. Update dispatches each frame on Fase, and all colour goes through
 * Pintar onto every child SpriteRenderer.
 */
using UnityEngine;

/// <summary>
/// Luciérnaga perdida del capítulo bosque. Dormida, late tenue y suelta destellos de socorro;
/// cuando el jugador le da luz suficiente despierta, vuela hacia la flor madre y se queda
/// orbitando a su alrededor.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class LuciernagaPerdida : MonoBehaviour
{
    public enum Estado { Dormida, Volando, Orbitando }

    [Tooltip("La flor madre: destino del vuelo (la asigna RescateLuciernagas).")]
    public Transform flor;
    public float velocidadVuelo = 2.4f;
    public float radioOrbita = 1.6f;
    public float velocidadOrbita = 1.4f;

    [Header("Apagada")]
    [Tooltip("Alfa en reposo, casi invisible entre el vapor.")]
    public float alfaDormida = 0.18f;
    [Tooltip("Cada cuántos segundos suelta un destello de socorro.")]
    public float intervaloDestello = 6f;
    public Color colorDormida = new Color(0.55f, 0.62f, 0.78f);
    public Color colorDespierta = new Color(1f, 0.88f, 0.55f);

    public Estado Fase { get; private set; } = Estado.Dormida;

    LightSensitive _sensor;
    SpriteRenderer[] _renders;
    float _faseDestello;
    float _angulo;
    float _bob;

    void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        _sensor.alActivar.AddListener(Despertar);
        _renders = GetComponentsInChildren<SpriteRenderer>(true);
        // The phase offset comes from position so that fireflies flash out of step. For example,
        // at (1, 2) it is |7.3 + 6.2| = 13.5, and 13.5 % 6 = 1.5 s.
        _faseDestello = Mathf.Abs(transform.position.x * 7.3f + transform.position.y * 3.1f)
            % intervaloDestello;
    }

    void Update()
    {
        switch (Fase)
        {
            case Estado.Dormida: LatirDormida(); break;
            case Estado.Volando: Volar(); break;
            case Estado.Orbitando: Orbitar(); break;
        }
    }

    void LatirDormida()
    {
        // Dentro de la niebla pierde la luz que llevaba acumulada.
        if (!_sensor.Activado && CampoNiebla.PuntoBloqueado(transform.position))
            _sensor.Reiniciar();

        float ciclo = (Time.time + _faseDestello) % intervaloDestello;
        // The flash is a half sine over the first 0.9 s of each cycle, rising from 0 to 1 and
        // back, and it is zero for the rest of the cycle.
        float destello = ciclo < 0.9f ? Mathf.Sin(ciclo / 0.9f * Mathf.PI) : 0f;
        float expo = _sensor.Exposicion01;
        // Whichever is brighter wins, the flash or the exposure. With alfaDormida 0.18, a peak
        // flash gives 0.68, while exposure 0.5 gives 0.59.
        float intensidad = Mathf.Max(alfaDormida + destello * 0.5f,
            Mathf.Lerp(alfaDormida, 1f, expo));
        Color tinte = Color.Lerp(colorDormida, colorDespierta, Mathf.Max(destello * 0.4f, expo));
        Pintar(tinte, intensidad);
    }

    void Volar()
    {
        // Without flor it stays frozen in Volando.
        if (flor == null) return;
        _bob += Time.deltaTime;
        Vector2 objetivo = (Vector2)flor.position + new Vector2(0f, Mathf.Sin(_bob * 4f) * 0.15f);
        Vector2 nueva = Vector2.MoveTowards(transform.position, objetivo,
            velocidadVuelo * Time.deltaTime);
        transform.position = new Vector3(nueva.x, nueva.y, transform.position.z);
        // The orbit begins within radioOrbita plus a 0.1 margin. The angle is taken from the
        // current offset, so the circle starts on the side where the firefly arrived.
        if (Vector2.Distance(nueva, flor.position) <= radioOrbita + 0.1f)
        {
            Vector2 d = nueva - (Vector2)flor.position;
            _angulo = Mathf.Atan2(d.y, d.x);
            Fase = Estado.Orbitando;
        }
    }

    void Orbitar()
    {
        if (flor == null) return;
        _angulo += velocidadOrbita * Time.deltaTime;
        _bob += Time.deltaTime;
        Vector2 c = (Vector2)flor.position
            + new Vector2(Mathf.Cos(_angulo), Mathf.Sin(_angulo)) * radioOrbita
            + new Vector2(0f, Mathf.Sin(_bob * 3.1f) * 0.08f);
        transform.position = new Vector3(c.x, c.y, transform.position.z);
    }

    void Despertar()
    {
        // This guard stops repeated activation events from restarting the flight.
        if (Fase != Estado.Dormida) return;
        Fase = Estado.Volando;
        Pintar(colorDespierta, 1f);
        GestorAudio.Chispa();
        GestorVibracion.Cristal();
    }

    void Pintar(Color tinte, float alfa)
    {
        for (int i = 0; i < _renders.Length; i++)
        {
            if (_renders[i] == null) continue;
            _renders[i].color = new Color(tinte.r, tinte.g, tinte.b, alfa);
        }
    }
}
