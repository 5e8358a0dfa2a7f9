using UnityEngine;

/// <summary>
/// La linterna de Lumi: un círculo de luz (mesh generado por código, sin sprites) que sigue
/// al apuntado del mando, con gradiente RADIAL dibujado desde vértices. Modo AMPLIO: círculo
/// grande de poca intensidad. Modo CONCENTRADO: círculo pequeño con el centro más intenso.
/// La intensidad resultante se entrega a los LightSensitive dentro del círculo.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class HazDeLuz : MonoBehaviour
{
    /// <summary>Factor 0..1 que atenúa el brillo del haz en este momento (lo actualiza Update).</summary>
    public static float AtenuacionActual { get; private set; } = 1f;

    /// <summary>Factor PEDIDO para este frame. Update lo reinicia a 1 tras usarlo.</summary>
    private static float _atenuacionPedida = 1f;

    /// <summary>Pide atenuar la luz ESTE frame: si varios lo piden, gana el factor menor.</summary>
    public static void Atenuar(float factor)
    {
        // Within a frame the lowest request wins, clamped to 0..1. The request resets to 1 after
        // Update reads it, so callers must ask every frame.
        _atenuacionPedida = Mathf.Min(_atenuacionPedida, Mathf.Clamp01(factor));
    }

    [Tooltip("Parámetros de la linterna. Si se deja vacío se usan valores por defecto (gray-box).")]
    public ConfiguracionHaz configuracion;

    public static HazDeLuz Instancia { get; private set; }

    private const int SEGMENTOS = 32;
    private Mesh _mesh;

    /// <summary>Posición actual del haz.</summary>
    public Vector2 PuntoFoco => transform.position;

    /// <summary>True mientras el haz está activo y dibujado.</summary>
    public bool Encendido { get; private set; }

    /// <summary>Radio ACTUAL del haz en mundo, según la concentración.</summary>
    public float RadioActual { get; private set; }

    /// <summary>
    /// -1 never matches a real value, so the first lit frame always builds the mesh.
    /// </summary>
    private float _radioConstruido = -1f;
    private float _concentracionConstruida = -1f;
    private float _atenuacionConstruida = -1f;

    private void Awake()
    {
        Instancia = this;
        if (configuracion == null)
            configuracion = ScriptableObject.CreateInstance<ConfiguracionHaz>();

        _mesh = new Mesh { name = "CirculoLinterna" };
        GetComponent<MeshFilter>().sharedMesh = _mesh;

        var rend = GetComponent<MeshRenderer>();
        rend.sharedMaterial = UtilGrayBox.CrearMaterial(Color.white);
        rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        rend.receiveShadows = false;
        rend.sortingOrder = 10;
    }

    private void OnDestroy()
    {
        if (Instancia == this) Instancia = null;
    }

    private void Start()
    {
        var lumi = FindFirstObjectByType<ComportamientoLumi>();
        if (lumi != null) transform.position = lumi.transform.position;
        // El apuntado arranca donde está el haz (sobre Lumi) y no en el centro de la pantalla.
        var puntero = EntradaJoyCon.Instancia;
        if (puntero != null) puntero.EstablecerApuntadoInicial(transform.position);
    }

    private void Update()
    {
        var puntero = EntradaJoyCon.Instancia;
        var cam = Camera.main;
        if (puntero == null || cam == null || !puntero.HazActivo) { Apagar(); return; }

        // Apuntado normalizado (-1..1) -> viewport (0..1).
        Vector2 norm = puntero.ApuntadoNormalizado;
        // The z value is the camera's distance to the z=0 plane, e.g. 10 for a camera at z=-10.
        // Aim (0,0) maps to viewport (0.5,0.5), the screen centre.
        Vector3 vp = new Vector3((norm.x + 1f) * 0.5f, (norm.y + 1f) * 0.5f, -cam.transform.position.z);
        Vector3 objetivo = cam.ViewportToWorldPoint(vp);
        objetivo.z = 0f;

        // Primer frame o sin suavizado: salto inmediato.
        if (!Encendido || configuracion.suavizadoMovimiento <= 0f)
        {
            transform.position = objetivo;
        }
        else
        {
            float factor = 1f - Mathf.Exp(-configuracion.suavizadoMovimiento * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, objetivo, factor);
        }
        Encendido = true;

        float concentracion = puntero.Concentracion;
        // With the defaults, concentration 0.5 gives a radius of 1.35, midway between 1.8 and 0.9.
        float radio = Mathf.Lerp(configuracion.radioCirculo, configuracion.radioConcentrado, concentracion);
        float intensidadMax = Mathf.Lerp(configuracion.intensidadAmplia, configuracion.intensidadConcentrada, concentracion);

        RadioActual = radio;

        Vector2 puntoHaz = transform.position;

        for (int i = 0; i < LightSensitive.Instancias.Count; i++)
        {
            var sensor = LightSensitive.Instancias[i];
            // Dentro de una zarza el haz no alcanza, salvo a la propia zona.
            if (ZonaSusto.PuntoEnZarza(sensor.transform.position, 0f)
                && sensor.GetComponent<ZonaSusto>() == null) continue;

            float distancia = Vector2.Distance(sensor.transform.position, puntoHaz);
            // Radio del OBJETO: tocar cualquier punto de su borde lo ilumina. Nunca negativo.
            distancia = Mathf.Max(0f, distancia - sensor.radioObjeto);
            if (distancia > radio) continue;

            // The ratio stays within 0..1 because farther sensors were skipped. At 0.9 of 1.8 with
            // the linear curve: 0.5 × 0.55 = 0.275.
            float intensidad = configuracion.falloff.Evaluate(distancia / radio) * intensidadMax;
            float requerida = Mathf.Max(configuracion.intensidadMinimaActivacion, sensor.intensidadMinima);

            // Below the threshold the sensor gets no call at all, so it decays as if unlit.
            if (intensidad >= requerida)
                sensor.RecibirLuz(intensidad);
        }

        // La atenuación pedida se aplica suavizada y se reinicia para el siguiente frame.
        AtenuacionActual = Mathf.Lerp(AtenuacionActual, _atenuacionPedida,
            1f - Mathf.Exp(-7f * Time.deltaTime));
        _atenuacionPedida = 1f;

        // Si cambió lo que hay que dibujar, se vuelve a construir el mesh.
        if (Mathf.Abs(radio - _radioConstruido) > 0.01f ||
            Mathf.Abs(concentracion - _concentracionConstruida) > 0.02f ||
            Mathf.Abs(AtenuacionActual - _atenuacionConstruida) > 0.02f)
        {
            ConstruirCirculo(radio, concentracion);
            _radioConstruido = radio;
            _concentracionConstruida = concentracion;
            _atenuacionConstruida = AtenuacionActual;
        }
    }

    private void Apagar()
    {
        Encendido = false;
        _mesh.Clear();
        // Resetting these forces a rebuild on the next lit frame.
        _radioConstruido = -1f;
        _concentracionConstruida = -1f;
    }

    /// <summary>
    /// Construye un círculo con gradiente radial por vértices (color de la configuración,
    /// alfa plena en el centro y alfa cero en el borde).
    /// </summary>
    private void ConstruirCirculo(float radio, float concentracion)
    {
        Color claro = configuracion.colorLuz;
        // La concentración aviva el centro; la atenuación lo apaga.
        claro.a = Mathf.Clamp01(claro.a * (1f + concentracion * 0.35f) * AtenuacionActual);

        // Vértices: 0 = centro; [1..S] = borde interior (radio*0.5);
        // [1+S .. 2S] = borde exterior (radio, alfa cero).
        Vector3[] verts = new Vector3[1 + SEGMENTOS * 2];
        Color[] colores = new Color[verts.Length];
        // Three triangles per segment: one in the centre fan and two for the outer ring's quad.
        int[] triangulos = new int[SEGMENTOS * 3 * 3];

        // El borde interior toma el alfa de la curva de caída a mitad de radio.
        verts[0] = Vector3.zero;
        colores[0] = claro;
        // The default linear curve gives 0.5 here, so the inner ring has half the centre alpha.
        float alfaBorde = claro.a * Mathf.Clamp01(configuracion.falloff.Evaluate(0.5f));
        Color claroBorde = new Color(claro.r, claro.g, claro.b, alfaBorde);

        Color claroFuera = new Color(claro.r, claro.g, claro.b, 0f);
        for (int i = 0; i < SEGMENTOS; i++)
        {
            float angulo = i / (float)SEGMENTOS * Mathf.PI * 2f;
            Vector3 dir = new Vector3(Mathf.Cos(angulo), Mathf.Sin(angulo), 0f);
            verts[1 + i] = dir * (radio * 0.5f);
            colores[1 + i] = claroBorde;
            verts[1 + SEGMENTOS + i] = dir * radio;
            colores[1 + SEGMENTOS + i] = claroFuera;
        }

        int t = 0;
        for (int i = 0; i < SEGMENTOS; i++)
        {
            int dentro = 1 + i;
            // The modulo joins the last segment back to the first vertex.
            int dentroSig = 1 + ((i + 1) % SEGMENTOS);
            int fuera = 1 + SEGMENTOS + i;
            int fueraSig = 1 + SEGMENTOS + ((i + 1) % SEGMENTOS);

            triangulos[t++] = 0; triangulos[t++] = dentro; triangulos[t++] = dentroSig;
            triangulos[t++] = dentro; triangulos[t++] = fuera; triangulos[t++] = fueraSig;
            triangulos[t++] = dentro; triangulos[t++] = fueraSig; triangulos[t++] = dentroSig;
        }

        // Reusar el mesh (Clear+reasignación) en vez de uno nuevo cada vez.
        _mesh.Clear();
        _mesh.vertices = verts;
        _mesh.colors = colores;
        _mesh.triangles = triangulos;
        // Bounds must follow the new radius, or the renderer could cull the circle too early.
        _mesh.RecalculateBounds();
    }
}
