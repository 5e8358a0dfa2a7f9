using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Una línea localizada en español, inglés y alemán.
/// </summary>
[Serializable]
public class EntradaTextoAyuda
{
    public string clave;
    public string es;
    public string en;
    public string de;
    public bool pendiente;
}

[Serializable]
public class TablaTextosAyuda
{
    public List<EntradaTextoAyuda> entradas = new List<EntradaTextoAyuda>();
}

/// <summary>
/// Textos largos de pistas y diálogos, fuera del binario (textos_ayuda.json en Resources).
/// </summary>
public static class TextosAyuda
{
    public const string RutaResources = "textos_ayuda"; // Resources.Load (sin extensión)
    public const string RutaAsset = "Assets/Lumi/Resources/textos_ayuda.json";

    // Carga perezosa. Las entradas son {es, en, de}.
    static Dictionary<string, string[]> _cache;

    static void CargarSiHaceFalta()
    {
        if (_cache != null) return;
        // The cache is created before loading, so a missing or unreadable file leaves it empty. It
        // is not read again until InvalidarCache or the next Play.
        _cache = new Dictionary<string, string[]>();

        var ficha = Resources.Load<TextAsset>(RutaResources);
        if (ficha == null) return;

        TablaTextosAyuda tabla;
        try { tabla = JsonUtility.FromJson<TablaTextosAyuda>(ficha.text); }
        catch (Exception e) { Debug.LogWarning($"[Lumi] textos_ayuda.json ilegible: {e.Message}"); return; }
        if (tabla == null || tabla.entradas == null) return;

        foreach (var entrada in tabla.entradas)
        {
            if (string.IsNullOrEmpty(entrada.clave)) continue;
            // A repeated key overwrites the earlier entry. Null languages become "" so the Spanish
            // fallback applies. The index order 0 es, 1 en, 2 de matches AjustesUsuario.idioma.
            _cache[entrada.clave] = new[] { entrada.es ?? "", entrada.en ?? "", entrada.de ?? "" };
        }
    }

    /// <summary>Lee una línea: el texto en el idioma pedido o, si falta o está vacío, el de español.</summary>
    public static bool TryObtener(string clave, int idioma, out string valor)
    {
        CargarSiHaceFalta();
        valor = null;
        if (_cache == null || !_cache.TryGetValue(clave, out string[] idiomas)) return false;
        // An out-of-range language is clamped: -1 gives Spanish, 5 gives German.
        int i = Mathf.Clamp(idioma, 0, idiomas.Length - 1);
        valor = string.IsNullOrEmpty(idiomas[i]) ? idiomas[0] : idiomas[i];
        // Returns false when both the requested text and the Spanish text are empty.
        return !string.IsNullOrEmpty(valor);
    }

    /// <summary>Invalida la caché (tests).</summary>
    public static void InvalidarCache() => _cache = null;

    // Play mode arranca sin recompilar la clase, así que una caché que viviera entre
    // corridas quedaría congelada en el valor del primer Play de la sesión de Unity.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void VaciarAlEntrarEnPlay() => _cache = null;
}
