using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Telón de telaraña que se abre QUEMÁNDOLO: al prenderse apaga sus
/// obstáculos y colliders, la seda se tiñe de brasa con una luz de llama y se
/// disuelve, y al final el objeto desaparece.
/// </summary>
public class TelonDeTelarana : PuertaAbrible
{
    [Tooltip("Segundos que tarda la seda en consumirse.")]
    public float duracionQuema = 1.8f;

    [Tooltip("Color de brasa al que se pone la seda mientras arde.")]
    public Color colorBrasa = new Color(1f, 0.62f, 0.28f);

    private bool _quemado;

    public bool Quemado => _quemado;

    /// <summary>Arranca la combustión, una sola vez.</summary>
    public void Quemar(Vector3 desde)
    {
        // Later calls are ignored, so a second flame cannot start another burn or add a second
        // light.
        if (_quemado) return;
        _quemado = true;

        StartCoroutine(Arder(desde));
    }

    private System.Collections.IEnumerator Arder(Vector3 desde)
    {
        // Apaga colisiones.
        foreach (Obstaculo o in GetComponentsInChildren<Obstaculo>(true))
            o.enabled = false;
        // Passing true also reaches inactive children, so nothing in the curtain blocks anymore
        // once it catches fire.
        foreach (Collider2D c in GetComponentsInChildren<Collider2D>(true))
            c.enabled = false;

        GestorAudio.Fogonazo();
        GestorVibracion.Vibracion(0.8f, 0.4f, 0.5f);

        // Recoge todos los sprites hijos para fundirlos en brasa.
        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
        // The original colours are kept so each frame blends from them, not from the previous
        // frame's already tinted colour.
        Color[] colores = new Color[sprites.Length];
        for (int i = 0; i < sprites.Length; i++) colores[i] = sprites[i].color;

        // Luz de la llama mientras dura.
        Light2D luz = gameObject.AddComponent<Light2D>();
        luz.shadowsEnabled = false;
        luz.lightType = Light2D.LightType.Point;
        luz.pointLightInnerRadius = 0.6f;
        luz.pointLightOuterRadius = 7f;
        luz.falloffIntensity = 0.5f;
        luz.color = new Color(1f, 0.72f, 0.4f);
        luz.intensity = 2.6f;

        // The 0.2 s floor keeps a zero or negative duration from dividing by zero.
        float dur = Mathf.Max(0.2f, duracionQuema);
        float t = 0f;
        while (t < dur)
        {
            t += Time.deltaTime;
            float p = Mathf.Clamp01(t / dur);
            float llama = 0.85f + 0.15f * Mathf.Sin(Time.time * 37f) * Mathf.Sin(Time.time * 23f);

            for (int i = 0; i < sprites.Length; i++)
            {
                if (sprites[i] == null) continue;
                // The ember tint is complete a third of the way through (p*3 reaches 1). Alpha
                // falls as 1 - p², so at p = 0.5 it is still at 75%.
                Color c = Color.Lerp(colores[i], colorBrasa, Mathf.Clamp01(p * 3f)) * llama;
                c.a = colores[i].a * (1f - p * p); // hacia el final se disuelve
                sprites[i].color = c;
            }

            luz.intensity = 2.6f * (1f - p) * llama;

            if (Random.value < 0.5f)
                GestorAudio.Chisporroteo(1f - p);

            yield return null;
        }

        Destroy(gameObject);
    }
}
