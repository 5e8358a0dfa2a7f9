using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Runa antigua del Nivel 1 — puerta con acertijo. No se resuelve BARRIENDO: hay que
/// CARGARLA con luz hasta que su sensor se active; entonces abre las puertas de
/// <see cref="loQueAbre"/>: el premio es el nicho con su tesoro.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class RunaDeLuz : MonoBehaviour
{
    [Tooltip("Las puertas que aparta al completarse.")]
    public PuertaAbrible[] loQueAbre;

    [Tooltip("CONTORNO de la piedra (hijo; el sprite RunaAro.png es ahora la silueta calcada de " +
             "RunaPiedra). Con la linterna posada encima se insinúa, diciendo 'esto es " +
             "interactuable'; con el haz concentrado cargando se enciende fuerte.")]
    public SpriteRenderer aro;

    [Tooltip("Color del contorno insinuado (luz posada) y encendido del todo (cargando o completada). " +
             "El alfa lo lleva el código. DORADO también en reposo (Quararel, 9-dic: sin brillo rojo; antes era rojo y viraba al dorado al cargar).")]
    public Color colorApagado = new Color(1f, 0.92f, 0.62f, 1f);

    public Color colorEncendido = new Color(1f, 0.92f, 0.62f, 1f);

    [Tooltip("Luz propia de la runa cuando está cargada (opcional, hijo).")]
    public Light2D luz;

    private LightSensitive _sensor;
    private bool _abierta;
    private float _cargaPrevia;
    private float _brillo; // brillo suavizado del contorno

    private void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        // A fallback light is created at intensity 0, so the rune stays dark until it has charge.
        if (luz == null)
        {
            var go = new GameObject("LuzRuna");
            go.transform.SetParent(transform, false);
            luz = go.AddComponent<Light2D>();
            luz.shadowsEnabled = false;
            luz.lightType = Light2D.LightType.Point;
            luz.pointLightInnerRadius = 0.2f;
            luz.pointLightOuterRadius = 2.6f;
            luz.falloffIntensity = 0.55f;
            luz.intensity = 0f;
        }
    }

    private void Update()
    {
        float carga = _sensor.Exposicion01;

        // Contorno de la piedra calcada (el sprite del aro): APAGADO en reposo, el toque
        // del haz INSINÚA la silueta y la carga la enciende del todo; completada, brilla fijo.
        if (aro != null)
        {
            // Con el haz encendido encima, la piedra se ilumina un poco; cargando, más. Mientras
            // la toca o la carga, el haz se atenúa.
            var haz = HazDeLuz.Instancia;
            bool enHaz = haz != null && haz.Encendido &&
                         Vector2.Distance(haz.PuntoFoco, transform.position) <= haz.RadioActual + 0.3f;
            // Target brightness: 0.6 when activated, 0.7 to 1.0 while charging, 0.55 under the
            // beam alone, otherwise 0.
            float brilloObjetivo = _sensor.Activado ? 0.6f
                : carga > 0.02f ? Mathf.Lerp(0.7f, 1f, carga)
                : enHaz ? 0.55f : 0f;
            // Frame-rate independent smoothing: at 60 fps, brillo closes about 12.5% of the gap
            // each frame.
            _brillo = Mathf.Lerp(_brillo, brilloObjetivo, 1f - Mathf.Exp(-8f * Time.deltaTime));
            if (enHaz || carga > 0.02f)
            {
                // The beam is dimmed harder as charge rises, from 0.55 at zero down to 0.4 when
                // full.
                HazDeLuz.Atenuar(Mathf.Lerp(0.55f, 0.4f, carga));
            }
            // Pulse amplitude is never below 0.09 × 0.45 ≈ 4%, and the pulse speeds up with
            // charge.
            float pulso = 1f + 0.09f * Mathf.Max(0.45f, carga)
                              * Mathf.Sin(Time.time * (1.8f + 2.4f * carga));
            var c = Color.Lerp(colorApagado, colorEncendido, _sensor.Activado ? 1f : carga);
            c.a = Mathf.Clamp01(_brillo * pulso);
            aro.color = c;
            aro.transform.localScale = Vector3.one;
        }

        // Luz propia de la runa.
        if (luz != null)
        {
            luz.color = Color.Lerp(colorApagado, colorEncendido, _sensor.Activado ? 1f : carga);
            // Once activated, brillo settles at 0.6, so intensity settles at 0.55.
            luz.intensity = _sensor.Activado ? 0.55f * _brillo / 0.6f : _brillo * (0.5f + 1.1f * carga);
        }

        // The sound plays each time charge crosses a quarter mark, for example going from 0.24 to
        // 0.26.
        if (Mathf.FloorToInt(carga * 4f) > Mathf.FloorToInt(_cargaPrevia * 4f))
        {
            GestorAudio.DestelloPista();
        }
        _cargaPrevia = carga;

        // _abierta makes the doors open only once while the sensor stays activated.
        if (!_abierta && _sensor.Activado)
        {
            _abierta = true;
            foreach (var p in loQueAbre)
            {
                if (p != null)
                {
                    p.Abrir();
                }
            }
            GestorAudio.AcordeFlor();
            GestorVibracion.Puff();
        }
    }
}
