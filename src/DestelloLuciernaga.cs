/*
 * Plays a one-shot flash built from a single glow sprite: Lanzar creates a root object whose
 * Inicializar makes a glow child and a ring of spark children, and Update then animates them each
 * frame from the per-spark arrays filled there. Glow and sparks keep separate lifetimes, and the
 * root destroys itself on the first frame where none is left alive.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// A short flash: a glow that expands and fades plus a few small sparks that
/// fly off, slow down and fade. Drawn on top (high sortingOrder) but it blocks
/// nothing: no collider, no physics.
/// </summary>
public class DestelloLuciernaga : MonoBehaviour
{
    SpriteRenderer _fogonazo;
    float _fogonazoEscala, _fogonazoVida, _fogonazoTotal;
    SpriteRenderer[] _chispas;
    Vector2[] _velocidad;
    float[] _vida, _vidaTotal, _escalaBase;
    Color _color;

    /// <summary>Creates the flash at <paramref name="posicion"/>: glow + `chispas` sparks.</summary>
    public static void Lanzar(Vector3 posicion, Color color, Sprite spriteGlow, int chispas = 7)
    {
        // Without a sprite nothing is created.
        if (spriteGlow == null) return;
        GameObject go = new GameObject("DestelloLuciernaga");
        go.transform.position = posicion;
        go.AddComponent<DestelloLuciernaga>().Inicializar(color, spriteGlow, chispas);
    }

    void Inicializar(Color color, Sprite spriteGlow, int cantidad)
    {
        _color = color;

        // Glow that expands and fades.
        GameObject goFogonazo = new GameObject("Fogonazo");
        goFogonazo.transform.SetParent(transform, false);
        // _fogonazoEscala must match this starting scale, since Update grows the glow from it.
        goFogonazo.transform.localScale = Vector3.one * 0.6f;
        _fogonazo = goFogonazo.AddComponent<SpriteRenderer>();
        _fogonazo.sprite = spriteGlow;
        _fogonazo.color = _color;
        _fogonazo.sortingOrder = 40;
        _fogonazoEscala = 0.6f;
        // The glow lives 0.45 s; _fogonazoVida counts down from this total.
        _fogonazoTotal = 0.45f;
        _fogonazoVida = _fogonazoTotal;

        // Sparks: small glows that fly outward and fade.
        _chispas = new SpriteRenderer[cantidad];
        _velocidad = new Vector2[cantidad];
        _vida = new float[cantidad];
        _vidaTotal = new float[cantidad];
        _escalaBase = new float[cantidad];
        for (int i = 0; i < cantidad; i++)
        {
            GameObject sp = new GameObject("Chispa_" + i.ToString("00"));
            sp.transform.SetParent(transform, false);
            _escalaBase[i] = Random.Range(0.18f, 0.32f);
            sp.transform.localScale = Vector3.one * _escalaBase[i];
            SpriteRenderer sr = sp.AddComponent<SpriteRenderer>();
            sr.sprite = spriteGlow;
            sr.color = _color;
            sr.sortingOrder = 41;
            _chispas[i] = sr;

            // Sparks are spread evenly around the circle with up to 0.4 rad of jitter: with 7
            // sparks, spark 2 aims near 103 degrees.
            float ang = (float)i / cantidad * Mathf.PI * 2f + Random.Range(-0.4f, 0.4f);
            float rapidez = Random.Range(1.1f, 1.9f);
            _velocidad[i] = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * rapidez
                          + Vector2.up * Random.Range(0.2f, 0.6f);
            // Each spark has its own life of 0.45 to 0.8 s, so they fade out at different times.
            _vidaTotal[i] = Random.Range(0.45f, 0.8f);
            _vida[i] = _vidaTotal[i];
        }
    }

    void Update()
    {
        bool sigueVivo = false;
        float dt = Time.deltaTime;

        // Glow grows and disappears.
        if (_fogonazoVida > 0f)
        {
            _fogonazoVida -= dt;
            // p runs from 0 to 1 over the glow's life; scale goes from 0.6 to 0.6 * 3.6 = 2.16
            // while alpha falls linearly.
            float p = 1f - Mathf.Clamp01(_fogonazoVida / _fogonazoTotal);
            _fogonazo.transform.localScale = Vector3.one * (_fogonazoEscala * (1f + p * 2.6f));
            Color c = _color;
            c.a = _color.a * (1f - p);
            _fogonazo.color = c;
            if (_fogonazoVida > 0f) sigueVivo = true;
            else _fogonazo.enabled = false;
        }

        // Sparks: drag decelerates them and they shrink while fading.
        if (_chispas != null)
        {
            for (int i = 0; i < _chispas.Length; i++)
            {
                // Spent sparks are skipped; with zero sparks, only the glow keeps the object
                // alive.
                if (_vida[i] <= 0f) continue;
                _vida[i] -= dt;
                Transform t = _chispas[i].transform;
                t.localPosition += (Vector3)(_velocidad[i] * dt);
                // Drag takes 3.2 * dt of the speed each frame, about 5% per frame at 60 fps.
                _velocidad[i] *= 1f - 3.2f * dt;
                float q = 1f - Mathf.Clamp01(_vida[i] / _vidaTotal[i]);
                // Scale shrinks to 60% and alpha fades as (1 - q) squared, dropping fastest early
                // on.
                t.localScale = Vector3.one * (_escalaBase[i] * (1f - 0.4f * q));
                Color c = _color;
                c.a = _color.a * (1f - q) * (1f - q);
                _chispas[i].color = c;
                if (_vida[i] > 0f) sigueVivo = true;
                else _chispas[i].enabled = false;
            }
        }

        // The object is destroyed once the glow and every spark have run out.
        if (!sigueVivo) Destroy(gameObject);
    }
}
