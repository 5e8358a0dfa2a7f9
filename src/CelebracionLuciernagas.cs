using UnityEngine;

/// <summary>
/// Cierre del relato al llegar Lumi a su flor: las luciérnagas salen de la
/// flor y bailan en corro en espiral ascendente — un fotograma de Lumi cada
/// una con un glow tras ella (la luz como vestido).
///
/// El número de bailarinas es el de luciérnagas recogidas en el nivel. Los
/// fotogramas y el glow se asignan en el Inspector del objeto de la escena.
/// </summary>
public class CelebracionLuciernagas : MonoBehaviour
{
    [Tooltip("Fotogramas de Lumi para las luciérnagas bailarinas.")]
    public Sprite[] fotogramas;
    [Tooltip("Glow radial compartido.")]
    public Sprite spriteGlow;

    [Tooltip("Radio inicial del corro alrededor de la flor.")]
    public float radioBaile = 1.6f;
    [Tooltip("Vueltas por segundo del corro.")]
    public float velocidadGiro = 0.45f;
    [Tooltip("Velocidad de ascenso de la espiral (u/s).")]
    public float ascenso = 0.55f;

    [Tooltip("Techo del ascenso: las bailarinas se quedan danzando en corro a esta altura sobre la flor.")]
    public float alturaMaxima = 3.2f;

    // Tintes que se reparten entre las bailarinas.
    private static readonly Color[] Tintes = new Color[]
    {
        new Color(1f, 0.95f, 0.7f),
        new Color(1f, 0.82f, 0.55f),
        new Color(0.95f, 0.9f, 1f),
        new Color(0.8f, 1f, 0.85f)
    };

    private Transform[] _bailarinas;
    private float[] _fase;
    private Vector3 _centro;
    private float _tiempo = -1f;

    private void Start()
    {
        var flor = Object.FindFirstObjectByType<FlorHogar>();
        // Only the first FlorHogar found starts the dance.
        if (flor != null) flor.alLlegarLumi.AddListener(Comenzar);
    }

    private void Comenzar()
    {
        // A _tiempo of -1 means not started; this guard makes the dance run only once.
        if (_tiempo >= 0f) return;
        _tiempo = 0f;
        var flor = Object.FindFirstObjectByType<FlorHogar>();
        _centro = flor != null ? flor.transform.position : transform.position;

        // Zero collected fireflies gives no dancers, but the melody and vibration still play.
        int n = SistemaGuardado.LuciernagasConPrefijo(gameObject.scene.name);
        _bailarinas = new Transform[n];
        _fase = new float[n];
        for (int i = 0; i < n; i++)
        {
            var go = new GameObject("Bailarina_" + i.ToString("00"));
            go.transform.position = _centro;
            go.transform.localScale = Vector3.one * 0.55f;
            var r = go.AddComponent<SpriteRenderer>();
            r.sortingOrder = 6;
            // Tints cycle every four dancers.
            r.color = Tintes[i % Tintes.Length];
            if (fotogramas != null && fotogramas.Length > 0)
            {
                r.sprite = fotogramas[0];
                var anim = go.AddComponent<AnimacionCuadros>();
                anim.cuadros = fotogramas;
            }
            // Glow tras la bailarina (hijo, para que vaya con ella).
            if (spriteGlow != null)
            {
                var glow = new GameObject("Glow");
                glow.transform.SetParent(go.transform, false);
                glow.transform.localScale = Vector3.one * 0.9f;
                var rg = glow.AddComponent<SpriteRenderer>();
                rg.sprite = spriteGlow;
                rg.color = new Color(1f, 0.9f, 0.55f, 0.4f);
                // Order 5 keeps the glow just behind its dancer at 6.
                rg.sortingOrder = 5;
            }
            // Phases are spread evenly around the circle, e.g. n = 4 gives 0, π/2, π and 3π/2. The
            // loop never runs for n = 0, so there is no division by zero.
            _fase[i] = (float)i / n * Mathf.PI * 2f;
            _bailarinas[i] = go.transform;
        }
        GestorAudio.MelodiaFinal();
        GestorVibracion.Vibracion(0.25f, 0.5f, 0.6f);
    }

    private void Update()
    {
        if (_tiempo < 0f || _bailarinas == null) return;
        _tiempo += Time.deltaTime;

        for (int i = 0; i < _bailarinas.Length; i++)
        {
            if (_bailarinas[i] == null) continue;
            var t = _bailarinas[i];
            // El radio se abre durante el primer segundo y luego vibra suave.
            float apertura = Mathf.Clamp01(_tiempo / 1.2f);
            float radio = radioBaile * apertura * (1f + 0.12f * Mathf.Sin(_tiempo * 2.3f + _fase[i] * 3f));
            float angulo = _fase[i] + _tiempo * velocidadGiro * Mathf.PI * 2f;
            // Scaling by apertura slows the early rise. With 0.55 u/s and a cap of 3.2, the
            // dancers top out after roughly 6 s.
            float alto = Mathf.Min(_tiempo * ascenso * apertura, alturaMaxima);
            // The vertical part of the circle is flattened to 35%, so the ring reads as an ellipse
            // seen from the side.
            t.position = _centro + new Vector3(Mathf.Cos(angulo) * radio, alto + Mathf.Sin(angulo) * radio * 0.35f, 0f);
        }
    }
}
