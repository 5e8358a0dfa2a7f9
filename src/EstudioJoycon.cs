using UnityEngine;
using UnityEngine.UI;

/// @brief Estudio 3D con los dos mandos, pintado en un RenderTexture para verlo en la UI.
public class EstudioJoycon : MonoBehaviour
{
    // para que el mando se vea de serio hace falta grosor
    [Tooltip("Grosor del mando en unidades (el mando mide 1 de alto)")]
    [SerializeField] private float _grosorMando = 0.16f;

    // la palanca del mando
    [Tooltip("Diametro de la palanca en unidades de altura del mando")]
    [SerializeField] private float _diametroPalanca = 0.13f;
    [Tooltip("Cuanto sobresale la palanca de la cara del mando")]
    [SerializeField] private float _alturaPalanca = 0.075f;

    //<! A que altura del mando queda cada palanca (la malla ya la trae mas o menos colocada)
    [Tooltip("Sitio de la palanca en el mando izquierdo (x, y en unidades, 0 = centro de la malla)")]
    [SerializeField] private Vector2 _sitioPalancaIzquierda = new Vector2(-0.0105f, 0.234f);
    [SerializeField] private Vector2 _sitioPalancaDerecha = new Vector2(-0.0018f, -0.033f);

    [Header("Encuadre")]
    [Tooltip("Separacion de cada mando respecto al centro, en unidades")]
    [SerializeField] private float _separacion = 0.55f;
    /// <summary>
    /// The camera sits this far out on negative z. With the 24 degree field of view it sees about 2
    /// × 4.7 × tan 12° ≈ 2 units of height, so the 1-unit mandos fill about half the image.
    /// </summary>
    [SerializeField] private float _distanciaCamara = 4.7f;
    [SerializeField] private float _fov = 24f;

    [Tooltip("Lejos del mundo para no colarse en ninguna camara del juego")]
    [SerializeField] private float _alturaEstudio = 10000f;

    //<! Direcciones de la cruceta en el cuerpo del mando izquierdo
    private static readonly string[] NombresFlechas =
        { "FlechaArriba", "FlechaDerecha", "FlechaAbajo", "FlechaIzquierda" };

    //!< Estudio en escena. Si esta, se usa en vez de montar uno
    [Header("Estudio")]
    [Tooltip("Estudio montado en la escena (opcional): si esta, se usa ese y se puede retocar a mano")]
    [SerializeField] private GameObject _estudioEnEscena;

    [Header("Mandos")]
    [SerializeField] private Mesh _mallaIzquierda;
    [SerializeField] private Mesh _mallaDerecha;
    [SerializeField] private Material _caraIzquierda;
    [SerializeField] private Material _caraDerecha;
    /// @brief Canto y trasera del mando (la misma para los dos)
    [Tooltip("Canto y trasera del mando")]
    [SerializeField] private Material _cuerpo;

    [Header("Palanca (va aparte para poder moverla)")]
    [SerializeField] private Mesh _mallaPalanca;
    [SerializeField] private Material _caraPalanca;
    [SerializeField] private Material _cuerpoPalanca;

    [Header("Salida")]
    [SerializeField] private RenderTexture _destino;
    /// @brief Imagen de la UI donde se ve el estudio
    [Tooltip("Imagen de la UI donde se ve el estudio")]
    [SerializeField] private RawImage _imagen;
    /// <summary>
    /// This holds only the studio built by Montar. It stays null when the scene studio is used.
    /// </summary>
    private GameObject _estudio;

    /// @brief Deja el estudio listo: de donde sale la imagen y donde se pinta.
    public void Configurar(RawImage imagen, int ancho = 900, int alto = 600)
    {
        // Los recursos salen de Resources
        _mallaIzquierda  = Resources.Load<Mesh>("Mandos3D/joyconLeft3D");
        // Every asset comes from Resources and replaces the inspector value. A path that isn't
        // found leaves the field null.
        _mallaDerecha    = Resources.Load<Mesh>("Mandos3D/joyconRight3D");
        _mallaPalanca    = Resources.Load<Mesh>("Mandos3D/palanca3D");
        _caraIzquierda   = Resources.Load<Material>("Mandos3D/JoyconIzqCara");
        _caraDerecha     = Resources.Load<Material>("Mandos3D/JoyconDchaCara");
        _cuerpo          = Resources.Load<Material>("Mandos3D/JoyconCuerpo");
        _caraPalanca     = Resources.Load<Material>("Mandos3D/PalancaCara");
        _cuerpoPalanca   = Resources.Load<Material>("Mandos3D/PalancaCuerpo");

        // ARGB32 keeps the alpha the camera clears to, so the UI shows through around the mandos.
        _destino = new RenderTexture(ancho, alto, 16, RenderTextureFormat.ARGB32)
        {
            name = "EstudioJoycon",
            antiAliasing = 4,
        };
        _imagen = imagen;
        if (_imagen != null)
        {
            _imagen.texture = _destino;
        }
    }

