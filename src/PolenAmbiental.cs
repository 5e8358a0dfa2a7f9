using UnityEngine;

/// <summary>
/// Polen / pelusas flotando: unas motas muy sutiles que derivan por el aire y
/// respiran (alfa senoidal, cada una a su ritmo y fase). Ambiente puro: sin
/// colisión ni función de juego. Componente único sobre la capa "Polen" del
/// nivel: las motas hijas se crean al arrancar, sin un script por mota — la
/// deriva se calcula en un único Update.
/// </summary>
public class PolenAmbiental : MonoBehaviour
{
    [Tooltip("Sprite de la mota (el Glow radial compartido, a escala diminuta).")]
    public Sprite spriteMota;
    [Tooltip("Número de motas del pool.")]
    public int cantidad = 40;
    [Tooltip("Color del polen.")]
    public Color color = new Color(1f, 0.93f, 0.7f);
    [Tooltip("Alfa de una mota en su parpadeo más alto (sutil: es ambiente).")]
    public float alfaMaximo = 0.5f;
    [Tooltip("Tamaño del área (ancho, alto) centrada en este GO. El polen hace wrap en sus bordes.")]
    public Vector2 area = new Vector2(18f, 11f);
    [Tooltip("Brisa común que arrastra todo el polen (u/s). El sendero respira hacia la flor.")]
    public Vector2 brisa = new Vector2(0.22f, 0.05f);
    [Tooltip("Deriva aleatoria por mota, además de la brisa (u/s).")]
    public float derivaAleatoria = 0.08f;
    [Tooltip("Escala de la mota (Glow 2u nativo): mín y máx.")]
    public float escalaMin = 0.05f;
    public float escalaMax = 0.14f;
    [Tooltip("Orden de capa: sobre el fondo, debajo de personajes/cristales.")]
    public int ordenCapa = 2;

    SpriteRenderer[] _motas;
    Vector2[] _velocidad;
    float[] _fase, _ritmoParpadeo;

    void Awake()
    {
        // Without a sprite no motes are created and the component switches itself off.
        if (spriteMota == null) { enabled = false; return; }
        _motas = new SpriteRenderer[cantidad];
        _velocidad = new Vector2[cantidad];
        _fase = new float[cantidad];
        _ritmoParpadeo = new float[cantidad];
        float mx = area.x * 0.5f, my = area.y * 0.5f;
        for (int i = 0; i < cantidad; i++)
        {
            // Names are zero-padded to two digits, Polen_00 to Polen_39 with the default count.
            var go = new GameObject("Polen_" + i.ToString("00"));
            go.transform.SetParent(transform, false);
            go.transform.localPosition = new Vector3(Random.Range(-mx, mx),
                                                     Random.Range(-my, my), 0f);
            go.transform.localScale = Vector3.one * Random.Range(escalaMin, escalaMax);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = spriteMota;
            sr.sortingOrder = ordenCapa;
            _motas[i] = sr;
            // Each mote's own drift is at most derivaAleatoria in any direction. It is added on
            // top of the shared brisa.
            _velocidad[i] = Random.insideUnitCircle * derivaAleatoria;
            _fase[i] = Random.Range(0f, Mathf.PI * 2f);
            // A blink rate of 0.6 to 1.4 rad/s gives blink periods of about 10.5 to 4.5 s.
            _ritmoParpadeo[i] = Random.Range(0.6f, 1.4f);
        }
    }

    void Update()
    {
        if (_motas == null) return;
        float dt = Time.deltaTime;
        float mx = area.x * 0.5f, my = area.y * 0.5f;
        for (int i = 0; i < cantidad; i++)
        {
            Transform t = _motas[i].transform;
            Vector3 p = t.localPosition + (Vector3)((brisa + _velocidad[i]) * dt);
            // Wrap en los bordes: el polen no se acaba, se recicla.
            if (p.x > mx) p.x -= area.x; else if (p.x < -mx) p.x += area.x;
            if (p.y > my) p.y -= area.y; else if (p.y < -my) p.y += area.y;
            t.localPosition = p;
            // The sine term ranges from −0.10 to 1.00 of alfaMaximo. The negative part is clamped
            // to 0, so each mote briefly disappears. With 0.5, the alpha runs from 0 to 0.5.
            float a = alfaMaximo * (0.45f + 0.55f * Mathf.Sin(
                Time.time * _ritmoParpadeo[i] + _fase[i]));
            var c = color;
            c.a = Mathf.Max(0f, a);
            _motas[i].color = c;
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.93f, 0.7f, 0.5f);
        Gizmos.DrawWireCube(transform.position, new Vector3(area.x, area.y, 0f));
    }
}
