using UnityEngine;

/// <summary>
/// Hojita suelta que revolotea un ratito (deriva, gira y se desvanece) y luego se
/// borra sola. Pieza de vista + movimiento, no del camino.
/// </summary>
public class HojaRevoloteo : MonoBehaviour
{
    SpriteRenderer _sr;
    Vector2 _velocidad;
    float _giro;                  // grados/segundo, frena con el tiempo
    float _vida, _vidaTotal;      // tiempo que lleva revoloteando antes de esfumarse
    float _faseBalanceo, _frecBalanceo, _ampBalanceo;
    Color _color;

    /// <summary>Crea una hojita en una posición dada, con un impulso de partida.</summary>
    public static void Lanzar(Vector3 posicion, Sprite sprite, Color tinte, float escala, Vector2 impulso)
    {
        if (sprite == null) return;
        GameObject hoja = new GameObject("Hoja");
        hoja.transform.position = posicion;
        // Scale is set on the root, which also carries the sprite, so escala sizes the drawing
        // directly.
        hoja.transform.localScale = Vector3.one * escala;
        HojaRevoloteo r = hoja.AddComponent<HojaRevoloteo>();
        r.Inicializar(sprite, tinte, impulso);
    }

    void Inicializar(Sprite sprite, Color tinte, Vector2 impulso)
    {
        _sr = gameObject.AddComponent<SpriteRenderer>();
        _sr.sprite = sprite;
        // One above EstallidoNiebla's default order of 31, so leaves draw over fog bursts.
        _sr.sortingOrder = 32;
        _color = tinte;
        _sr.color = tinte;
        // Orientación inicial al azar + impulso con un poco de aleatoriedad.
        transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
        _velocidad = impulso + Random.insideUnitCircle * 0.4f;
        _giro = Random.Range(-180f, 180f);
        _vidaTotal = Random.Range(1.8f, 2.8f);
        _vida = _vidaTotal;
        _faseBalanceo = Random.Range(0f, Mathf.PI * 2f);
        _frecBalanceo = Random.Range(2f, 3.6f);
        _ampBalanceo = Random.Range(0.6f, 1.2f);
    }

    void Update()
    {
        float dt = Time.deltaTime;
        _vida -= dt;
        // Lifetime is 1.8–2.8 s. The leaf is destroyed before any more movement.
        if (_vida <= 0f) { Destroy(gameObject); return; }

        // Cae un poco (vilano) y luego se mantiene a la deriva
        _velocidad.y -= 1.2f * dt;
        _velocidad *= (1f - 1.5f * dt);
        // Balanceo lateral tipo vaivén al caer (hoja real)
        float balanceo = Mathf.Sin(Time.time * _frecBalanceo + _faseBalanceo) * _ampBalanceo;
        transform.position += (Vector3)(_velocidad * dt) + new Vector3(balanceo * dt, 0f, 0f);

        transform.Rotate(0f, 0f, _giro * dt);
        _giro *= (1f - 0.6f * dt);  // el giro se frena

        // Se esfuma suavemente sus últimos 0.6 s
        float f = Mathf.Clamp01(_vida / 0.6f);
        Color c = _color; c.a = _color.a * f;
        _sr.color = c;
    }
}
