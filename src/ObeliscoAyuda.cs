using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Obelisco con "?": al acercarse la Lumi se abre la
/// ventana con la pista de CONEXIONES (estructura del mural), en vivo y sin
/// confirmar, para los que nunca la han entendido.
/// El halo de la runa (hijo Glow) late suave e invita a acercarse; arde cuando
/// Lumi está cerca.
///
/// Monta (en vivo): hijo "Glow" (glow a Multiplicar, partículas desactivadas)
/// + BoxCollider2D trigger + este script con la clave de la pista.
/// </summary>
public class ObeliscoAyuda : MonoBehaviour
{
    [Tooltip("Clave de Localizacion de la pista de este obelisco (ctx_constelacion, ctx_grafo...).")]
    public string claveAyuda = "ctx_constelacion";

    [Tooltip("Halo de la runa (hijo Glow): late suave e invita; arde con Lumi cerca.")]
    public SpriteRenderer glow;

    [Tooltip("Distancia de Lumi a la que se abre la ventana de ayuda.")]
    public float radioActivacion = 2.4f;

    [Tooltip("Alfa del halo en reposo / con Lumi cerca.")]
    public float alfaReposo = 0.3f;
    public float alfaCerca = 0.75f;

    [Tooltip("Holgura de CIERRE: la pista se abre al entrar en radioActivacion y se cierra en cuanto Lumi sale de radioActivacion + esta holgura (Marta, 1-sep: \"se cierra cuando sale del radio de toque\"). La holgura solo evita el parpadeo justo en el borde.")]
    public float holguraCierre = 0.4f;

    [Header("Dónde se ven")]
    [Tooltip("Marcado: este obelisco se ve aunque el nivel sea de los 1-49. Para rescatar uno concreto sin cambiar la regla general.")]
    public bool mostrarSiempre;
    /// <summary>Regla global: activo, los obeliscos se ven en cualquier nivel.</summary>
    public static bool ActivosEnClaros;

    bool _lumiCerca;
    ComportamientoLumi _lumi;

    /// <summary>Visibilidad por escena: fuera de Nivel70 el obelisco se
    /// desactiva, salvo los marcados con mostrarSiempre o si la regla global
    /// ActivosEnClaros está puesta.</summary>
    void Awake()
    {
        // A flag on this obelisk or the global rule skips the scene check. Otherwise only the
        // Nivel70 scene keeps obelisks active.
        if (mostrarSiempre || ActivosEnClaros) return;
        if (NumeroDeEscena(SceneManager.GetActiveScene().name) != 70)
            gameObject.SetActive(false);
    }

    static int NumeroDeEscena(string nombre)
    {
        // A name not starting with "Nivel" gives 0, which never equals 70. Parsing stops at the
        // first non-digit, so "Nivel70b" reads as 70 and "Nivel" alone as 0.
        if (string.IsNullOrEmpty(nombre) || !nombre.StartsWith("Nivel")) return 0;
        int v = 0;
        for (int i = 5; i < nombre.Length && char.IsDigit(nombre[i]); i++)
            v = v * 10 + (nombre[i] - '0');
        return v;
    }

