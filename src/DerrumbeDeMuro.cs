/*
 * Breaks walls into debris in two ways, each by spawning a helper object that carries this
 * component and runs one coroutine until it destroys itself. Romper hands an existing wall to
 * Derrumbar, which switches the wall's behaviour off, reparents its sprite renderers under the
 * helper and moves them by hand from per-block velocity arrays, then destroys both wall and
 * helper. RomperEnPiedras runs Piedras instead, which spawns new physics rocks using lazily built,
 * shared procedural rock sprites, plus temporary colliders copied from nearby obstacles for them
 * to land on. Both paths add an orange point light and glow sparks that fade on a fixed timeline.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// A wall's blocks fly apart and fall for a moment among sparks and an orange
/// light, then the whole wall object is removed. Each block keeps its own arc,
/// gravity and spin.
/// </summary>
public class DerrumbeDeMuro : MonoBehaviour
{
    /// <summary>
    /// A null target returns at once; otherwise the helper starts at the wall's position, and the
    /// coroutine it starts owns the target until it destroys it.
    /// </summary>
    public static void Romper(GameObject objetivo, Vector3 desde)
    {
        if (objetivo == null) return;
        GameObject go = new GameObject("Derrumbe_" + objetivo.name);
        go.transform.position = objetivo.transform.position;
        DerrumbeDeMuro d = go.AddComponent<DerrumbeDeMuro>();
        // The coroutine runs on the new helper, so its lifetime ends with the Destroy(gameObject)
        // at the end of Derrumbar.
        d.StartCoroutine(d.Derrumbar(objetivo, desde));
    }

    /// <summary>Rock pieces: each piece draws its own
    /// little rock and falls as its own body.</summary>
    public static void RomperEnPiedras(Vector3 centro, Vector2 tamano, Vector3 desde, Color color,
                                       int cantidad, int orden)
    {
        GameObject go = new GameObject("Piedras_derrumbe");
        go.transform.position = centro;
        DerrumbeDeMuro d = go.AddComponent<DerrumbeDeMuro>();
        // cantidad is clamped to 4..80, so a request of 100 spawns 80 rocks and a request of 0
        // still spawns 4.
        d.StartCoroutine(d.Piedras(centro, tamano, desde, color, Mathf.Clamp(cantidad, 4, 80), orden));
    }

    /// <summary>
    /// Cache of the six rock sprites, built on the first SpritePiedra call and shared by every
    /// caller for the rest of the run.
    /// </summary>
    static Sprite[] _piedras;

    /// <summary>A rough round rock: angular radius from noise, shaded top-left,
    /// neat pixel edge. One contour texture per variant, everything 32x32.</summary>
    static Sprite SpritePiedra(int variante)
    {
        if (_piedras == null)
        {
            _piedras = new Sprite[6];
            for (int v = 0; v < 6; v++)
            {
                // Seeding each variant with a fixed value makes the six shapes the same from one
                // run to the next.
                var rnd = new System.Random(100 + v);
                float[] tabla = new float[8];
                // Eight radii, one per 45-degree sector, each between 0.62 and 0.98 of the
                // half-size, give the outline its bumps.
                for (int i = 0; i < 8; i++) tabla[i] = 0.62f + 0.36f * (float)rnd.NextDouble();
                Color[] px = new Color[32 * 32];
                float centro = 15.5f;
                for (int y = 0; y < 32; y++)
                {
                    for (int x = 0; x < 32; x++)
                    {
                        // dx and dy map pixel positions to roughly -1..1 around the middle of the
                        // texture.
                        float dx = (x - centro) / centro, dy = (y - centro) / centro;
                        float ang = Mathf.Atan2(dy, dx);
                        if (ang < 0f) ang += Mathf.PI * 2f;
                        // The angle becomes a position in 0..8 along the radius table; an angle of
                        // pi gives t = 4, blending sector 4 toward 5, and sector 7 wraps to 0.
                        float t = ang / (Mathf.PI * 2f) * 8f;
                        int i0 = (int)t % 8, i1 = (i0 + 1) % 8;
                        float radio = Mathf.Lerp(tabla[i0], tabla[i1], Mathf.SmoothStep(0f, 1f, t - (int)t));
                        float dist = Mathf.Sqrt(dx * dx + dy * dy);
                        // Alpha ramps over about one pixel: it is 1 once a pixel lies 1/13.95 of
                        // the half-size (about 1.1 pixels) inside the outline, and 0 outside it.
                        float a = Mathf.Clamp01((radio - dist) * centro * 0.9f);
                        // Pixels toward the upper left (negative dx, positive dy, since row 0 is
                        // the bottom) are brighter, and a band 0.25 wide just inside the rim is
                        // darkened by up to 0.35; the centre pixel comes out at 0.78.
                        float luz = Mathf.Clamp01(0.78f + 0.22f * (-dx * 0.55f + dy * 0.75f)
                                                  - 0.35f * Mathf.Clamp01((dist - radio + 0.25f) / 0.25f));
                        px[y * 32 + x] = new Color(luz, luz, luz, a);
                    }
                }
                var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
                // Point filtering keeps the hard pixel edge when the small texture is scaled up.
                tex.filterMode = FilterMode.Point;
                tex.SetPixels(px);
                tex.Apply();
                // At 64 pixels per unit, each rock sprite is half a world unit across before the
                // piece's own scale.
                _piedras[v] = Sprite.Create(tex, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 64f);
                _piedras[v].name = "Piedra_" + v;
            }
        }
        // Any int maps onto a variant, so callers can pass a running index: 7 picks variant 1.
        return _piedras[Mathf.Abs(variante) % _piedras.Length];
    }

    IEnumerator Piedras(Vector3 centro, Vector2 tamano, Vector3 desde, Color color, int cantidad, int orden)
    {
        int capa = LayerMask.NameToLayer("Ignore Raycast");

        // Stand-ins of the nearby obstacles, on the rocks' layer, so the rocks
        // land and roll on them.
        foreach (Obstaculo cerca in Obstaculo.Instancias)
        {
            if (cerca == null || !cerca.isActiveAndEnabled) continue;
            if (Vector2.Distance(cerca.transform.position, centro) > 14f + cerca.tamano.magnitude) continue;
            GameObject sue = new GameObject("SueloPiedras");
            sue.layer = capa;
            sue.transform.SetParent(transform, false);
            sue.transform.position = cerca.transform.position;
            sue.transform.rotation = cerca.transform.rotation;
            // A box obstacle gets a box of its tamano; any other shape gets a circle of its radio.
            if (cerca.forma == Obstaculo.Forma.Caja)
            {
                BoxCollider2D cb = sue.AddComponent<BoxCollider2D>();
                cb.size = cerca.tamano;
            }
            else
            {
                CircleCollider2D cc = sue.AddComponent<CircleCollider2D>();
                cc.radius = cerca.radio;
            }
        }

        var bloques = new System.Collections.Generic.List<SpriteRenderer>();
        for (int i = 0; i < cantidad; i++)
        {
            GameObject go = new GameObject("Piedra", typeof(SpriteRenderer));
            go.layer = capa;
            go.transform.SetParent(transform, true);
            // Born inside the wall area so they cover what they vanish over.
            Vector2 al = new Vector2((Random.value - 0.5f) * tamano.x * 0.8f,
                                     (Random.value - 0.5f) * tamano.y * 0.8f);
            go.transform.position = centro + (Vector3)al;
            go.transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
            // Rock size follows the smaller side of the area: for a 2 by 4 area, 2 * 0.22 = 0.44
            // is raised to the 0.5 floor, giving scales 0.175 to 0.55.
            float escala = Random.Range(0.35f, 1.1f) * Mathf.Clamp(Mathf.Min(tamano.x, tamano.y) * 0.22f, 0.5f, 1.6f);
            go.transform.localScale = Vector3.one * escala;
            SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
            // Passing the loop index cycles through the six variants in turn.
            sr.sprite = SpritePiedra(i);
            sr.sortingOrder = orden + 30;
            float tono = Random.Range(0.8f, 1.15f);
            // Each rock is tinted 0.8 to 1.15 times the given color, clamped per channel, and
            // starts fully opaque whatever the color's alpha.
            sr.color = new Color(Mathf.Clamp01(color.r * tono), Mathf.Clamp01(color.g * tono),
                                 Mathf.Clamp01(color.b * tono), 1f);
            // Body: a circular rock, wild spin, solid so it rolls off piles.
            CircleCollider2D cc = go.AddComponent<CircleCollider2D>();
            cc.radius = 0.2f;
            Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
            rb.gravityScale = 2.5f;
            rb.linearDamping = 0.15f;
            rb.angularDamping = 0.4f;
            // Continuous detection keeps small, fast rocks from tunnelling through colliders at
            // these speeds.
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            Vector2 hacia = go.transform.position - desde;
            // The distance is floored at 0.5 so a rock born at the blast point still gets a finite
            // boost.
            float dist = Mathf.Max(0.5f, hacia.magnitude);
            // Outward speed falls with distance from desde as 2/sqrt(dist): at 4 units the 4..10
            // range is kept as is, at 0.5 it is multiplied by about 2.83; an upward kick of 2..7
            // and up to 1.5 of random jitter are added.
            rb.linearVelocity = hacia / dist * Random.Range(4f, 10f) * (2f / Mathf.Sqrt(dist))
                                + Vector2.up * Random.Range(2f, 7f) + Random.insideUnitCircle * 1.5f;
            rb.angularVelocity = Random.Range(-720f, 720f);
            bloques.Add(sr);
        }

        // The light sits on the helper and the sparks are its children, so the final Destroy
        // removes them all.
        Light2D luz = gameObject.AddComponent<Light2D>();
        luz.shadowsEnabled = false;
        luz.lightType = Light2D.LightType.Point;
        luz.pointLightInnerRadius = 0.3f;
        luz.pointLightOuterRadius = 6f;
        luz.falloffIntensity = 0.5f;
        luz.color = new Color(1f, 0.75f, 0.4f);
        luz.intensity = 2.5f;
        Sprite glow = LlamaAnclaje.CrearSpriteRadial();

        var chispas = new System.Collections.Generic.List<Transform>();
        var srChispas = new System.Collections.Generic.List<SpriteRenderer>();
        var rumbos = new System.Collections.Generic.List<Vector2>();
        for (int i = 0; i < 24; i++)
        {
            GameObject go = new GameObject("Chispa", typeof(SpriteRenderer));
            go.transform.SetParent(transform, false);
            go.transform.position = centro + (Vector3)(Random.insideUnitCircle * 0.6f);
            SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
            sr.sprite = glow;
            sr.sortingOrder = orden + 32;
            sr.color = Color.Lerp(new Color(1f, 0.55f, 0.15f), new Color(1f, 0.95f, 0.7f), Random.value);
            float ang = Random.value * Mathf.PI * 2f;
            // Each spark gets a random direction at 2 to 7 units per second, stored by index
            // alongside its transform and renderer.
            rumbos.Add(new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * Random.Range(2f, 7f));
            chispas.Add(go.transform);
            srChispas.Add(sr);
        }

        float t = 0f;
        // The effect lasts 2.1 s: sparks and light finish fading at 0.8 s, when e reaches 1, while
        // rocks stay opaque until 1.6 s and then fade over the last 0.5 s.
        while (t < 2.1f)
        {
            float dt = Time.deltaTime;
            t += dt;
            float e = Mathf.Clamp01(t / 0.8f);
            // They keep falling, dissolving at the end.
            float des = Mathf.Clamp01((t - 1.6f) / 0.5f);
            for (int i = 0; i < bloques.Count; i++)
            {
                // Destroyed rocks compare equal to null in Unity and are skipped.
                if (bloques[i] == null) continue;
                Color c = bloques[i].color;
                // At t = 1.85 s, des is 0.5 and every rock is half transparent; physics keeps
                // moving them throughout.
                c.a = 1f - des;
                bloques[i].color = c;
            }
            for (int i = 0; i < chispas.Count; i++)
            {
                if (chispas[i] == null) continue;
                // Sparks slow to 30% of their speed as e reaches 1, drift up at 1.5 units per
                // second, and shrink from scale 0.3 to 0.
                chispas[i].position += (Vector3)(rumbos[i] * (1f - 0.7f * e) * dt) + Vector3.up * (1.5f * dt);
                chispas[i].localScale = Vector3.one * (0.3f * (1f - e));
                Color c = srChispas[i].color;
                c.a = 1f - e;
                srChispas[i].color = c;
            }
            luz.intensity = 2.5f * (1f - e);
            yield return null;
        }
        Destroy(gameObject);
    }

    IEnumerator Derrumbar(GameObject objetivo, Vector3 desde)
    {
        // Before breaking: the wall stops acting, colliders and scripts off.
        foreach (Obstaculo ob in objetivo.GetComponentsInChildren<Obstaculo>(true))
            ob.enabled = false;
        foreach (Collider2D cc in objetivo.GetComponentsInChildren<Collider2D>(true))
            cc.enabled = false;
        foreach (MonoBehaviour comp in objetivo.GetComponentsInChildren<MonoBehaviour>(true))
        {
            // Obstaculo components were already handled above, so this pass skips them and
            // disables every other script, inactive ones included.
            if (comp == null || comp is Obstaculo) continue;
            comp.enabled = false;
        }
        GestorAudio.Fogonazo();
        GestorAudio.Crujido();
        GestorVibracion.Vibracion(1f, 0.5f, 0.6f);
        const float duracion = 1.4f;
        // Only renderers on active objects are collected, since includeInactive is left false
        // here, unlike the passes above.
        var bloques = new System.Collections.Generic.List<SpriteRenderer>(
            objetivo.GetComponentsInChildren<SpriteRenderer>());

        int n = bloques.Count;
        Vector2[] velos = new Vector2[n];
        float[] giros = new float[n];
        Color[] colores = new Color[n];

        Vector3 centro = Vector3.zero;
        // The helper moves to the mean of the block centres; with no renderers the division is
        // skipped and centro stays at the world origin.
        for (int i = 0; i < n; i++) centro += bloques[i].bounds.center;
        if (n > 0) centro /= n;
        transform.position = centro;

        for (int i = 0; i < n; i++)
        {
            SpriteRenderer sr = bloques[i];
            // Keeping world position while reparenting means the blocks don't jump, and the final
            // Destroy(gameObject) takes them along.
            sr.transform.SetParent(transform, true);
            // Adding 30 keeps the blocks' order among themselves while raising all of them.
            sr.sortingOrder += 30;
            // The closer to the blast, the faster it flies off.
            Vector2 hacia = sr.bounds.center - desde;
            float dist = Mathf.Max(0.5f, hacia.magnitude);
            Vector2 dir = hacia / dist;
            // At dist 1 the force is 2.5, giving 10 to 20 units per second outward; at 4 units it
            // is 1.25, giving 5 to 10; an upward 2 to 5 is added either way.
            float fuerza = 2.5f / Mathf.Sqrt(dist);
            velos[i] = dir * UnityEngine.Random.Range(4f, 8f) * fuerza + Vector2.up * UnityEngine.Random.Range(2f, 5f);
            giros[i] = UnityEngine.Random.Range(-360f, 360f);
            // Each block's starting color is saved so the fade scales its own alpha instead of
            // compounding frame by frame.
            colores[i] = sr.color;
        }

        // Light framing the break: orange, fading out with the blocks.
        Light2D luz = gameObject.AddComponent<Light2D>();
        luz.shadowsEnabled = false;
        luz.lightType = Light2D.LightType.Point;
        luz.pointLightInnerRadius = 0.5f;
        luz.pointLightOuterRadius = 9f;
        luz.falloffIntensity = 0.5f;
        luz.color = new Color(1f, 0.75f, 0.4f);
        luz.intensity = 3f;

        // Sparks: sprites that fly off and go out.
        Sprite glow = LlamaAnclaje.CrearSpriteRadial();
        Transform[] chispas = new Transform[28];
        SpriteRenderer[] srChispas = new SpriteRenderer[28];
        Vector2[] rumbos = new Vector2[28];
        for (int i = 0; i < 28; i++)
        {
            GameObject go = new GameObject("Chispa_" + i, typeof(SpriteRenderer));
            go.transform.SetParent(transform, false);
            // Sparks start scattered along the line from the blast point to the wall centre.
            go.transform.position = Vector3.Lerp(desde, centro, UnityEngine.Random.value);
            SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
            sr.sprite = glow;
            sr.sortingOrder = 72;
            sr.color = Color.Lerp(new Color(1f, 0.55f, 0.15f), new Color(1f, 0.95f, 0.7f), UnityEngine.Random.value);
            float ang = UnityEngine.Random.value * Mathf.PI * 2f;
            rumbos[i] = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * UnityEngine.Random.Range(2f, 7f);
            chispas[i] = go.transform;
            srChispas[i] = sr;
        }

        float t = 0f;
        // p runs from 0 to 1 over duracion, so blocks, sparks and light all finish together.
        while (t < duracion)
        {
            float dt = Time.deltaTime;
            t += dt;
            float p = Mathf.Clamp01(t / duracion);
            for (int i = 0; i < n; i++)
            {
                SpriteRenderer sr = bloques[i];
                if (sr == null) continue;
                // Every block owns its gravity: they fall and keep their own arc.
                velos[i] += Vector2.down * 14f * dt;
                sr.transform.position += (Vector3)(velos[i] * dt);
                sr.transform.Rotate(0f, 0f, giros[i] * dt);
                Color c = colores[i];
                // At p = 0.5 a block keeps 75% of its starting alpha, and it reaches 0 at the end.
                c.a = colores[i].a * (1f - (p * p)); // on the last stretch it fades out
                sr.color = c;
            }
            for (int i = 0; i < chispas.Length; i++)
            {
                // Same spark motion as in Piedras, timed by p over 1.4 s.
                chispas[i].position += (Vector3)(rumbos[i] * (1f - 0.7f * p) * dt)
                                       + Vector3.up * (1.5f * dt);
                chispas[i].localScale = Vector3.one * (0.3f * (1f - p));
                Color c = srChispas[i].color;
                c.a = 1f - p;
                srChispas[i].color = c;
            }
            luz.intensity = 3f * (1f - p);
            yield return null;
        }

        // The wall is destroyed first, then the helper, which by now holds the reparented blocks
        // and the sparks.
        Destroy(objetivo);
        Destroy(gameObject);
    }
}
