/*
 * Spawns a brief puff of fog. Lanzar creates a new object at the given position, adds this
 * component and has Inicializar build cantidad child sprites scattered within 55% of the radius.
 * Each mote keeps its own velocity, lifetime and base scale in parallel arrays that share one
 * index. Update then moves, slows, grows and fades every live mote, and destroys the whole object
 * once none is left alive.
 */
using UnityEngine;

/// <summary>
/// Estallido de niebla: un puñado de motas suaves y semitransparentes que se
/// expanden brevemente y se disuelven en el aire. Efímero: se autodestruye al
/// disolverse las motas. Pieza de vista pura, sin audio ni vibración.
/// </summary>
public class EstallidoNiebla : MonoBehaviour
{
    public static void Lanzar(Vector3 posicion, float radio, Color color, Sprite spriteMota,
                              int cantidad = 9, int orden = 31)
    {
        // With no sprite, no object is created at all.
        if (spriteMota == null) return;
        GameObject estallido = new GameObject("EstallidoNiebla");
        estallido.transform.position = posicion;
        EstallidoNiebla eN = estallido.AddComponent<EstallidoNiebla>();
        eN.Inicializar(radio, color, spriteMota, cantidad, orden);
    }

    SpriteRenderer[] _motas;
    Vector2[] _velocidad;
    float[] _vida, _vidaTotal, _escalaBase;
    Color _color;

    void Inicializar(float radio, Color color, Sprite spriteMota, int cantidad, int orden)
    {
        _color = color;
        _motas = new SpriteRenderer[cantidad];
        _velocidad = new Vector2[cantidad];
        _vida = new float[cantidad]; _vidaTotal = new float[cantidad]; _escalaBase = new float[cantidad];

        for (int i = 0; i < cantidad; i++)
        {
            GameObject mota = new GameObject("Mota_" + i.ToString("00"));
            mota.transform.SetParent(transform, false);
            mota.transform.localPosition = Random.insideUnitCircle * radio * 0.55f;
            _escalaBase[i] = radio * Random.Range(0.18f, 0.34f);
            mota.transform.localScale = Vector3.one * _escalaBase[i];
            SpriteRenderer sr = mota.AddComponent<SpriteRenderer>();
            sr.sprite = spriteMota;
            sr.sortingOrder = orden;
            _motas[i] = sr;
            // Se abren hacia fuera y suben un poco, como humareda
            _velocidad[i] = Random.insideUnitCircle * 0.7f + Vector2.up * Random.Range(0.35f, 0.85f);
            _vidaTotal[i] = Random.Range(0.9f, 1.6f);
            _vida[i] = _vidaTotal[i];
        }
    }

    void Update()
    {
        // This covers a component that was added without going through Inicializar, so it has no
        // arrays yet.
        if (_motas == null) return;
        bool alguna = false;
        for (int i = 0; i < _motas.Length; i++)
        {
            if (_vida[i] <= 0f) continue;
            _vida[i] -= Time.deltaTime;

            Transform t = _motas[i].transform;
            t.localPosition += (Vector3)_velocidad[i] * Time.deltaTime;
            // A per-frame drag. At 60 fps the velocity keeps about 98.7% of itself each frame.
            _velocidad[i] *= (1f - 0.8f * Time.deltaTime);

            // f rises from 0 at birth to 1 at the end. With half the life left, f = 0.5, so the
            // scale is 1.45 times the base and the alpha is 0.25 times the colour's alpha.
            float f = 1f - Mathf.Clamp01(_vida[i] / _vidaTotal[i]);
            t.localScale = Vector3.one * (_escalaBase[i] * (1f + f * 0.9f));
            Color c = _color; c.a = _color.a * (1f - f) * (1f - f);
            _motas[i].color = c;

            if (_vida[i] > 0f) alguna = true; else _motas[i].enabled = false;
        }
        // If cantidad is 0, alguna stays false and the object is destroyed on its first Update.
        if (!alguna) Destroy(gameObject);
    }
}