    public string TextoDeLaPista()
    {
        // Later steps replace, append to or prepend to this base text, so their order decides the
        // final layout.
        string txt = Localizacion.T(claveAyuda).Trim('\n', ' ');
        foreach (var gota in Object.FindObjectsByType<GotaDeLuz>(
            FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // The first exploding, non-laser drop found replaces the base text entirely, and
            // inactive drops count too.
            if (!gota.explota || gota.laser) continue;
            txt = Localizacion.T("ctx_gota_luz").Trim('\n', ' ');
            break;
        }
        int flores = FlorHija.Cuantas;
        if (flores > 0)
        {
            string extra = Localizacion.T("ctx_flores_hijas").Trim('\n', ' ')
                           + "  (" + FlorHija.Abiertas + "/" + flores + ")";
            // On an obelisk whose own key is the child-flower hint, the extra text replaces the
            // base instead of repeating it. With 2 of 5 open it ends in "(2/5)".
            txt = claveAyuda == "ctx_flores_hijas" ? extra : txt + "\n\n" + extra;
        }
        if (Object.FindFirstObjectByType<FlorRoja>() != null)
        {
            // La pista de la flor roja va en página aparte (\u000C); si hay un
            // blindado en el área se le añade su parte.
            txt += "\u000C" + Localizacion.T("ctx_flor_roja").Trim('\n', ' ');
            if (HayBlindado())
                txt += " " + Localizacion.T("ctx_flor_roja_blindado").Trim('\n', ' ');
        }
        if (claveAyuda != "ctx_placa" && HayHojaRoja())  // la placa del Teatro explica lo mismo: no repetir
            txt += "\n\n" + Localizacion.T("ctx_hoja_roja").Trim('\n', ' ');
        foreach (var semilla in Object.FindObjectsByType<SemillaDeLuz>(FindObjectsSortMode.None))
            if (semilla.quemaBichos)
            {
                // Con una semilla que quema bichos, la pista de la antorcha
                // va delante.
                txt = Localizacion.T("ctx_semilla_antorcha").Trim('\n', ' ') + "\n\n" + txt;
                break;
            }
        return txt;
    }

    /// <summary>Un estorbo del área es blindado si se llama así o su sprite es
    /// el de la falange (BichoBlindado_*).</summary>
    static bool HayBlindado()
    {
        foreach (var b in Object.FindObjectsByType<BichoEstorbo>(
            FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            // A match on either the object name or the sprite name is enough. Inactive bugs are
            // excluded.
            if (b.name.Contains("Blindado")) return true;
            var sr = b.GetComponent<SpriteRenderer>();
            if (sr != null && sr.sprite != null && sr.sprite.name.StartsWith("BichoBlindado"))
                return true;
        }
        return false;
    }

    static bool HayHojaRoja()
    {
        foreach (var h in Object.FindObjectsByType<HojaViento>(
            FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            if (h.name.StartsWith("HojaRoja")) return true;
        return false;
    }

    void Update()
    {
        if (_lumi == null)
        {
            _lumi = Object.FindFirstObjectByType<ComportamientoLumi>();
            if (_lumi == null) return;
        }
        float d = Vector2.Distance(_lumi.transform.position, transform.position);

        // Histéresis: se abre al entrar y se cierra al SALIR del toque
        // (holgura anti-parpadeo en el borde).
        bool cerca = _lumiCerca ? d <= radioActivacion + holguraCierre : d <= radioActivacion;

        // Mientras la intro está activa, el obelisco solo sigue la distancia
        // y no abre ni cierra la pista.
        bool intro = AyudaContextual.IntroActiva;
        // During the intro the state is updated silently. When the intro ends, a crossing that
        // happened during it triggers no open or close.
        if (intro) _lumiCerca = cerca;

        // La ventana avisa, sin confirmar, y se cierra al alejarse.
        AyudaContextual ventana = AyudaContextual.Instancia;
        // Outside the intro, _lumiCerca changes only here, so each crossing shows or hides the
        // window exactly once.
        if (cerca != _lumiCerca && !intro)
        {
            _lumiCerca = cerca;
            if (ventana != null)
            {
                if (cerca)
                {
                    ventana.Mostrar(this, TextoDeLaPista());
                    GestorAudio.Seleccionar();
                }
                else
                    ventana.Ocultar(this);
            }
        }
        else if (!intro && cerca && ventana != null && !ventana.EsDueno(this) && !ventana.HayIntroOAlgo)
        {
            // Si al acercarse la ventana estaba ocupada, aquí se vuelve a
            // intentar mientras Lumi siga cerca.
            ventana.Mostrar(this, TextoDeLaPista());
        }

        if (glow != null)
        {
            float baseA = _lumiCerca ? alfaCerca : alfaReposo;
            // Latido suave siempre: más lento en reposo y más vivo cerca.
            float f = _lumiCerca ? 5f : 2f;
            // With f = 2 one beat lasts π ≈ 3.1 s, and with f = 5 about 1.26 s. The alpha swings
            // ±18 %; near Lumi that peaks at 0.75·1.18 = 0.885.
            float pulso = 1f + 0.18f * Mathf.Sin(Time.time * f);
            Color c = glow.color;
            glow.color = new Color(c.r, c.g, c.b, Mathf.Clamp01(baseA * pulso));
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.88f, 0.58f, 0.9f);
        Gizmos.DrawWireSphere(transform.position, radioActivacion);
        Gizmos.color = new Color(1f, 0.88f, 0.58f, 0.35f);
        Gizmos.DrawWireSphere(transform.position, radioActivacion + holguraCierre);
    }
}
