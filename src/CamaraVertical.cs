using UnityEngine;

/// <summary>
/// La cámara SIEMPRE muestra TODO el ancho (el escenario ya está acotado a la
/// pantalla en X) y los niveles se recorren en vertical, abajo→arriba.
///
/// El travelling lo hace el foco de la linterna: al acercarse a la franja del
/// borde superior o inferior de la pantalla, la cámara se desplaza hacia allí.
///
/// La palanca del viento también puede hacer travelling con su propio cursor.
///
/// Modelo (cámara ortográfica, ancho en unidades = 2 × size × aspecto):
///   · centro  = bounds del sprite FondoNivel → si no hay, posición inicial.
///   · mitadAlto = mitad del alto del NIVEL (no medida en el arranque).
///   · holgura: la cámara nunca se separa de Lumi en Y más de holguraLumi,
///     para no llevar a Lumi fuera de plano.
///   · el suavizado vive en la cámara (Lerp), no en el input.
/// </summary>
public class CamaraVertical : MonoBehaviour
{
    [Header("Travelling por la franja del CURSOR")]
    [Tooltip("Anchura de la franja de borde (arriba/abajo) que dispara el scroll (fracción de pantalla).")]
    [Range(0.05f, 0.45f)]
    public float margenBorde = 0.18f;
    [Tooltip("Velocidad máxima de travelling (u/s) con el cursor pegado al borde.")]
    public float velocidadScroll = 8f;
    [Tooltip("Suavizado de la velocidad (mayor = responde más rápido).")]
    public float suavizado = 5f;

    [Header("Nivel vertical")]
    [Tooltip("Mitad del ALTO del nivel en u. 0 = medirlo del sprite de FondoNivel.")]
    public float mitadAltoNivel;
    [Tooltip("Holgura máxima entre cámara y Lumi en Y (≈ media pantalla 4.7): Lumi NUNCA sale de plano.")]
    public float holguraLumi = 4f;

    [Header("Palanca de viento → recentrar")]
    [Tooltip("La palanca del viento también hace travelling (recentrar sin mover a Lumi).")]
    public bool vientoMueveCamara = true;
    [Tooltip("Deflexión mínima de la palanca para que su cursor haga scroll (soltar = cámara quieta).")]
    public float deflexionMinimaScroll = 0.10f;

    private float _centroY;
    private float _centroX;
    private float _velocidad;
    private Camera _cam;
    private Transform _lumi;

    private void Awake()
    {
        _cam = GetComponent<Camera>();
        // MedirNivel must run after _cam is set and before AcotarY, which reads
        // _cam.orthographicSize, _centroY and mitadAltoNivel.
        MedirNivel();

        // La cámara arranca a la altura de Lumi, acotada a los límites del nivel.
        var lumi = Object.FindFirstObjectByType<ComportamientoLumi>();
        float ySalida = lumi != null ? lumi.transform.position.y : transform.position.y;
        // X is always pinned to the level centre, so only Y ever scrolls.
        transform.position = new Vector3(_centroX, AcotarY(ySalida), transform.position.z);
    }

    /// <summary>Centro y semialto del nivel: del sprite FondoNivel (en niveles convertidos)
    /// o del propio objeto / valores por defecto.</summary>
    private void MedirNivel()
    {
        var fondo = GameObject.Find("FondoNivel");
        var rend = fondo != null ? fondo.GetComponent<SpriteRenderer>() : null;
        if (rend != null)
        {
            // A positive mitadAltoNivel set in the Inspector wins over the sprite; only 0 or less
            // is measured.
            if (mitadAltoNivel <= 0f) mitadAltoNivel = rend.bounds.extents.y;
            _centroY = rend.bounds.center.y;
            _centroX = rend.bounds.center.x;
        }
        else
        {
            // Without a FondoNivel sprite, the camera's own start position becomes the level
            // centre and 9.5 the half height.
            if (mitadAltoNivel <= 0f) mitadAltoNivel = 9.5f;
            _centroY = transform.position.y;
            _centroX = transform.position.x;
        }
    }

    /// <summary>y acotada para no mostrar el vacío fuera del nivel; si el nivel
    /// fuera MENOR que la pantalla, fija la cámara a su centro.</summary>
    private float AcotarY(float y)
    {
        float semiAlto = _cam.orthographicSize;
        // Example: centre 0, half height 9.5, orthographicSize 5 gives a camera range of -4.5 to
        // 4.5.
        float minY = _centroY - mitadAltoNivel + semiAlto;
        float maxY = _centroY + mitadAltoNivel - semiAlto;
        // A level half height of 4 with size 5 gives minY 1 above maxY -1, so the camera stays at
        // the centre.
        if (minY > maxY) return _centroY;   // nivel < pantalla: quieta en el centro
        return Mathf.Clamp(y, minY, maxY);
    }