    private void OnDestroy()
    {
        if (_destino != null && _estudioEnEscena == null) //!< Con el estudio en escena la textura no se suelta aqui
        {
            if (Camara != null)
            {
                // The camera is detached first so it doesn't keep rendering into a released
                // texture.
                Camara.targetTexture = null;
            }
            _destino.Release();
            Destroy(_destino);
            _destino = null;
        }
    }

    /// @brief Referencias del estudio
    public Transform PivoteIzquierdo { get; private set; }
    public Transform PivoteDerecho { get; private set; }

    /// @brief La palanca de cada mando, para poder moverla
    public Transform PalancaIzquierda { get; private set; }
    public Transform PalancaDerecha { get; private set; }

    /// @brief Camara que pinta el estudio
    public Camera Camara { get; private set; }

    /// @brief Flechas de la cruceta de cada mando, para que parpadeen cuando toca pulsar una
    public Renderer[] FlechasIzquierda { get; private set; }
    public Renderer[] FlechasDerecha { get; private set; }

    private void OnEnable()
    {
        // Con el estudio en escena solo se activa: su camara, su luz y sus mandos son los que se miran
        if (_estudioEnEscena != null)
        {
            // The scene studio needs the same child names Montar builds (PivoteIzq,
            // JoyconIzq/PalancaIzq and so on), or the matching references stay null.
            _estudioEnEscena.SetActive(true);
            TomarReferencias(_estudioEnEscena.transform);
            if (_imagen != null)
            {
                _imagen.texture = _destino;
            }
            return;
        }

        Montar();
    }

    private void OnDisable()
    {
        if (_estudioEnEscena != null)
        {
            _estudioEnEscena.SetActive(false);
        }
        else if (_estudio != null)
        {
            // The built studio is thrown away on every disable and built again by Montar on the
            // next enable.
            Destroy(_estudio);
        }
        // References are cleared so callers don't hold transforms of a destroyed or inactive
        // studio.
        _estudio = null;
        PivoteIzquierdo = PivoteDerecho = null;
        PalancaIzquierda = PalancaDerecha = null;
        Camara = null;
    }

    /// @brief Coge las referencias del estudio que ya esta montado
    private void TomarReferencias(Transform raiz)
    {
        // Passing true also finds the camera while it is inactive.
        Camara = raiz.GetComponentInChildren<Camera>(true);
        PivoteIzquierdo = raiz.Find("PivoteIzq");
        PivoteDerecho = raiz.Find("PivoteDcha");
        if (PivoteIzquierdo != null)
        {
            PalancaIzquierda = PivoteIzquierdo.Find("JoyconIzq/PalancaIzq");
            FlechasIzquierda = BuscarFlechas(PivoteIzquierdo.Find("JoyconIzq"));
        }
        if (PivoteDerecho != null)
        {
            PalancaDerecha = PivoteDerecho.Find("JoyconDcha/PalancaDcha");
            FlechasDerecha = BuscarFlechas(PivoteDerecho.Find("JoyconDcha"));
        }
    }

    /// @brief Flechas de la cruceta, buscadas por nombre dentro del cuerpo del mando
    private static Renderer[] BuscarFlechas(Transform cuerpo)
    {
        if (cuerpo == null)
        {
            return null;
        }
        Renderer[] flechas = new Renderer[NombresFlechas.Length]; //!< En orden: arriba, derecha, abajo, izquierda
        for (int i = 0; i < NombresFlechas.Length; i++)
        {
            // A missing arrow leaves its slot null, and the other slots keep their direction
            // order.
            Transform flecha = cuerpo.Find(NombresFlechas[i]);
            if (flecha != null)
            {
                flechas[i] = flecha.GetComponent<Renderer>();
            }
        }
        return flechas;
    }

