using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Ajustes que decide el usuario y persisten con el progreso.
/// </summary>
[Serializable]
public class AjustesUsuario
{
    [Tooltip("Subtítulos para eventos sonoros importantes (accesibilidad auditiva).")]
    public bool subtitulosSonoros;
    [Tooltip("Multiplicador de velocidad del cursor de luz (0.5–2).")]
    public float sensibilidadLuz = 1f;
    [Tooltip("Multiplicador de velocidad del cursor de viento (0.5–2).")]
    public float sensibilidadViento = 1f;
    [Tooltip("0 = apagada, 1 = suave, 2 = encendida.")]
    public int vibracion = 2;
    public float volumenMusica = 0.8f;
    public float volumenEfectos = 0.8f;
    public float volumenAmbiente = 0.8f;
    [Tooltip("0 = ES, 1 = EN, 2 = DE. Por defecto INGLÉS (Elena, 1-dic): toda partida nueva arranca en inglés.")]
    public int idioma = 1;
    [Tooltip("Stick analógico como fallback completo del motion control (relevante en fase 2).")]
    public bool modoAccesibilidad = true;
    [Tooltip("Postprocesado de cámara (bloom, viñeta, color, profundidad de campo...). " +
        "Desactivar mejora el rendimiento y da una imagen más plana/nítida.")]
    public bool postProcesado = true;
}

/// <summary>
/// Lo que persiste entre sesiones: versión del formato, si ya se vio la historia del
/// principio, qué niveles están completados, qué luciérnagas están recogidas y los ajustes.
/// </summary>
[Serializable]
public class DatosPartida
{
    [Tooltip("Versión del formato de guardado. 0 = anterior a la renumeración de niveles (el final era Nivel9_GrayBox); 1 = actual (el final es Nivel20_GrayBox).")]
    public int version;
    [Tooltip("La historia del principio (IntroHistoria) ya se ha visto: Continuar no la vuelve a ensenar.")]
    public bool introVista;
    public List<string> nivelesCompletados = new List<string>();
    public List<string> luciernagasRecogidas = new List<string>();
    public AjustesUsuario ajustes = new AjustesUsuario();
}

/// <summary>
/// Guardado en un archivo JSON local bajo Application.persistentDataPath.
/// </summary>
public class AlmacenamientoJsonLocal : IProveedorAlmacenamiento
{
    static string Ruta => Path.Combine(Application.persistentDataPath,
        "lumi_guardado.json");

    public string Leer() => File.Exists(Ruta) ? File.ReadAllText(Ruta) : null;
    public void Escribir(string json) => File.WriteAllText(Ruta, json);
}

/// <summary>
/// Guardado del progreso con JsonUtility.
/// Qué se guarda: los nombres de los niveles completados (y las luciérnagas recogidas)
/// y los ajustes del usuario. Fácil de ampliar.
/// Dónde: detrás de IProveedorAlmacenamiento, para que en la fase de Switch se enchufe el
/// almacenamiento propio de la plataforma sin tocar este script. Hoy, un archivo JSON local
/// (AlmacenamientoJsonLocal) con File.* directos.
/// </summary>
public static class SistemaGuardado
{
    // Proveedor de almacenamiento: cambiar aquí (o con EstablecerProveedor) es el único punto
    // donde se sustituye el guardado local JSON por el almacenamiento propio de la plataforma.
    static IProveedorAlmacenamiento _proveedor = Application.platform == RuntimePlatform.Switch ? new AlmacenamientoPlayerPrefsSwitch() : new AlmacenamientoJsonLocal();

    static DatosPartida _datos;

    // Versión del formato de guardado. Se compara con DatosPartida.version al cargar para
    // renumerar las claves de niveles y luciérnagas guardadas con formatos anteriores.
    const int VersionActual = 5;

    public static DatosPartida Datos
    {
        get
        {
            // The first access loads lazily, so Datos is never null once it has been read.
            if (_datos == null) Cargar();
            return _datos;
        }
    }

    public static int TotalLuciernagas => Datos.luciernagasRecogidas.Count;

    public static AjustesUsuario Ajustes => Datos.ajustes;
    public static void GuardarAjustes() => Guardar();

    /// <summary>Cambia el proveedor de almacenamiento (clave de la portabilidad a Switch).</summary>
    public static void EstablecerProveedor(IProveedorAlmacenamiento proveedor)
    {
        _proveedor = proveedor;
        // Dropping the cached data makes the next Datos access reload from the new provider
        // instead of carrying over the old game.
        _datos = null;
    }

    public static bool NivelCompletado(string escena) => Datos.nivelesCompletados.Contains(escena);
    public static bool LuciernagaRecogida(string escena) => Datos.luciernagasRecogidas.Contains(escena);

    /// <summary>Cuántas luciérnagas hay recogidas cuya clave es un prefijo dado (p. ej. "Nivel8")
    /// o ese prefijo seguido de "#" y un id.</summary>
    public static int LuciernagasConPrefijo(string prefijo)
    {
        int n = 0;
        foreach (string clave in Datos.luciernagasRecogidas)
            if (clave == prefijo || clave.StartsWith(prefijo + "#")) n++;
        return n;
    }

    public static void MarcarNivelCompletado(string escena)
    {
        // A duplicate mark is ignored and causes no write.
        if (Datos.nivelesCompletados.Contains(escena)) return;
        Datos.nivelesCompletados.Add(escena);
        Guardar();
    }

