/*
 * Plays a looping video from StreamingAssets as the menu background, on a camera-space canvas
 * sorted behind the rest, and keeps the fixed cover visible until a real frame is drawn. Crear
 * adds the component only when no instance is found and the file exists. Awake builds the canvas,
 * the raw image, its render texture and the video player, then starts preparing. Once prepared,
 * Update pauses playback while the story intro or the how-to-play panel is open, shows the image
 * on the first frame, and re-prepares the video if its frame number stops changing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// @brief Fondo del menú: reproduce MenuFondo.mp4 tras la portada fija.
public class FondoAnimadoMenu : MonoBehaviour
{
    private const string Archivo = "MenuFondo.mp4";

    // Lo más atrás con diferencia: el resto se pinta por encima.
    private const int OrdenLienzo = -99;

    // Sin avance en este tiempo (en segundos) se reinicia el vídeo.
    private const float TiempoAtasco = 3f;

    private VideoPlayer _video;
    private RenderTexture _rt;
    private RawImage _imagen;
    private bool _visto;
    private bool _listo;
    private bool _pausado;
    /// <summary>
    /// Starts at -1 so that the first frame number read, 0 or more, counts as progress and resets
    /// the stall timer.
    /// </summary>
    private long _ultimoFotograma = -1;
    private float _sinAvanzar;

    /// @brief Crea el fondo si aún no existe. Sin el archivo, nada.
    public static void Crear()
    {
        if (FindFirstObjectByType<FondoAnimadoMenu>() != null)
        {
            return;
        }
        if (!System.IO.File.Exists(System.IO.Path.Combine(Application.streamingAssetsPath, Archivo)))
        {
            return;
        }
        new GameObject("FondoAnimadoMenu").AddComponent<FondoAnimadoMenu>();
    }

    private void Awake()
    {
        Canvas lienzo = gameObject.AddComponent<Canvas>();
        Camera camara = Camera.main;
        if (camara != null)
        {
            lienzo.renderMode = RenderMode.ScreenSpaceCamera;
            lienzo.worldCamera = camara;
            // An orthographic camera gets half its far clip distance, but never less than 1 (a far
            // plane of 1000 gives 500). A perspective camera always uses 10.
            lienzo.planeDistance = camara.orthographic ? Mathf.Max(1f, camara.farClipPlane * 0.5f) : 10f;
        }
        else
        {
            // Without a main camera the canvas cannot be placed, so the whole object removes
            // itself.
            Object.Destroy(gameObject);
            return;
        }
        lienzo.sortingOrder = OrdenLienzo;

        GameObject objeto = new GameObject("Video", typeof(RawImage));
        objeto.transform.SetParent(transform, false);
        _imagen = objeto.GetComponent<RawImage>();
        RectTransform rect = _imagen.rectTransform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        _imagen.raycastTarget = false;
        _imagen.enabled = false; // hasta el primer fotograma: debajo sigue la portada fija

        _rt = new RenderTexture(1280, 720, 0);
        _imagen.texture = _rt;

        _video = gameObject.AddComponent<VideoPlayer>();
        _video.playOnAwake = false;
        _video.source = VideoSource.Url;
        _video.url = System.IO.Path.Combine(Application.streamingAssetsPath, Archivo);
        _video.isLooping = true;
        _video.renderMode = VideoRenderMode.RenderTexture;
        _video.targetTexture = _rt;
        _video.audioOutputMode = VideoAudioOutputMode.None;
        // This also runs after a stall restart. Play is skipped if a panel has paused the menu,
        // and Update resumes playback once the panel closes.
        _video.prepareCompleted += _ =>
        {
            _listo = true;
            if (!_pausado)
            {
                _video.Play();
            }
        };
        _video.errorReceived += (_, msg) =>
        {
            Debug.LogWarning("[FondoAnimadoMenu] " + msg + ": se queda la portada fija");
            _imagen.enabled = false;
            // Disabling the component stops Update, so a failed video is never restarted by the
            // stall check.
            enabled = false;
        };
        _video.Prepare();
    }

    private void Update()
    {
        if (_video == null || !_listo)
        {
            return;
        }

        // Con la historia o el cómo se juega abiertos, el vídeo se pausa.
        bool pausar = IntroHistoria.Abierta || ComoSeJuegaLumi.Abierta;
        if (pausar != _pausado)
        {
            _pausado = pausar;
            if (pausar)
            {
                _video.Pause();
            }
            else
            {
                _video.Play();
            }
        }
        if (_pausado)
        {
            // Time spent paused must not count towards a stall.
            _sinAvanzar = 0f;
            return;
        }

        // Hasta tener el primer fotograma real pintado queda la portada fija.
        if (!_visto && _video.isPlaying && _video.frame > 0)
        {
            _visto = true;
            _imagen.enabled = true;
        }

        // Anti‑atasco: si no avanza, se reinicia.
        long fotograma = _video.frame;
        if (fotograma != _ultimoFotograma)
        {
            _ultimoFotograma = fotograma;
            _sinAvanzar = 0f;
        }
        else if (_video.isPlaying)
        {
            // Each step is capped at 0.25 s, so one long hitch of 2 s adds only 0.25 and cannot
            // trigger a restart on its own.
            _sinAvanzar += Mathf.Min(Time.unscaledDeltaTime, 0.25f);
            if (_sinAvanzar > TiempoAtasco)
            {
                Debug.LogWarning("[FondoAnimadoMenu] vídeo atascado: se reinicia");
                _sinAvanzar = 0f;
                // Update idles until prepareCompleted sets this again and plays the video.
                _listo = false;
                _video.Stop();
                _video.Prepare();
            }
        }
    }

    private void OnDestroy()
    {
        if (_video != null)
        {
            _video.Stop();
        }
        if (_rt != null)
        {
            _rt.Release();
            Object.Destroy(_rt);
        }
    }
}
