using UnityEngine;

/// <summary>
/// La corriente del lugar. Empuja a toda <see cref="HojaViento"/> viva con una fuerza tranquila y constante,
/// que respira un poco, despacio. Unas motas lentas dejan ver hacia dónde sopla. Hay una sola instancia en
/// <c>Scene_Y</c>.
/// </summary>
public class CorrienteAmbiental : MonoBehaviour
{
    [Tooltip("Sprite de la mota. Vacío = sin partículas visibles.")]
    public Sprite spriteMota;
    [Tooltip("Dirección y fuerza base de la corriente (u/s²). X positivo = hacia la derecha.")]
    public Vector2 direccion = new Vector2(0.6f, 0.05f);
    [Tooltip("Cuánto respira la corriente: 0 = constante, 1 = va y viene del todo.")]
    [Range(0f, 1f)]
    public float vaiven = 0.55f;
    [Tooltip("Segundos de un ciclo completo de la respiración.")]
    public float periodo = 6f;
    [Tooltip("Motas que dejan ver hacia dónde sopla (0 = ninguna).")]
    public int motas = 14;

    private Transform[] _motas;
    private float[] _desfase;

    private void Start()
    {
        if (motas > 0 && spriteMota != null) CrearMotas();
    }

    private void Update()
    {
        // The strength factor swings between 1 and 1 − vaiven over one periodo. With 0.55 it goes
        // 1 → 0.45 → 1. periodo is floored at 0.1 so the division never hits zero.
        float a = 1f - vaiven * 0.5f
                    * (1f - Mathf.Cos(Time.time * Mathf.PI * 2f / Mathf.Max(0.1f, periodo)));
        Vector2 fuerza = direccion * a;

		foreach (var hoja in HojaViento.Instancias)
        {
            if (hoja == null) continue;
            var rb = hoja.GetComponent<Rigidbody2D>();
            // Weighted by the frame's share of a physics step, so each step gets the same push
            // whatever the frame rate.
            if (rb != null) rb.AddForce(fuerza * (Time.deltaTime / Time.fixedDeltaTime));
        }

        MoverMotas(fuerza);
    }

    private void CrearMotas()
    {
        var cam = Camera.main;
        float mitadY = cam != null ? cam.orthographicSize : 5f;
        // The half width assumes a 16:9 view, so size 5 gives 8.89. The box is centred on the
        // world origin, not on the camera.
        float mitadX = mitadY * (16f / 9f);

        _motas = new Transform[motas];
        _desfase = new float[motas];
        for (int i = 0; i < motas; i++)
        {
            var go = new GameObject("MotaCorriente_" + i);
            go.transform.SetParent(transform, false);
            go.transform.position = new Vector3(Random.Range(-mitadX, mitadX), Random.Range(-mitadY, mitadY), 0f);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = spriteMota;
            sr.color = new Color(0.72f, 0.88f, 1f, Random.Range(0.10f, 0.26f));
            sr.sortingOrder = 8;
            go.transform.localScale = Vector3.one * Random.Range(0.1f, 0.22f);
            _motas[i] = go.transform;
            // A random phase keeps the motes from bobbing in step.
            _desfase[i] = Random.Range(0f, 6.28f);
        }
    }

    private void MoverMotas(Vector2 fuerza)
    {
        if (_motas == null) return;
        var cam = Camera.main;
        // Re-read every frame so the wrap box follows changes in zoom.
        float mitadY = cam != null ? cam.orthographicSize : 5f;
        float mitadX = mitadY * (16f / 9f);

        for (int i = 0; i < _motas.Length; i++)
        {
            if (_motas[i] == null) continue;
            Vector3 p = _motas[i].position;
            // Motes move at 1.6 × the force per second: (0.6, 0.05) gives about 0.96 u/s to the
            // right.
            p += (Vector3)fuerza * Time.deltaTime * 1.6f;
            p.y += Mathf.Sin(Time.time * 1.3f + _desfase[i]) * 0.25f * Time.deltaTime;  // flotación propia
            // Envolver para que las motas cubran el lugar y no se acumulen a un lado.
            if (p.x > mitadX) p.x = -mitadX;
            if (p.x < -mitadX) p.x = mitadX;
            if (p.y > mitadY) p.y = -mitadY;
            if (p.y < -mitadY) p.y = mitadY;
            _motas[i].position = p;
        }
    }
}
