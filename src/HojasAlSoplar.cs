using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reparte hojitas de otoño cuando Lumi sopla la niebla: cuenta la DENSIDAD que el
/// viento le va quitando a cada CirculoNiebla y suelta hojitas conforme la niebla se
/// sopla. Niebla parada = sin hojas.
/// </summary>
public class HojasAlSoplar : MonoBehaviour
{
    [Tooltip("Hojas emitidas por cada 1.0 de densidad dispersada (total a lo largo del soplo).")]
    public float hojasPorDensidad = 18f;

    [Tooltip("Tope de hojas emitidas en un mismo frame por círculo (evita ráfagas).")]
    public int maxPorFrame = 4;

    [Tooltip("Sprites de hojita suelta (variantes de color). Se elige uno al azar por hoja.")]
    public Sprite[] sprites;

    [Tooltip("Escala de la hojita (sprite ~0.64×0.4 u a ppu 100): mín y máx.")]
    public float escalaMin = 0.6f;
    public float escalaMax = 1.0f;

    class Seguido
    {
        public CirculoNiebla circulo;
        public float densidadPrevia;
        public float acumulado;
    }
    readonly List<Seguido> _seguidos = new List<Seguido>();

    /// <summary>
    /// The tracked circles are fixed here, so circles created later never drop leaves.
    /// </summary>
    void Start()
    {
        // Niebla soplable = CirculoNiebla de los campos que NO apagan flores
        // (las flores de esos deben quedar INTACTAS).
        foreach (CampoNiebla campo in FindObjectsByType<CampoNiebla>(FindObjectsSortMode.None))
        {
            if (campo.apagaFlores) continue;
            foreach (CirculoNiebla circulo in campo.GetComponentsInChildren<CirculoNiebla>())
                _seguidos.Add(new Seguido { circulo = circulo, densidadPrevia = circulo.Densidad });
        }
        // Switches itself off when there is nothing to track or no sprites, which Emitir needs to
        // pick one.
        if (_seguidos.Count == 0 || sprites == null || sprites.Length == 0) enabled = false;
    }

    void Update()
    {
        for (int i = 0; i < _seguidos.Count; i++)
        {
            Seguido s = _seguidos[i];
            if (s.circulo == null) continue;            // círculo destruido: ya no cuenta
            float actual = s.circulo.Densidad;
            float perdida = s.densidadPrevia - actual;
            if (perdida > 0f)
            {
                // Carries fractional leaves across frames. Example: a loss of 0.05 gives 0.9, so
                // no leaf. The next equal loss brings it to 1.8, so one leaf with 0.8 kept.
                s.acumulado += perdida * hojasPorDensidad;
                int emitir = Mathf.FloorToInt(s.acumulado);
                if (emitir > 0)
                {
                    s.acumulado -= emitir;
                    // The whole count is already taken from the accumulator, so anything over
                    // maxPorFrame is dropped, not deferred.
                    Emitir(s.circulo, Mathf.Min(emitir, maxPorFrame));
                }
            }
            s.densidadPrevia = actual;   // también al ganar densidad, para no comerse la pérdida real en un salto
        }
    }

    void Emitir(CirculoNiebla circulo, int cantidad)
    {
        for (int i = 0; i < cantidad; i++)
        {
            // Nace dentro del círculo que se está soplando y arranca a la deriva
            // (derecha-arriba, suave, con azar).
            Vector2 desde = Random.insideUnitCircle * circulo.RadioMundo * 0.8f;
            Vector3 origen = circulo.transform.position + (Vector3)desde;
            Sprite s = sprites[Random.Range(0, sprites.Length)];
            // x ranges over -0.7..1.3, so leaves lean right, and y is always upward.
            Vector2 impulso = new Vector2(Random.Range(-0.7f, 1.3f), Random.Range(0.3f, 1.1f));
            float escala = Random.Range(escalaMin, escalaMax);
            HojaRevoloteo.Lanzar(origen, s, Color.white, escala, impulso);
        }
    }
}
