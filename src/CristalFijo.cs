using UnityEngine;

/// <summary>
/// Cristal fijo: no gira con el viento y se sienta SOBRE un zócalo de roca.
/// Opcionalmente lleva detrás del dibujo un cuerpo opaco para que no se vea a través de él.
/// Mismo patrón que los demás cristales: todo por código, nada de escenas a mano.
/// </summary>
[RequireComponent(typeof(RayoDeCristal))]
public class CristalFijo : MonoBehaviour
{
    [Tooltip("Dibujo de la piedra que sujeta el cristal (Arte/Cristal/ZocaloRoca.png, pintado en Flow). Vacío = una piedra gris pintada por código.")]
    public Sprite spriteZocalo;
    [Tooltip("Ancho del zócalo de roca, en unidades de MUNDO (no escala con el cristal).")]
    public float anchoZocalo = 1.3f;
    [Tooltip("Cuánto baja el centro del zócalo respecto al centro del cristal, en unidades de mundo.")]
    public float bajadaZocalo = 0.55f;
    [Tooltip("Color de la roca (tinte; con el dibujo de Flow va en blanco).")]
    public Color colorRoca = Color.white;
    [Tooltip("Cristal OPACO (Quararel, 2-sep): el cristal fijo no deja ver nada a través de él. Se pone detrás del dibujo del cristal una copia maciza en color de roca oscura.")]
    public bool cristalOpaco = true;
    [Tooltip("Color del cuerpo opaco que va detrás del dibujo del cristal.")]
    public Color colorCuerpo = new Color(0.16f, 0.18f, 0.24f, 1f);

    private static Sprite _spriteZocalo;

    private void Awake()
    {
        var rayo = GetComponent<RayoDeCristal>();
        // OnValidate repeats this, so the inspector cannot turn wind rotation back on.
        if (rayo != null) rayo.giraConElViento = false;
        // Un fijo no gira: si lleva GiroPorViento, se quita.
        var giro = GetComponent<GiroPorViento>();
        if (giro != null)
        {
            // Destroy is not allowed in edit mode, hence DestroyImmediate there.
            if (Application.isPlaying) Destroy(giro); else DestroyImmediate(giro);
        }
        // recolocar false keeps the transform of a socket that already exists.
        MontarZocalo(recolocar: false);
    }

    private void OnValidate()
    {
        var rayo = GetComponent<RayoDeCristal>();
        if (rayo != null) rayo.giraConElViento = false;
    }

    public void MontarZocalo(bool recolocar = true)
    {
        var hijo = transform.Find("Zocalo");
        if (hijo == null)
        {
            var go = new GameObject("Zocalo", typeof(SpriteRenderer));
            go.transform.SetParent(transform, false);
            hijo = go.transform;
            // A socket created here has no placement yet, so it is always positioned.
            recolocar = true;
        }
        var sr = hijo.GetComponent<SpriteRenderer>();
        bool conDibujo = spriteZocalo != null;
        // The generated stone multiplies the rock colour by (0.42, 0.42, 0.5): white becomes a
        // darker, bluer grey.
        sr.sprite = conDibujo ? spriteZocalo : SpriteZocalo();
        // Con sprite de Flow va con el color de roca tal cual; la piedra por código se oscurece y se enfría.
        sr.color = conDibujo ? colorRoca : colorRoca * new Color(0.42f, 0.42f, 0.5f, 1f);
        // The socket draws over every other child sprite, inactive ones included, and never below
        // order 1. Example: children at orders 0 and 3 put it at 4.
        int orden = 1;
        foreach (var s in GetComponentsInChildren<SpriteRenderer>(true))
            if (s != sr) orden = Mathf.Max(orden, s.sortingOrder + 1);
        sr.sortingOrder = orden;

        if (recolocar)
        {
            // Medidas en MUNDO: se compensa la escala y la rotación del padre.
            float pX = Mathf.Max(0.01f, Mathf.Abs(transform.lossyScale.x));
            float ancho = sr.sprite != null ? Mathf.Max(0.01f, sr.sprite.bounds.size.x) : 1f;
            // Only the x scale is compensated, and it is used for both axes, so size and offset
            // hold for a uniformly scaled crystal. Example: anchoZocalo 1.3, a generated sprite 1
            // unit wide and a lossy scale of 2 give escalaX 0.65, which is 1.3 units in the world.
            float escalaX = anchoZocalo / ancho / pX;
            // The generated stone is flattened to 62% of its width.
            hijo.localScale = new Vector3(escalaX, conDibujo ? escalaX : escalaX * 0.62f, 1f);
            // The drop is turned back by the crystal's world rotation, so the socket sits straight
            // below it in the world.
            hijo.localPosition = Quaternion.Inverse(transform.rotation) * new Vector3(0f, -bajadaZocalo / pX, 0.01f);
            // Cancels the crystal's world rotation, so the socket always sits level.
            hijo.localRotation = Quaternion.Inverse(transform.rotation);
        }

        MontarCuerpoOpaco();
    }

