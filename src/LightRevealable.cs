using UnityEngine;

/// <summary>
/// Elemento que se revela con la luz del haz pero que NO se activa
/// (ej. telarañas del Nivel 2): solo se hace visible mientras le llega luz.
/// Usa un LightSensitive puro como repetidor de intensidad: no tiene
/// UnityEvents cableados, así que no activa nada.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class LightRevealable : MonoBehaviour
{
    [Range(0f, 1f), Tooltip("Opacidad cuando no le da la luz (casi invisible).")]
    public float alfaOculto = 0.04f;
    [Range(0f, 1f), Tooltip("Opacidad cuando el haz lo está tocando.")]
    public float alfaRevelado = 0.7f;
    [Tooltip("Velocidad del fundido entre oculto y revelado.")]
    public float velocidadRevelado = 6f;
    [Tooltip("Color al revelarse (púrpura sutil para las telarañas, según el plan).")]
    public Color colorRevelado = new Color(0.75f, 0.55f, 0.95f);

    private LightSensitive _sensor;
    private Material _material;
    private SpriteRenderer _sprite;
    private float _alfa;

    private void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        // Repetidor de intensidad: umbral muy alto para que nunca emita evento
        // (lo usamos solo como detector de IluminadoAhora).
        _sensor.tiempoActivacion = 99999f;
        _sensor.permanente = false;

        _alfa = alfaOculto;
        _sprite = GetComponentInChildren<SpriteRenderer>();
        if (_sprite != null)
        {
            var c = colorRevelado;
            c.a = _alfa;
            _sprite.color = c;
            // Drawn at order 15, above the beam's 10.
            _sprite.sortingOrder = 15;
            // The material path is used only when there is no sprite.
            return;
        }
        var rend = GetComponentInChildren<Renderer>();
        if (rend != null)
        {
            var c = colorRevelado;
            c.a = _alfa;
            _material = UtilGrayBox.CrearMaterial(c);
            rend.sharedMaterial = _material;
            rend.sortingOrder = 15;
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.receiveShadows = false;
        }
    }

    private void Update()
    {
        // IluminadoAhora holds the sensor's last LateUpdate, so the reveal trails the light by a
        // frame.
        float objetivo = _sensor.IluminadoAhora ? alfaRevelado : alfaOculto;
        // At speed 6 about 45% of the gap closes per 0.1 s (1 - e^-0.6).
        _alfa = Mathf.Lerp(_alfa, objetivo, 1f - Mathf.Exp(-velocidadRevelado * Time.deltaTime));

        if (_sprite != null)
        {
            var c = colorRevelado;
            c.a = _alfa;
            _sprite.color = c;
        }
        else if (_material != null)
        {
            var c = colorRevelado;
            c.a = _alfa;
            UtilGrayBox.CambiarColor(_material, c);
        }
    }
}
