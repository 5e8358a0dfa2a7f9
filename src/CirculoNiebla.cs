using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Un círculo de niebla: guarda su densidad, la muestra y expone
/// `Contiene(punto)` en el plano XY.
///
/// Visual: un sprite animado (vellón) si el objeto tiene un SpriteRenderer; si no, un
/// disco semitransparente hecho por código. En ambos casos la opacidad sigue a la
/// densidad, así que al dispersarse la niebla revela lo que cubría.
/// </summary>
public class CirculoNiebla : MonoBehaviour
{
    public static readonly List<CirculoNiebla> Instancias = new List<CirculoNiebla>();

    [Tooltip("Radio del círculo de niebla. Sin 'radioEscalaConElObjeto', en unidades de mundo; con él, a escala 1 (se multiplica por la escala del objeto).")]
    public float radio = 1.6f;

    [Tooltip("Marcado (prefabs Niebla_vN, Nora 8-dic): el radio crece y encoge con la escala del objeto y de sus padres, igual que el dibujo.")]
    public bool radioEscalaConElObjeto;

    /// <summary>`radio` en unidades de mundo; con `radioEscalaConElObjeto` cuenta la
    /// escala del objeto y de sus padres (vía lossyScale).</summary>
    public float RadioMundo => radioEscalaConElObjeto
        ? radio * Mathf.Abs(transform.lossyScale.x)
        : radio;

    [Tooltip("Marcado: esta niebla vuelve a formarse cuando deja de soplar el viento. Desmarcado: una vez dispersada, se queda dispersada. (Si su CampoNiebla tiene 'regenera' desmarcado, tampoco se regenera aunque esto esté marcado.)")]
    public bool seRegenera = true;

    [Tooltip("NIEBLA ROJA: el viento no le hace nada. Solo la deshace el rayo entre dos cristales despiertos (ver NieblaRoja).")]
    public bool inmuneAlViento;

    [Tooltip("Fotogramas del vellón (claros que derivan + lóbulos que respiran).")]
    public Sprite[] fotogramas;

    [Tooltip("Fotogramas por segundo del vellón.")]
    public float fotogramasPorSegundo = 10f;

    [Tooltip("Amplitud del balanceo en el sitio, en unidades de mundo.")]
    public float amplitudOscilacion = 0.07f;

    [Tooltip("Ciclos por segundo del balanceo.")]
    public float frecuenciaOscilacion = 0.45f;

    [Tooltip("Suavizado del desvanecimiento al disiparse (mayor = más rápido). El gameplay no cambia: solo la transición visual.")]
    public float suavizadoDisipacion = 6f;

    public float Densidad { get; private set; } = 1f;

    const int SEGMENTOS = 28;

    CampoNiebla _campo;
    Material _material;
    Color _color = new Color(0.75f, 0.85f, 1f, 0.6f);
    SpriteRenderer _sprite;
    float _fase;
    /// <summary>
    /// Starts far in the past so the regeneration delay counts as already elapsed.
    /// </summary>
    float _ultimoViento = -99f;
    float _alfaVisual;
    Vector3 _posBaseVisual;

    void OnEnable()  { Instancias.Add(this); }
    void OnDisable() { Instancias.Remove(this); }

    void Start()
    {
        _campo = GetComponentInParent<CampoNiebla>();
        if (_campo != null)
        {
            _color = _campo.colorNiebla;
            // Without a field, density stays at its default of 1 and the colour at _color.
            Densidad = _campo.densidadInicial;
        }

        // Vellón animado con sprite.
        _sprite = GetComponentInChildren<SpriteRenderer>();
        if (_sprite != null)
        {
            // Fase propia por posición: si no, varios prefab mostrarían los mismos fotogramas.
            Vector3 p = transform.position;
            // A phase in [0,1). Example: position (1,2) gives |7.31+6.34| = 13.65, so the phase is
            // 0.65.
            _fase = Mathf.Abs(p.x * 7.31f + p.y * 3.17f) % 1f;
            _posBaseVisual = _sprite.transform.localPosition;
            // Starts at the target alpha so the fog does not fade in when it appears.
            _alfaVisual = _color.a * Densidad;
            // Por delante de lo que tapa.
            _sprite.sortingOrder = 30;
            return;
        }
        // Retrocompatible: sin sprite, disco gray-box hecho por código.
        var mf = GetComponent<MeshFilter>();
        var mr = GetComponent<MeshRenderer>();
        if (mf == null || mr == null) return;

        mf.sharedMesh = ConstruirDisco();
        _material = UtilGrayBox.CrearMaterial(_color);
        mr.sharedMaterial = _material;
        mr.shadowCastingMode = ShadowCastingMode.Off;
        mr.receiveShadows = false;
        // Por delante de lo que tapa.
        mr.sortingOrder = 30;
    }