    /// <summary>Cristal opaco fijo: copia maciza del dibujo, en color de roca, un poco por detrás.</summary>
    private void MontarCuerpoOpaco()
    {
        var visual = transform.Find("Visual");
        var srCristal = visual != null ? visual.GetComponent<SpriteRenderer>() : null;

        var cuerpo = transform.Find("CuerpoOpaco");
        // Turning opacity off, or lacking a Visual sprite, removes any body left from before.
        if (!cristalOpaco || srCristal == null)
        {
            if (cuerpo != null)
            {
                if (Application.isPlaying) Destroy(cuerpo.gameObject); else DestroyImmediate(cuerpo.gameObject);
            }
            return;
        }
        if (cuerpo == null)
        {
            var go = new GameObject("CuerpoOpaco", typeof(SpriteRenderer));
            go.transform.SetParent(transform, false);
            cuerpo = go.transform;
        }
        cuerpo.localPosition = srCristal.transform.localPosition + new Vector3(0f, 0f, 0.005f);
        cuerpo.localRotation = srCristal.transform.localRotation;
        cuerpo.localScale = srCristal.transform.localScale;
        var sr = cuerpo.GetComponent<SpriteRenderer>();
        sr.sprite = srCristal.sprite;
        sr.flipX = srCristal.flipX;
        sr.flipY = srCristal.flipY;
        sr.color = colorCuerpo;
        sr.sortingLayerID = srCristal.sortingLayerID;
        // One order below the crystal sprite on the same layer, so it shows right behind the
        // drawing.
        sr.sortingOrder = srCristal.sortingOrder - 1;
    }

    /// <summary>Zócalo por código: un óvalo irregular de roca gris sombreada.</summary>
    private static Sprite SpriteZocalo()
    {
        // Built once and shared by every fixed crystal.
        if (_spriteZocalo != null) return _spriteZocalo;
        var px = new Color[64 * 64];
        float c = (64f - 1f) * 0.5f;
        for (int y = 0; y < 64; y++)
        {
            for (int x = 0; x < 64; x++)
            {
                float nx = (x - c) / c, ny = (y - c) / c;
                float ang = Mathf.Atan2(ny, nx);
                // nx and ny run from -1 to 1. The wobbly rim radius stays between 0.59 and 1.01,
                // and alpha fades over about 0.08 inside it for a soft edge.
                float bordeOva = 0.80f + 0.11f * Mathf.Sin(3f * ang + 0.7f) + 0.06f * Mathf.Sin(7f * ang + 2.1f) + 0.04f * Mathf.Sin(11f * ang);
                float r = Mathf.Sqrt(nx * nx + ny * ny);
                float a = Mathf.Clamp01((bordeOva - r) * 12f);
                if (a <= 0f) { px[y * 64 + x] = Color.clear; continue; }
                // The top-left corner gives about 1.0 and the bottom-right about 0.64, before
                // grain.
                float luz = 0.82f + 0.28f * (-nx * 0.5f + ny * 0.8f) * 0.5f; // arriba-izquierda luz, abajo-derecha sombra
                float grano = 0.06f * Mathf.Sin(x * 1.7f + y * 0.9f) * Mathf.Sin(y * 1.3f - x * 0.5f);
                float v = Mathf.Clamp01(luz + grano);
                px[y * 64 + x] = new Color(v, v, v, a);
            }
        }
        var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        tex.SetPixels(px);
        tex.Apply();
        tex.filterMode = FilterMode.Bilinear;
        // At 64 pixels per unit the generated sprite is exactly 1 world unit wide, which is the
        // width the placement divides by.
        _spriteZocalo = Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 64f);
        return _spriteZocalo;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.8f, 0.8f, 0.9f, 0.8f);
        Gizmos.DrawWireSphere(transform.position, 0.55f);
    }
}
