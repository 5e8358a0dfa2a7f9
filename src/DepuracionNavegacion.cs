using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Depuración del camino de Lumi. Permite VER y VALIDAR lo que el cerebro ha calculado, sobre el
/// juego en marcha, en vez de deducirlo a ojo. Funciona en el Editor y en cualquier exe.
///
/// Qué dibuja:
///   · Celdas bloqueadas (rojo) y celdas de borde reservadas por seguridad (naranja).
///   · La ruta calculada, poligonal entera desde Lumi hasta el destino.
///   · El destino ORIGINAL de la luz y dónde se reubicó si estaba bloqueado.
///   · El intento de ruta que se usó (con margen / sin borde / pegada a la geometría).
///
/// Qué valida:
///   · La ruta no debe pasar por ninguna celda que la geometría bloquea. Si se ve un tramo
///     amarillo sobre celdas rojas, eso es un bug — y se verá al momento.
///
/// Activación: tecla F3 (en cualquier pantalla). Se guarda entre sesiones; vuelve en cada
/// arranque mientras siga marcado.
/// </summary>
public class DepuracionNavegacion : MonoBehaviour
{
    const string ClavePrefs = "Lumi.DepurarNavegacion";

    static DepuracionNavegacion _instancia;
    /// <summary>
    /// Stored as 1 for on and 0 for off; any other stored value reads as off.
    /// </summary>
    static bool _activa = PlayerPrefs.GetInt(ClavePrefs, 0) == 1;

    static readonly Color ColorBloqueo = new Color(1f, 0.2f, 0.2f, 0.38f);
    static readonly Color ColorBorde = new Color(1f, 0.6f, 0.1f, 0.22f);
    static readonly Color ColorRuta = new Color(1f, 0.95f, 0.3f, 0.95f);
    static readonly Color ColorDestino = new Color(0.3f, 1f, 1f, 1f);
    static readonly Color ColorReubicado = new Color(1f, 0.3f, 1f, 1f);

    MeshFilter _celdas;
    MeshRenderer _celdasRenderer;
    LineRenderer _ruta;
    LineRenderer _cruzDestino;
    LineRenderer _cruzReubicado;
    Material _material;
    ComportamientoLumi _lumi;
    int _versionPintada = -1;
    int _pasosPintados = -1;
    string _rotulo = "";

    /// <summary>Si está activa, aparece sola en cada arranque de Play.</summary>
    public static bool Activa
    {
        get => _activa;
        set
        {
            _activa = value;
            PlayerPrefs.SetInt(ClavePrefs, value ? 1 : 0);
            // The object is only created in Play mode, and only if none exists, so repeated
            // toggles never produce a second overlay.
            if (_activa && Application.isPlaying && _instancia == null)
            {
                var go = new GameObject("DepuracionNavegacion");
                DontDestroyOnLoad(go);
                _instancia = go.AddComponent<DepuracionNavegacion>();
            }
            // Turning it off deactivates rather than destroys, so the pooled spheres and mesh
            // survive. While inactive, neither Update nor OnGUI runs.
            if (_instancia != null) _instancia.gameObject.SetActive(_activa);
        }
    }

    /// <summary>Arranque del juego: crea el oyente de tecla y, si procede, el dibujo.
    /// También vuelve a pintar si quedó marcada en una sesión anterior.</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Vigilante()
    {
        // F3 is read from this separate object because the overlay's own Update stops while it is
        // deactivated. DontDestroyOnLoad keeps the key working across scene loads.
        var vigilante = new GameObject("DepuracionNavegacion_Tecla");
        DontDestroyOnLoad(vigilante);
        vigilante.AddComponent<OyenteTecla>();

        // Going through the setter creates the overlay in the same way as pressing F3 would.
        if (_activa) Activa = true;
    }

