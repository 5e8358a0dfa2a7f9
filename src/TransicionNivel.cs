using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Fundido entre niveles, y también el FUNDIDO DE REINICIO: el bicho reinicia
/// el claro con un fundido corto, sin castigo.
///
/// Reinicio = recarga la escena activa tal cual está en Build Settings.
///
/// El fundido se construye por código en la cámara (un quad negro delante de
/// todo con sortingOrder alto): así los niveles no necesitan un Canvas montado
/// a mano.
/// </summary>
public class TransicionNivel : MonoBehaviour
{
    [Tooltip("Índice en Build Settings de la siguiente escena. -1 = la siguiente de la lista (vuelve al 0 al acabar).")]
    public int escenaSiguiente = -1;

    [Tooltip("Segundos para saborear la llegada antes del fundido.")]
    public float retardoCelebracion = 1.2f;

    [Tooltip("Duración del fundido a negro de salida (1.5 s según el plan).")]
    public float duracionFundidoSalida = 1.5f;

    [Tooltip("Duración del fundido de entrada al empezar el nivel.")]
    public float duracionFundidoEntrada = 0.8f;

    [Tooltip("Fundido del reinicio al rozar un bicho: corto, que no castigue.")]
    public float duracionFundidoReinicio = 0.45f;

    private Material _materialVelo;
    private bool _enCurso;

    private void Start()
    {
        // The veil has to exist before the fade-in starts. Otherwise PonerVelo finds no material
        // and the level appears without fading.
        CrearVelo();
        StartCoroutine(FundidoEntrada());
    }

    /// <summary>Se llama al llegar a la meta.</summary>
    public void CargarSiguienteNivel()
    {
        // _enCurso is never cleared, so after either transition starts, any further request is
        // ignored until the scene loads again.
        if (_enCurso) return;
        _enCurso = true;
        StartCoroutine(RutinaSalida());
    }

    /// <summary>Se llama cuando el bicho toca a Lumi: a empezar el claro de
    /// nuevo.</summary>
    public void ReiniciarNivel()
    {
        if (_enCurso) return;
        _enCurso = true;
        StartCoroutine(RutinaReinicio());
    }

    private System.Collections.IEnumerator RutinaReinicio()
    {
        float t = 0f;
        while (t < 1f)
        {
            PonerVelo(t);
            yield return null;
            // Unscaled time keeps the fade moving even with Time.timeScale at 0. The 0.05 s floor
            // keeps a zero duration from dividing by zero.
            t += Time.unscaledDeltaTime / Mathf.Max(0.05f, duracionFundidoReinicio);
        }
        PonerVelo(1f);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    private System.Collections.IEnumerator FundidoEntrada()
    {
        float t = 1f;
        while (t > 0f)
        {
            PonerVelo(t);
            yield return null;
            t -= Time.unscaledDeltaTime / Mathf.Max(0.05f, duracionFundidoEntrada);
        }
        PonerVelo(0f);
    }

    private System.Collections.IEnumerator RutinaSalida()
    {
        // Unlike the fades, this wait uses scaled time, so it stalls while timeScale is 0.
        yield return new WaitForSeconds(retardoCelebracion);
        float t = 0f;
        while (t < 1f)
        {
            PonerVelo(t);
            yield return null;
            t += Time.unscaledDeltaTime / Mathf.Max(0.05f, duracionFundidoSalida);
        }
        PonerVelo(1f);
        int total = SceneManager.sceneCountInBuildSettings;
        int actual = SceneManager.GetActiveScene().buildIndex;
        // For example, with 12 scenes in Build Settings and the last one active, actual + 1 is 12,
        // which wraps to 0 on the next line.
        int destino = escenaSiguiente >= 0 ? escenaSiguiente : actual + 1;
        if (destino >= total) destino = 0;

        // Si el destino es la escena de taller PruebaSistemas, se va a la
        // escena 0 en su lugar.
        string rutaDestino = SceneUtility.GetScenePathByBuildIndex(destino);
        if (!string.IsNullOrEmpty(rutaDestino) && rutaDestino.Contains("PruebaSistemas"))
            destino = 0;

        // Al acabar el Nivel70, si hay película final, se muestra y de ahí se
        // vuelve a la escena 0.
        if (SceneManager.GetActiveScene().name == "Nivel70" &&
            IntroHistoria.HayPeliculaFinal)
        {
            IntroHistoria.MostrarFinal(() =>
            {
                MenuPrincipal.SaltarPeliculaDeArranque();
                SceneManager.LoadScene(0);
            });
            yield break;
        }

        SceneManager.LoadScene(destino);
    }

    private void CrearVelo()
    {
        Camera cam = Camera.main;
        if (cam == null) return;

        GameObject velo = GameObject.CreatePrimitive(PrimitiveType.Quad);
        velo.name = "_VeloTransicion";
        Collider col = velo.GetComponent<Collider>();
        if (col != null) Destroy(col);
        velo.transform.SetParent(cam.transform, false);
        // z = 1 places the quad just in front of the camera, and sortingOrder 999 draws it over
        // every sprite.
        velo.transform.localPosition = new Vector3(0f, 0f, 1f);

        // Lo justo para tapar la vista entera, con un poco de margen.
        float alto = cam.orthographicSize * 2f + 1f;
        velo.transform.localScale = new Vector3(alto * cam.aspect + 1f, alto, 1f);

        _materialVelo = UtilGrayBox.CrearMaterial(new Color(0f, 0f, 0f, 1f));
        MeshRenderer mr = velo.GetComponent<MeshRenderer>();
        mr.sharedMaterial = _materialVelo;
        mr.sortingOrder = 999;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    private void PonerVelo(float alfa)
    {
        // With no main camera no veil is built, so fades do nothing and scene changes happen in
        // plain view.
        if (_materialVelo == null) return;
        UtilGrayBox.CambiarColor(_materialVelo, new Color(0f, 0f, 0f, Mathf.Clamp01(alfa)));
    }
}