    /// <summary>Marca una luciérnaga recogida. La clave es la escena en la que se recogió.</summary>
    public static void MarcarLuciernaga(string escena)
    {
        if (Datos.luciernagasRecogidas.Contains(escena)) return;
        Datos.luciernagasRecogidas.Add(escena);
        Guardar();
    }

    /// <summary>Borra todo (niveles y ajustes), p. ej. desde un menú de opciones.</summary>
    public static void BorrarTodo()
    {
        _datos = new DatosPartida();
        // New data starts at version 0. Stamping it with the current version stops the next load
        // from migrating its keys as if they came from an old format.
        _datos.version = VersionActual;
        Guardar();
    }

    /// <summary>Borra el progreso de juego (niveles y luciérnagas) pero NO los
    /// ajustes; sirve para que cada nueva aventura empiece desde cero.</summary>
    public static void BorrarProgreso()
    {
        AjustesUsuario ajustes = Datos.ajustes;
        _datos = new DatosPartida();
        _datos.version = VersionActual;
        // Keeps the user's settings, and falls back to defaults if none were loaded.
        _datos.ajustes = ajustes ?? new AjustesUsuario();
        Guardar();
    }

    /// <summary>Desbloquea todos los niveles (solo pruebas).</summary>
    public static void DesbloquearTodos(int total = 70)
    {
        // With the default, this adds "Nivel1" through "Nivel70" and then saves once after the
        // loop.
        for (int i = 1; i <= total; i++)
        {
            string clave = $"Nivel{i}";
            if (!Datos.nivelesCompletados.Contains(clave)) Datos.nivelesCompletados.Add(clave);
        }
        Guardar();
    }

    static void Cargar()
    {
        try
        {
            string json = _proveedor.Leer();
            _datos = string.IsNullOrEmpty(json) ? new DatosPartida() : JsonUtility.FromJson<DatosPartida>(json);
            if (_datos == null) _datos = new DatosPartida();
            // A missing or empty save still has version 0 here, so it also passes through Migrar,
            // which writes the file at the current version.
            Migrar();
        }
        catch (Exception e)
        {
            // The blank data is not written here, so the unreadable file stays as it is until the
            // next Guardar.
            Debug.LogWarning($"[Lumi] No se pudo leer el guardado ({e.Message}); se empieza de cero.");
            _datos = new DatosPartida { version = VersionActual };
        }
    }

    /// <summary>
    /// Renumera las claves de niveles y luciérnagas guardadas con versiones de formato
    /// anteriores, etapa por etapa, hasta la versión actual.
    /// </summary>
    static void Migrar()
    {
        if (_datos.version >= VersionActual) return;

        // Each stage runs for every older version, in order, and each one works on the previous
        // stage's output. For example, a v0 key "Nivel9_GrayBox" becomes "Nivel20_GrayBox", then
        // "Nivel20", "Nivel30", "Nivel50" and finally "Nivel70". A v3 key "Nivel30" goes only
        // through the last two stages.
        int etapa = _datos.version;
        if (etapa < 1)
        {
            // Sustitución por prefijo, no por igualdad: las claves con sufijo migran igual que la base.
            ReescribirClaves(c => c.StartsWith("Nivel9_GrayBox")
                ? "Nivel20_GrayBox" + c.Substring("Nivel9_GrayBox".Length)
                : c);
        }
        if (etapa < 2)
        {
            // Replace strips "_GrayBox" wherever it appears in the key, not only at the end.
            ReescribirClaves(c => c.Replace("_GrayBox", ""));
        }
        if (etapa < 3)
        {
            ReescribirClaves(c => c.StartsWith("Nivel20")
                ? "Nivel30" + c.Substring("Nivel20".Length)
                : c);
        }
        if (etapa < 4)
        {
            ReescribirClaves(c => c.StartsWith("Nivel30")
                ? "Nivel50" + c.Substring("Nivel30".Length)
                : c);
        }
        if (etapa < 5)
        {
            ReescribirClaves(c => c.StartsWith("Nivel50")
                ? "Nivel70" + c.Substring("Nivel50".Length)
                : c);
        }
        // The version is set before saving so that the migrated file is not migrated again on the
        // next load.
        _datos.version = VersionActual;

        Guardar();
        Debug.Log($"[Lumi] Guardado migrado de v{etapa} a v{VersionActual}.");
    }

    /// <summary>
    /// Rewrites both lists in place and keeps their order.
    /// </summary>
    static void ReescribirClaves(Func<string, string> reescribir)
    {
        for (int i = 0; i < _datos.nivelesCompletados.Count; i++)
            _datos.nivelesCompletados[i] = reescribir(_datos.nivelesCompletados[i]);
        for (int i = 0; i < _datos.luciernagasRecogidas.Count; i++)
            _datos.luciernagasRecogidas[i] = reescribir(_datos.luciernagasRecogidas[i]);
    }

    static void Guardar()
    {
        // Write errors are logged and swallowed. The in-memory data stays changed, so callers
        // cannot tell that a save failed.
        try { _proveedor.Escribir(JsonUtility.ToJson(_datos, prettyPrint: true)); }
        catch (Exception e) { Debug.LogError($"[Lumi] Error al guardar: {e.Message}"); }
    }
}