    /// @brief Monta la escena de los mandos. Se monta una sola vez
    private void Montar()
    {
        if (_estudio != null)
        {
            return;
        }
        // Without both mando meshes and the target texture nothing is built and the references
        // stay null. _estudio stays null, so a later enable tries again.
        if (_mallaIzquierda == null || _mallaDerecha == null || _destino == null)
        {
            return;
        }

        // Escenario lejos
        _estudio = new GameObject("EstudioJoycon3D (temporal)");
        // The studio sits 10000 units up, away from everything the game cameras see.
        _estudio.transform.position = new Vector3(0f, _alturaEstudio, 0f);

        // Camara que enfoca a los mandos, y solo a ellos, al RenderTexture
        GameObject objetoCamara = new GameObject("CamaraJoycon", typeof(Camera));
        objetoCamara.transform.SetParent(_estudio.transform, false);
        objetoCamara.transform.localPosition = new Vector3(0f, 0f, -_distanciaCamara);
        Camera camara = objetoCamara.GetComponent<Camera>();
        camara.fieldOfView = _fov;
        camara.nearClipPlane = 0.1f;
        // The far plane is four times the distance (4.7 → 18.8), well past the mandos at z 0.
        camara.farClipPlane = _distanciaCamara * 4f;
        camara.clearFlags = CameraClearFlags.SolidColor;
        camara.backgroundColor = new Color(0f, 0f, 0f, 0f); //!< Fondo al 0% para poder ver el fondo de la UI por debajo.
        camara.targetTexture = _destino;
        camara.allowHDR = false; // Necesario para que no interfiera con la imagen final de la UI.
        Camara = camara;

        // Los dos mandos. Cada uno cuelga de su pivote y la palanca de dentro del mando,
        // asi un solo gesto de la mano mueve el mando entero y la palanca que lleva encima.
        Transform palanca;
        // The left mando goes at x -0.55 and the right at +0.55, both centred on the studio.
        PivoteIzquierdo = Mando("Izq", -_separacion, _mallaIzquierda, _caraIzquierda, _sitioPalancaIzquierda, out palanca);
        PalancaIzquierda = palanca;
        PivoteDerecho = Mando("Dcha", _separacion, _mallaDerecha, _caraDerecha, _sitioPalancaDerecha, out palanca);
        PalancaDerecha = palanca;

        if (_imagen != null)
        {
            _imagen.texture = _destino;
        }
    }

    /// @brief Un mando: pivote para girarlo, malla y, si hay malla de palanca, la palanca.
    ///
    /// El pivote queda en la base del mando: el cuerpo sube media altura sobre el.
    /// La palanca cuelga del cuerpo, asi sigue al mando cuando gira.
    private Transform Mando(string nombre, float x, Mesh malla, Material cara, Vector2 sitioPalanca,
        out Transform palanca)
    {
        GameObject pivote = new GameObject("Pivote" + nombre);
        pivote.transform.SetParent(_estudio.transform, false);
        // The pivot sits half a unit below and the body half a unit above. The 1-unit body is
        // centred at height 0, and turning the pivot swings it from its base.
        pivote.transform.localPosition = new Vector3(x, -0.5f, 0f);

        GameObject cuerpo = new GameObject("Joycon" + nombre, typeof(MeshFilter), typeof(MeshRenderer));
        cuerpo.transform.SetParent(pivote.transform, false);
        cuerpo.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        cuerpo.GetComponent<MeshFilter>().sharedMesh = malla;

        MeshRenderer renderer = cuerpo.GetComponent<MeshRenderer>();
        // Slot 0 gets the face and slot 1 the body. This must match the submesh order of the mesh.
        renderer.sharedMaterials = new Material[] { cara, _cuerpo };
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; // sin sombras: no hay nada a lo que hagan sombra
        renderer.receiveShadows = false;

        palanca = Palanca(nombre, cuerpo.transform, sitioPalanca);
        return pivote.transform;
    }

    /// @brief La palanca del mando, montada sobre su cara.
    ///
    /// El escalado va en un hijo y no en la palanca misma.
    private Transform Palanca(string nombre, Transform mando, Vector2 sitio)
    {
        if (_mallaPalanca == null)
        {
            return null; // Sin la malla de la palanca el mando se queda sin ella
        }

        GameObject palanca = new GameObject("Palanca" + nombre);
        palanca.transform.SetParent(mando, false);
        // Negative z is the side facing the camera, so half the thickness (-0.08) puts the stick
        // on the front face.
        palanca.transform.localPosition = new Vector3(sitio.x, sitio.y, -_grosorMando * 0.5f);

        GameObject stick = new GameObject("Stick" + nombre, typeof(MeshFilter), typeof(MeshRenderer));
        stick.transform.SetParent(palanca.transform, false);
        // Scaling the child leaves the palanca transform unscaled, so moving or tilting it works
        // in mando units and around its base.
        stick.transform.localScale = Vector3.one * _diametroPalanca;
        // This is half the protrusion further out (-0.0375), so the stick centre ends up at z
        // -0.1175 from the body.
        stick.transform.localPosition = new Vector3(0f, 0f, -_alturaPalanca * 0.5f);
        stick.GetComponent<MeshFilter>().sharedMesh = _mallaPalanca;

        MeshRenderer renderer = stick.GetComponent<MeshRenderer>();
        renderer.sharedMaterials = new Material[] { _caraPalanca, _cuerpoPalanca };
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        return palanca.transform;
    }
}
