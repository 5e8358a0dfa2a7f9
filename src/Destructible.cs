using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Obstáculos que Lumi puede romper usando el viento.
/// Bloquean el paso y se rompen con puffs sueltos o con el sustain mantenido.
/// Se borran al romperse.
/// </summary>
public class Destructible : MonoBehaviour
{
    // --- Instancias vivas ---
    public static readonly List<Destructible> Instancias = new List<Destructible>();
    /// <summary>
    /// Only enabled instances are listed, so a disabled obstacle stops counting for PuntoBloqueado
    /// at once.
    /// </summary>
    void OnEnable()  { Instancias.Add(this); }
    void OnDisable() { Instancias.Remove(this); }

    [Tooltip("Puffs que aguanta antes de romperse (1-2 según el plan).")]
    public int puntosVida = 1;

    [Tooltip("Daño por segundo que inflige el sustain mantenido encima.")]
    public float danoSustainPorSegundo = 0.6f;

    [Tooltip("Radio en el que bloquea el paso de Lumi mientras esté intacto.")]
    public float radioBloqueo = 1.5f;

    [Tooltip("Marcado (prefabs Telarana_vN, Marta 8-dic): el radio es a escala 1 y crece y encoge con la escala del objeto y de sus padres, igual que el dibujo.")]
    public bool radioEscalaConElObjeto;

    float _vida;

    /// <summary>
    /// Only the x scale counts, and its absolute value keeps a mirrored object's radius positive.
    /// Example: radioBloqueo 1.5 with lossyScale.x -2 gives 3.
    /// </summary>
    public float RadioMundo =>
        radioEscalaConElObjeto
            ? radioBloqueo * Mathf.Abs(transform.lossyScale.x)
            : radioBloqueo;

    public bool Rota { get; private set; }

    // Mecánica del Nivel 6: con la luz apagada el viento no la rompe, solo la hace temblar.
    [Tooltip("Mecánica del Nivel 6: el viento solo la daña mientras la linterna la ilumina. Sin luz, el golpe solo la hace temblar (feedback sin texto).")]
    public bool soloSeRompeIluminada;

    LightSensitive _sensor;

    void Awake()
    {
        // Life is a float so sustain damage can take fractional bites. With puntosVida 1, a single
        // puff breaks it.
        _vida = puntosVida;
        _sensor = GetComponent<LightSensitive>();
        // Trembling always returns to this local position, so a local move made after Awake is
        // undone by the next tremble.
        _posicionBase = transform.localPosition;
    }

    // Solo cuenta la luz del momento (IluminadoAhora).
    bool ProtegidaPorLaOscuridad =>
        soloSeRompeIluminada && (_sensor == null || !_sensor.IluminadoAhora);

    public void RecibirPuff()
    {
        if (Rota) return;
        // The darkness check runs before any damage, so hits in the dark never lower life. With
        // soloSeRompeIluminada set and no LightSensitive, it can never break.
        if (ProtegidaPorLaOscuridad) { Temblar(conVibracion: true); return; }
        _vida -= 1f;
        ComprobarRuptura();
    }

    public void RecibirSustain(float dano)
    {
        if (Rota) return;
        if (ProtegidaPorLaOscuridad) { Temblar(conVibracion: false); return; }
        _vida -= dano;
        ComprobarRuptura();
    }

    // Con la luz apagada: el viento lo hace temblar (vibración corta + sonido
    // grave) para que se entienda SIN leer «necesitas luz».
    void Temblar(bool conVibracion)
    {
        // Only one tremble runs at a time. Hits during it add no vibration, sound or restart.
        if (_temblor != null) return;
        if (conVibracion) GestorVibracion.Vibracion(0.25f, 0.08f, 0.12f);
        if (conVibracion) GestorAudio.GolpeSordo();
        _temblor = StartCoroutine(AnimacionTemblor());
    }

    System.Collections.IEnumerator AnimacionTemblor()
    {
        // t runs from 0 to 1 over 0.22 s while the 0.05 offset shrinks linearly to 0.
        for (float t = 0f; t < 1f; t += Time.deltaTime / 0.22f)
        {
            float a = 0.05f * (1f - t);
            transform.localPosition = _posicionBase + (Vector3)(Random.insideUnitCircle * a);
            yield return null;
        }
        transform.localPosition = _posicionBase;
        _temblor = null;
    }

    void ComprobarRuptura()
    {
        if (_vida > 0f) return;
        // Set before the shrink so later hits are ignored and Bloquea lets Lumi through during the
        // 0.4 s animation.
        Rota = true;
        // Stops the tremble so it no longer writes the position, and puts the object back in place
        // before it shrinks.
        if (_temblor != null) { StopCoroutine(_temblor); transform.localPosition = _posicionBase; _temblor = null; }
        Debug.Log("[Lumi] ¡" + name + " rota!");
        GestorVibracion.Crujido();
        GestorAudio.Crujido();
        // Se encoge suavemente antes de borrarse.
        StartCoroutine(AnimacionRuptura());
    }

    System.Collections.IEnumerator AnimacionRuptura()
    {
        Vector3 escalaInicial = transform.localScale;
        for (float t = 0f; t < 1f; t += Time.deltaTime / 0.4f)
        {
            transform.localScale = escalaInicial * (1f - t);
            yield return null;
        }
        // Destroying also runs OnDisable, which takes it out of Instancias.
        Destroy(gameObject);
    }

    void OnDrawGizmos()
    {
        if (Rota) return;
        Gizmos.color = new Color(1f, 0.45f, 0.8f, 0.95f);
        Vector3 c = transform.position;
        float radio = RadioMundo;
        Vector3 previo = c + new Vector3(radio, 0f, 0f);
        for (int i = 1; i <= 48; i++)
        {
            float ang = i * Mathf.PI * 2f / 48f;
            Vector3 p = c + new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f) * radio;
            Gizmos.DrawLine(previo, p);
            previo = p;
        }
    }

    // Consultas para que el personaje no cruce los obstáculos.
    public bool Bloquea(Vector2 punto)
    {
        if (Rota) return false;
        return Vector2.Distance(punto, transform.position) <= RadioMundo;
    }

    public static bool PuntoBloqueado(Vector2 punto)
    {
        // With no instances, nothing is blocked.
        for (int i = 0; i < Instancias.Count; i++)
        {
            if (Instancias[i].Bloquea(punto)) return true;
        }
        return false;
    }

    Coroutine _temblor;
    Vector3 _posicionBase;
}
