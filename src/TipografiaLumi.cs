using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tipografía de las UI generadas por código, cargada con Resources.Load.
/// Fuente: Resources/Lumi; mientras no exista, cae a la fuente integrada de Unity.
/// FuenteTMP: Resources/LumiSDF; Iconos: Resources/BotonesSwitch (iconos de botón);
/// material de sombra: Resources/LumiSombra.
/// </summary>
public static class TipografiaLumi
{
    static Font _fuente;
    static TMP_FontAsset _fuenteTMP;
    static TMP_SpriteAsset _iconos;
    static Material _sombra;

    public static Font Fuente
    {
        get
        {
            if (_fuente == null)
            {
                _fuente = Resources.Load<Font>("Lumi");
                // The built-in font fallback means Fuente never returns null.
                if (_fuente == null) _fuente = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            }
            return _fuente;
        }
    }

    /// <summary>
    /// There is no fallback here. If the asset is missing this returns null, and the load is
    /// retried on every access because nothing was cached.
    /// </summary>
    public static TMP_FontAsset FuenteTMP
        => _fuenteTMP != null ? _fuenteTMP : (_fuenteTMP = Resources.Load<TMP_FontAsset>("LumiSDF"));

    public static TMP_SpriteAsset Iconos
        => _iconos != null ? _iconos : (_iconos = Resources.Load<TMP_SpriteAsset>("BotonesSwitch"));

    public static void Aplicar(TMP_Text texto)
    {
        texto.font = FuenteTMP;
        texto.spriteAsset = Iconos;
        texto.richText = true; // <color>/<size>/<b>/<i> y los <sprite> de botón de las pistas
        if (_sombra == null) _sombra = Resources.Load<Material>("LumiSombra");
        // If the shadow material is missing, the text keeps its current material.
        if (_sombra != null) texto.fontSharedMaterial = _sombra;
    }

    public static void Aplicar(Text texto)
    {
        texto.font = Fuente;
        // El truncado corta la línea en la caja.
        texto.verticalOverflow = VerticalWrapMode.Truncate;
        // Sombra para que el texto no se pierda sobre fondos claros; se reutiliza si ya la lleva.
        Shadow sombraUi = texto.gameObject.GetComponent<Shadow>();
        // Reusing an existing Shadow stops repeated calls from stacking shadows.
        if (sombraUi == null) sombraUi = texto.gameObject.AddComponent<Shadow>();
        sombraUi.effectColor = new Color(0f, 0f, 0.08f, 0.6f);
        // The shadow sits 1.5 units right and down, dark blue at 60% opacity.
        sombraUi.effectDistance = new Vector2(1.5f, -1.5f);
    }
}