    void Awake()
    {
        _instancia = this;

        _material = new Material(Shader.Find("Sprites/Default"));

        var goCeldas = new GameObject("Celdas", typeof(MeshFilter), typeof(MeshRenderer));
        goCeldas.transform.SetParent(transform, false);
        _celdas = goCeldas.GetComponent<MeshFilter>();
        _celdas.mesh = new Mesh();
        _celdasRenderer = goCeldas.GetComponent<MeshRenderer>();
        _celdasRenderer.sharedMaterial = _material;
        // Draw order: cells at 90, route and waypoints at 91, crosses at 92 on top.
        _celdasRenderer.sortingOrder = 90;

        _ruta = Linea("Ruta", ColorRuta, 0.08f, 91);
        _cruzDestino = Linea("Destino", ColorDestino, 0.06f, 92);
        _cruzReubicado = Linea("Reubicado", ColorReubicado, 0.06f, 92);
    }

    LineRenderer Linea(string nombre, Color color, float grosor, int orden)
    {
        var go = new GameObject(nombre, typeof(LineRenderer));
        go.transform.SetParent(transform, false);
        var lr = go.GetComponent<LineRenderer>();
        lr.sharedMaterial = _material;
        lr.startColor = lr.endColor = color;
        lr.startWidth = lr.endWidth = grosor;
        lr.useWorldSpace = true;
        lr.sortingOrder = orden;
        lr.positionCount = 0;
        return lr;
    }

    void OnDestroy()
    {
        if (_instancia == this) _instancia = null;
    }

    void Update()
    {
        // A destroyed Lumi compares equal to null in Unity, so the search runs again after a scene
        // change.
        if (_lumi == null) _lumi = FindFirstObjectByType<ComportamientoLumi>();
        if (_lumi == null) { _rotulo = "Navegación: no hay Lumi en la escena"; return; }

        var r = _lumi.RejillaActual;
        if (r == null || !r.Preparada)
        {
            _rotulo = "Navegación: Lumi aún no ha calculado ninguna ruta (apunta la luz)";
            return;
        }

        // Celdas: solo se repintan cuando la versión de la rejilla ha cambiado (lo barato).
        if (r.Version != _versionPintada)
        {
            PintarCeldas(r);
            _versionPintada = r.Version;
        }

        PintarRuta(r);

        // Only attempts 1 to 3 have a label; any other value is shown as no route.
        string estado = _lumi.IntentoRuta switch
        {
            3 => "intento 3 (pegada a la geometría)",
            2 => "intento 2 (sin borde)",
            1 => "intento 1 (márgenes + borde)",
            _ => "SIN RUTA",
        };
        var ruta = _lumi.RutaActual;
        _rotulo = "Navegación de Lumi [F3]: " + estado
                + " · " + (ruta != null ? ruta.Count + " waypoints" : "0 waypoints")
                + " · celda " + r.TamanoCelda.ToString("0.00") + " u"
                + " · rojo = bloqueo con margen, naranja = borde de seguridad";
    }

    void PintarCeldas(RejillaNavegacion r)
    {
        var verts = new List<Vector3>();
        var colors = new List<Color>();
        var tris = new List<int>();
        // Each square is shrunk to 92% of the cell so neighbouring squares stay separated. For
        // example, a cell of 0.5 gives m = 0.23: squares 0.46 wide with 0.04 gaps.
        float m = r.TamanoCelda * 0.5f * 0.92f;

        for (int fila = 0; fila < r.Filas; fila++)
        for (int col = 0; col < r.Columnas; col++)
        {
            bool bloq = r.Bloqueada(col, fila);
            // Blocked takes priority, so a cell is never drawn twice.
            bool borde = !bloq && r.EnBorde(col, fila);
            if (!bloq && !borde) continue;

            Vector2 c = r.CentroDeCelda(col, fila);
            // b is the index of this quad's first vertex; the two triangles (0,1,2) and (0,2,3)
            // cover the quad.
            int b = verts.Count;
            verts.Add(new Vector3(c.x - m, c.y - m, 0f));
            verts.Add(new Vector3(c.x - m, c.y + m, 0f));
            verts.Add(new Vector3(c.x + m, c.y + m, 0f));
            verts.Add(new Vector3(c.x + m, c.y - m, 0f));
            Color colorCelda = bloq ? ColorBloqueo : ColorBorde;
            colors.Add(colorCelda); colors.Add(colorCelda); colors.Add(colorCelda); colors.Add(colorCelda);
            tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
            tris.Add(b); tris.Add(b + 2); tris.Add(b + 3);
        }

        var mesh = _celdas.mesh;
        mesh.Clear();
        // 16-bit indices allow at most 65535 vertices, which is about 16383 cells. 32-bit indices
        // remove that limit on large grids.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.SetVertices(verts);
        mesh.SetColors(colors);
        mesh.SetTriangles(tris, 0);
        mesh.RecalculateBounds();
    }