    private void Start()
    {
        // Lumi is looked up here and again in LateUpdate, in case it appears after this Start.
        if (_lumi == null)
        {
            var l = Object.FindFirstObjectByType<ComportamientoLumi>();
            if (l != null) _lumi = l.transform;
        }
    }

    /// <summary>Travelling por los BORDES DE PANTALLA: los niveles son más
    /// grandes que lo visible, así que el scroll sigue el foco vivo de la
    /// linterna; si la palanca del viento está activa también puede
    /// recentrar hacia ella.</summary>
    private void LateUpdate()
    {
        var lin = HazDeLuz.Instancia;
        // Partida detenida (muerte, menú): la cámara también se para.
        if (lin == null || _cam == null || Time.timeScale == 0f) return;
        if (_lumi == null)
        {
            var l = Object.FindFirstObjectByType<ComportamientoLumi>();
            if (l != null) _lumi = l.transform;
        }

        var joy = EntradaJoyCon.Instancia;
        float destino = 0f;   // velocidad y objetivo de la cámara
        // Con la palanca suelta el cursor está quieto: no debe arrastrar la
        // cámara. Sin mando, o con la palanca desviada, el foco hace travelling.
        if (joy == null || joy.DeflexionApuntado.magnitude > deflexionMinimaScroll)
        {
            // Viewport y runs from 0 at the bottom edge to 1 at the top.
            float vy = _cam.WorldToViewportPoint(lin.PuntoFoco).y;
            destino = ObjetivoDeBorde(vy);
        }

        var viento = SistemaViento.Instancia;
        if (vientoMueveCamara && viento != null)
        {
            // El cursor del viento también puede llevar la cámara; gana el
            // que pida más velocidad.
            if (joy == null || joy.DeflexionViento.magnitude > deflexionMinimaScroll)
            {
                float vyV = _cam.WorldToViewportPoint(viento.PosicionViento).y;
                float destinoV = ObjetivoDeBorde(vyV);
                // Magnitudes are compared but the winner keeps its sign, so a strong downward
                // request beats a weak upward one.
                if (Mathf.Abs(destinoV) > Mathf.Abs(destino)) destino = destinoV;
            }
        }

        // The exponential factor makes smoothing frame-rate independent: suavizado 5 at 60 fps
        // closes about 8% of the gap per frame.
        _velocidad = Mathf.Lerp(_velocidad, destino, 1f - Mathf.Exp(-suavizado * Time.deltaTime));

        float y = transform.position.y;
        // Clamped to the level first, so the Lumi cap below works on a position already inside the
        // level.
        float yObjetivo = AcotarY(y + _velocidad * Time.deltaTime);
        // Nunca separar la cámara de Lumi más de holgura: Lumi es el
        // personaje y no puede salirse del plano. El tope solo permite el
        // movimiento que AYUDA a alcanzarla.
        if (_lumi != null)
        {
            // Example: Lumi at 0, holgura 4, camera at 3 aiming for 5 ends at 4. If the camera is
            // already further than holgura, the limit equals y, so it stops moving away but is not
            // pulled back.
            if (yObjetivo > y)
                yObjetivo = Mathf.Min(yObjetivo, Mathf.Max(_lumi.position.y + holguraLumi, y));
            else if (yObjetivo < y)
                yObjetivo = Mathf.Max(yObjetivo, Mathf.Min(_lumi.position.y - holguraLumi, y));
        }
        // A final clamp keeps the result inside the level even when the current position was
        // outside it.
        yObjetivo = AcotarY(yObjetivo);
        transform.position = new Vector3(_centroX, yObjetivo, transform.position.z);
    }

    /// <summary>Velocidad de travelling según la franja del borde bajo el foco:
    /// fuera de las franjas → 0; dentro, proporcional a lo que se adentra
    /// (positiva arriba, negativa abajo).</summary>
    private float ObjetivoDeBorde(float vy)
    {
        // Example with margenBorde 0.18: vy 0.91 is halfway into the top strip, giving half of
        // velocidadScroll (4 u/s). Clamp01 caps at full speed once the focus leaves the screen.
        if (vy > 1f - margenBorde)
            return velocidadScroll * Mathf.Clamp01((vy - (1f - margenBorde)) / margenBorde);
        if (vy < margenBorde)
            return -velocidadScroll * Mathf.Clamp01((margenBorde - vy) / margenBorde);
        return 0f;
    }
}
