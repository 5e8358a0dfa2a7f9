using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Antorcha iluminable del cortafuego. Mientras no esté prendida, arde una llama que depende
/// de LUZ REAL en la antorcha: se acerca la semilla de luz → más fuerte, se aleja → se apaga.
/// Al prenderse del todo, la llama da un destello breve y se extingue.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class LlamaAnclaje : MonoBehaviour
{
    [Tooltip("Tamaño de la llama a quemado completo (unidades de mundo).")]
    public float tamano = 0.55f;
    [Tooltip("Color de la base de la llama (naranja).")]
    public Color colorBase = new Color(1f, 0.45f, 0.12f);
    [Tooltip("Color de la punta de la llama (amarillo cálido).")]
    public Color colorPunta = new Color(1f, 0.92f, 0.5f);

    const int NumLenguas = 3;

    LightSensitive _sensor;
    RequiereLumiCerca _anclaje;
    Transform _raiz;
    SpriteRenderer[] _lenguas;
    Vector3[] _baseLocal;
    Light2D _luz;

    // Intensidad actual de la llama (0..1) — con su velocidad de transición.
    float _intensidad;
    // Destello de flare al prenderse del todo (1 al activar, cae a 0 en ~0.7s).
    float _flare;
    bool _eraActivado;

    static Sprite _spriteLlama;

    void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        // El anclaje es opcional: sin él la antorcha prende con luz cercana como siempre.
        _anclaje = GetComponent<RequiereLumiCerca>();
        Construir();
    }

    void Construir()
    {
        // The sprite is static: it is built once and shared by every torch.
        if (_spriteLlama == null) _spriteLlama = CrearSpriteRadial();

        // Children named "Llama", "LenguaN" and "LuzLlama" are reused when present, so existing
        // ones are not duplicated.
        var halladaRaiz = transform.Find("Llama");
        _raiz = halladaRaiz != null ? halladaRaiz : new GameObject("Llama").transform;
        if (halladaRaiz == null) _raiz.SetParent(transform, false);
        _raiz.localPosition = Vector3.zero;

        _lenguas = new SpriteRenderer[NumLenguas];
        _baseLocal = new Vector3[NumLenguas];
        for (int i = 0; i < NumLenguas; i++)
        {
            string nombre = "Lengua" + i;
            var hallada = _raiz.Find(nombre);
            var go = hallada != null ? hallada.gameObject : new GameObject(nombre, typeof(SpriteRenderer));
            if (hallada == null) go.transform.SetParent(_raiz, false);
            var sr = go.GetComponent<SpriteRenderer>();
            sr.sprite = _spriteLlama;
            sr.sortingOrder = 60; // encima de la antorcha
            // Pequeña separación horizontal entre lenguas.
            go.transform.localPosition = new Vector3((i - (NumLenguas - 1) * 0.5f) * 0.1f * tamano, 0f, 0f);
            // Rest positions are kept so Animar adds height and sway without accumulating drift.
            _baseLocal[i] = go.transform.localPosition;
            _lenguas[i] = sr;
        }

        // Luz propia titilando — hija de la raíz para que se oculte junto a la llama.
        var halladaLuz = _raiz.Find("LuzLlama");
        var goLuz = halladaLuz != null ? halladaLuz.gameObject : new GameObject("LuzLlama");
        if (halladaLuz == null) goLuz.transform.SetParent(_raiz, false);
        _luz = goLuz.GetComponent<Light2D>();
        if (_luz == null) _luz = goLuz.AddComponent<Light2D>();
        _luz.shadowsEnabled = false;
        _luz.lightType = Light2D.LightType.Point;
        _luz.color = colorBase;
        _luz.pointLightInnerRadius = 0f;
        _luz.pointLightOuterRadius = tamano * 2f;
        _luz.intensity = 0f;

        // Hidden at start; Animar turns it on once intensity passes 0.01.
        _raiz.gameObject.SetActive(false);
    }

    void Update()
    {
        // Objetivo de intensidad (0..1):
        //  - Activada → solo el flare gradual (0.7s) desde que se prende.
        //  - No activada: arde proporcional a la LUZ REAL que le cae mientras la iluminan
        //    (mínimo 35%); sin luz se apaga.
        float exp = _sensor.Exposicion01;
        // Burns only while still unactivated and lit right now. After activation only the flare
        // remains.
        bool encendido = !_sensor.Activado && _sensor.IluminadoAhora;

        // Anclaje con radio: la llama SOLO arde si hay una semilla a distancia de encendido
        // y ningún guardián encima. Lejos, se apaga del todo (ni el 35%).
        if (encendido && _anclaje != null
            && (!_anclaje.LumiCerca || _anclaje.GuardianEncima))
        {
            encendido = false;
        }

        // Any light gives at least 35%: exposure 0 gives 0.35, 0.5 gives 0.675 and 1 gives 1.
        float objetivo = encendido ? Mathf.Lerp(0.35f, 1f, exp) : 0f;

        // The flare fires only on the frame Activado turns true. _eraActivado has to be updated
        // after this check, or the edge is never seen.
        if (_sensor.Activado && !_eraActivado) _flare = 1f;
        _eraActivado = _sensor.Activado;
        // Drops from 1 to 0 in 0.7 s.
        if (_flare > 0f) _flare = Mathf.MoveTowards(_flare, 0f, Time.deltaTime / 0.7f);

        // Taking the max rather than the sum keeps the target at or below 1 while the flare
        // overlaps the light-driven target.
        float objetivoFinal = Mathf.Max(objetivo, _flare);
        // Intensity chases the target at 6 per second, so a full rise or fall takes about 0.17 s.
        _intensidad = Mathf.MoveTowards(_intensidad, objetivoFinal, Time.deltaTime * 6f);
        Animar(_intensidad);
    }

    void Animar(float t)
    {
        bool visible = t > 0.01f;
        if (_raiz.gameObject.activeSelf != visible) _raiz.gameObject.SetActive(visible);
        if (!visible) return;

        float tiempo = Time.time;
        for (int i = 0; i < _lenguas.Length; i++)
        {
            var sr = _lenguas[i];
            float off = i * 1.7f; // desfasaje entre lenguas

            // Subidón irregular de altura: 0.7..1.0 con seno fuerte.
            float surgir = 0.7f + 0.3f * Mathf.Sin(tiempo * (11f + i * 3f) + off);
            // Height ranges from 0.7·tamano·surgir at t=0 to 1.4·tamano·surgir at t=1.
            float h = tamano * (0.7f + 0.7f * t) * surgir;
            // Ancho: crece un poco y late en otra fase.
            float ancho = tamano * (0.45f + 0.25f * t) * (0.9f + 0.1f * Mathf.Sin(tiempo * 14f + off));
            sr.transform.localScale = new Vector3(ancho, h * 1.7f, 1f);

            // Brotar hacia arriba: el pivote de los sprites es el centro, así que la llama
            // "crece" desplazando hacia arriba la mitad de su altura respecto al original.
            // Oscilación lateral suave para que se mueva.
            float vaiven = Mathf.Sin(tiempo * 8f + off) * 0.03f * tamano;
            // h * 0.85 is half the rendered height h * 1.7. The bottom of each centre-pivoted
            // tongue therefore stays at its rest point while it grows.
            sr.transform.localPosition = _baseLocal[i] + new Vector3(vaiven, h * 0.85f, 0f);

            // Color más intenso y brillante a medida que arde; desfase en el alfa también.
            Color c = Color.Lerp(colorBase, colorPunta, Mathf.Clamp01(0.25f + 0.6f * t));
            c.a = Mathf.Clamp01(t) * surgir;
            sr.color = c;
        }

        // La luz que arroja también late.
        if (_luz != null)
        {
            float titileo = 0.8f + 0.2f * Mathf.Sin(tiempo * 19f);
            _luz.color = Color.Lerp(colorBase, colorPunta, 0.3f);
            // Intensity runs from 0.5 to 2.1 before flicker, so the light is never off while the
            // root is visible.
            _luz.intensity = (0.5f + 1.6f * t) * titileo;
            _luz.pointLightOuterRadius = tamano * (1.5f + 1.1f * t);
        }
    }

    /// <summary>Sprite radial blanco suave (blanco al centro, alfa a 0 en los bordes) — compartido entre lenguas.</summary>
    public static Sprite CrearSpriteRadial()
    {
        // Pixels-per-unit equals size, so the sprite is one world unit across and localScale maps
        // straight to world size.
        const int size = 64;
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        Color[] c = new Color[size * size];
        float cx = (size - 1) * 0.5f;
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                // Coordinates are normalised to -1..1 around the centre. The corners go past 1 and
                // clamp to transparent.
                float dx = (x - cx) / cx;
                float dy = (y - cx) / cx;
                float r = Mathf.Sqrt(dx * dx + dy * dy);
                float a = Mathf.Clamp01(1f - r);
                // Squaring softens the falloff: at half radius alpha is 0.25.
                a *= a; // caída suave, sin borde duro
                c[y * size + x] = new Color(1f, 1f, 1f, a);
            }
        tex.SetPixels(c);
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
    }
}