    void Update()
    {
        // Regeneración tras un retardo sin viento.
        float dens = _campo != null ? _campo.densidadInicial : 1f;
        float vel = _campo != null ? _campo.velocidadRegeneracion : 0.15f;
        float ret = _campo != null ? _campo.retardoRegeneracion : 1.5f;
        // Both the circle and its field must allow regeneration. It runs on scaled time, so it
        // stops while the game is paused. Example: at 0.15/s, going from 0 to 1 takes about 6.7 s
        // after the 1.5 s delay.
        if (seRegenera && (_campo == null || _campo.regenera) && Densidad < dens
            && Time.time - _ultimoViento > ret)
        {
            Densidad = Mathf.Min(dens, Densidad + vel * Time.deltaTime);
        }

        if (_sprite != null)
        {
            // Se desvanece SUAVE al disiparse. Suaviza solo la visual; el gameplay sigue
            // mirando la densidad al frame.
            float destino = _color.a * Densidad;
            // Only a drop in alpha is smoothed; regrowth is shown at once.
            if (destino < _alfaVisual)
                _alfaVisual = Mathf.Lerp(_alfaVisual, destino,
                    1f - Mathf.Exp(-suavizadoDisipacion * Time.deltaTime));
            else
                _alfaVisual = destino;
            Color c = _color;
            c.a = _alfaVisual;
            _sprite.color = c;

            // El vellón vive un poco: los claros derivan y los lóbulos respiran.
            float v = Time.time + _fase * 10f;
            if (fotogramas != null && fotogramas.Length > 0)
                _sprite.sprite = fotogramas[(int)(v * fotogramasPorSegundo) % fotogramas.Length];
            float w = frecuenciaOscilacion * Mathf.PI * 2f;
            _sprite.transform.localPosition = _posBaseVisual + new Vector3(
                Mathf.Sin(v * w * 0.8f) * amplitudOscilacion * 0.6f,
                Mathf.Sin(v * w + _fase * 6.28f) * amplitudOscilacion, 0f);
        }
        else if (_material != null)
        {
            // Retrocompatible: disco gray-box hecho por código.
            Color c = _color;
            c.a = _color.a * Densidad;
            UtilGrayBox.CambiarColor(_material, c);
        }
    }

    /// <summary>Un puff de viento de Lumi sobre este círculo.</summary>
    public void RecibirPuff(float fuerza)
    {
        if (inmuneAlViento) return;
        // Density never drops below 0, however strong the puff.
        Densidad = Mathf.Max(0f, Densidad - fuerza);
        _ultimoViento = Time.time;
    }

    /// <summary>Viento mantenido sobre este círculo: drena densidad.</summary>
    public void RecibirSustain(float drenaje)
    {
        if (inmuneAlViento) return;
        Densidad = Mathf.Max(0f, Densidad - drenaje);
        _ultimoViento = Time.time;
    }

    /// <summary>Una LUZ de Lumi sobre este círculo: lo disipa aunque sea inmune al
    /// viento, y también reinicia el retardo de regeneración.</summary>
    public void DisiparPorLuz(float cantidad)
    {
        // Unlike the wind methods, this ignores inmuneAlViento.
        Densidad = Mathf.Max(0f, Densidad - cantidad);
        _ultimoViento = Time.time;
    }

    /// <summary>¿Cae este punto dentro del disco de niebla? (plano XY).</summary>
    public bool Contiene(Vector2 punto)
    {
        // Z is dropped, so depth never affects whether a point is inside.
        return Vector2.Distance(punto, transform.position) <= RadioMundo;
    }

    /// <summary>¿Bloquea el paso de Lumi en este punto?
    /// Solo si cae dentro del disco Y tiene densidad suficiente.</summary>
    public bool Bloquea(Vector2 punto)
    {
        float umbral = _campo != null ? _campo.umbralBloqueo : 0.45f;
        // The threshold is inclusive: density exactly at the threshold still blocks.
        return Densidad >= umbral && Contiene(punto);
    }

    /// <summary>Disco en XY, desvaneciéndose hacia el borde exterior: se lee como una
    /// nube abierta, no como un globo con el contorno marcado.</summary>
    Mesh ConstruirDisco()
    {
        const int segmentos = SEGMENTOS;
        // One centre, an inner ring and an outer ring: 1 + 2*28 = 57 vertices, and 3 triangles per
        // segment give 28*9 = 252 indices.
        var vertices = new Vector3[1 + 2 * segmentos];
        var colores = new Color[vertices.Length];
        var indices = new int[segmentos * 9];

        vertices[0] = Vector3.zero;
        colores[0] = Color.white;
        Color denso = new Color(1f, 1f, 1f, 0.85f);
        Color borde = new Color(1f, 1f, 1f, 0f);

        for (int i = 0; i < segmentos; i++)
        {
            float ang = i / (float)segmentos * Mathf.PI * 2f;
            Vector3 dir = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f);
            // The inner ring at 65% of the radius is nearly opaque and the outer ring is fully
            // transparent. Uses radio in local space, so the object's scale is applied when the
            // mesh is drawn.
            vertices[1 + i] = dir * (radio * 0.65f);
            colores[1 + i] = denso;
            vertices[1 + segmentos + i] = dir * radio;
            colores[1 + segmentos + i] = borde;
        }

        int n = 0;
        for (int i = 0; i < segmentos; i++)
        {
            // The modulo joins the last segment to the first and closes the ring.
            int a = 1 + i, b = 1 + (i + 1) % segmentos;
            int ae = 1 + segmentos + i, be = 1 + segmentos + (i + 1) % segmentos;
            indices[n++] = 0; indices[n++] = a; indices[n++] = b;
            indices[n++] = a; indices[n++] = ae; indices[n++] = be;
            indices[n++] = a; indices[n++] = be; indices[n++] = b;
        }

        var malla = new Mesh { name = "CirculoNiebla", vertices = vertices, colors = colores, triangles = indices };
        malla.RecalculateBounds();
        return malla;
    }

    void OnDrawGizmos()
    {
        // Mismo radio que usa el gameplay.
        Gizmos.color = new Color(0.6f, 0.8f, 1f, 0.6f);
        Gizmos.DrawWireSphere(transform.position, RadioMundo);
    }
}
