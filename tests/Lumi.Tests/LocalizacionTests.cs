/*
 * Checks how Localizacion.T picks a string. Each test sets the language in SistemaGuardado.Ajustes
 * and clears TextosAyuda's cache so the next lookup reads the help table again, then reads the
 * menu or calls T directly. One test swaps in a small table of its own and restores the real one
 * afterwards.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Localisation (Localizacion, TextosAyuda) and the UI typeface (TipografiaLumi).</summary>
public class LocalizacionTests
{
    [Fact]
    public void ElMenuSaleEnAlemanConLaTipografiaDeLumi()
    {
        Prueba.Nueva("MenuPrincipal");
        // Language 2 is German, as the expected Starten and Beenden show.
        SistemaGuardado.Ajustes.idioma = 2;
        TextosAyuda.InvalidarCache();
        Prueba.Con<MenuPrincipal>();
        EngineHost.Frame();

        var textos = EngineHost.VisibleTexts();
        Assert.Contains("Starten", textos);     // the built-in table
        Assert.Contains("Beenden", textos);
        Assert.Equal("Das ist Lumi.", Localizacion.T("intro_2"));   // the help texts

        // Without a Lumi font among the resources the menu falls back to the engine's own, with its shadow.
        Text titulo = GameObject.Find("CanvasMenu").transform.Find("Titulo").GetComponent<Text>();
        Assert.Equal("LegacyRuntime.ttf", titulo.font.name);
        Assert.NotNull(titulo.GetComponent<Shadow>());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LaAyudaGanaALaTablaElEspanolLlenaUnIdiomaVacioYUnaClaveDesconocidaVuelveTalCual()
    {
        Prueba.Nueva("MenuPrincipal");
        // Language 1 is English here: the swapped-in table must give Begin.
        SistemaGuardado.Ajustes.idioma = 1;
        string tabla = Path.Combine(System.AppContext.BaseDirectory, "Resources", "textos_ayuda.json");
        Object.DestroyImmediate(Resources.Load<TextAsset>(TextosAyuda.RutaResources));   // the engine keeps what it loaded
        File.Move(tabla, tabla + ".fuera");
        try
        {
            File.WriteAllText(tabla, "{\"entradas\":["
                + "{\"clave\":\"empezar\",\"es\":\"Comenzar\",\"en\":\"Begin\",\"de\":\"Los\"},"
                + "{\"clave\":\"solo_es\",\"es\":\"Solo en castellano\",\"en\":\"\"}]}");
            TextosAyuda.InvalidarCache();

            // The help table's Begin wins for this key; below, an empty English entry falls back
            // to the Spanish one, and an unknown key is returned as given.
            Assert.Equal("Begin", Localizacion.T("empezar"));
            Assert.Equal("Solo en castellano", Localizacion.T("solo_es"));
            Assert.Equal("no_existe", Localizacion.T("no_existe"));
        }
        finally
        {
            // The loaded asset is destroyed before the real file returns, or later lookups would
            // keep this test's table.
            Object.DestroyImmediate(Resources.Load<TextAsset>(TextosAyuda.RutaResources));
            File.Delete(tabla);
            File.Move(tabla + ".fuera", tabla);
            TextosAyuda.InvalidarCache();
        }
    }
}