    readonly List<GameObject> _puntos = new List<GameObject>();

    void PintarRuta(RejillaNavegacion r)
    {
        var ruta = _lumi.RutaActual;
        int n = ruta != null ? ruta.Count : 0;

        // Línea: posición de Lumi (origen) + cada waypoint.
        var puntos = new Vector3[n + 1];
        puntos[0] = _lumi.transform.position;
        for (int i = 0; i < n; i++) puntos[i + 1] = new Vector3(ruta[i].x, ruta[i].y, 0f);

        // With no waypoints the line is hidden entirely, and Lumi's position alone is not drawn.
        _ruta.positionCount = n > 0 ? n + 1 : 0;
        if (n > 0) _ruta.SetPositions(puntos);

        // Reutilizamos esferitas para no crear y destruir objetos cada vez que cambia la ruta.
        while (_puntos.Count < n)
        {
            var p = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The collider is removed so the marker spheres take no part in physics.
            Object.Destroy(p.GetComponent<Collider>());
            p.transform.SetParent(transform, false);
            p.transform.localScale = Vector3.one * 0.14f;
            var mr = p.GetComponent<MeshRenderer>();
            mr.sharedMaterial = _material;
            mr.sortingOrder = 91;
            _puntos.Add(p);
        }
        // The pool only grows. Spheres beyond the current waypoint count are hidden, never
        // destroyed.
        for (int i = 0; i < _puntos.Count; i++)
        {
            bool usar = i < n;
            _puntos[i].SetActive(usar);
            if (usar) _puntos[i].transform.position = new Vector3(ruta[i].x, ruta[i].y, 0f);
        }

        // Destino original (cruz cian). Si se reubicó, se ve también el punto real (cruz magenta).
        Cruz(_cruzDestino, _lumi.DestinoRuta, 0.35f);
        // If the last waypoint is more than 0.05 units from the requested destination, the
        // destination is treated as relocated.
        if (n > 0 && Vector2.Distance(ruta[n - 1], _lumi.DestinoRuta) > 0.05f)
            Cruz(_cruzReubicado, ruta[n - 1], 0.25f);
        else
            _cruzReubicado.positionCount = 0;
    }

    /// <summary>
    /// Five points make one stroke: one diagonal, back to the centre, then the other diagonal, so a
    /// single LineRenderer draws the X.
    /// </summary>
    static void Cruz(LineRenderer lr, Vector2 p, float brazo)
    {
        lr.positionCount = 5;
        lr.SetPositions(new Vector3[]
        {
            new Vector3(p.x - brazo, p.y - brazo, 0f),
            new Vector3(p.x + brazo, p.y + brazo, 0f),
            new Vector3(p.x, p.y, 0f),
            new Vector3(p.x - brazo, p.y + brazo, 0f),
            new Vector3(p.x + brazo, p.y - brazo, 0f),
        });
    }

    void OnGUI()
    {
        if (!_activa) return;
        var estilo = new GUIStyle(GUI.skin.label) { fontSize = 16, normal = { textColor = Color.white } };
        GUI.color = new Color(0, 0, 0, 0.6f);
        // The backdrop keeps an 8 px margin and is never wider than 1180 px.
        GUI.DrawTexture(new Rect(8, 8, Mathf.Min(Screen.width - 16, 1180), 30), Texture2D.whiteTexture);
        GUI.color = Color.white;
        GUI.Label(new Rect(16, 12, Screen.width - 32, 26), _rotulo, estilo);
    }

    private class OyenteTecla : MonoBehaviour
    {
        void Update()
        {
            var k = Keyboard.current;
            if (k != null && k.f3Key.wasPressedThisFrame) Activa = !Activa;
        }
    }
}
