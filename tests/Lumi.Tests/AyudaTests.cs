/*
 * Drives the help features through EngineHost key presses and frames. Each level test builds its
 * scene with Nivel, then checks which texts are visible and what AyudaContextual, AyudaNivel,
 * MenuPausa and EntradaJoyCon report after each key. Hint content has an owner, and hiding it
 * under another owner (null) leaves it shown. The story tests move the help table file aside and
 * back, clearing TextosAyuda's cache around each change.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The level's hint, its detailed help and the help obelisks; the story's captions.</summary>
public class AyudaTests
{
    /// <summary>A level scene as the editor holds it: the camera, the Joy-Con input, the pause menu and the hint with its key.</summary>
    static AyudaContextual Nivel(string escena, string clave)
    {
        Prueba.Nueva(escena);
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<MenuPausa>();
        var ayuda = Prueba.Con<AyudaContextual>();
        ayuda.clave = clave;
        // One frame lets the new components run their start-up, after which the key's hint is up
        // as the level intro, as the first test relies on.
        EngineHost.Frame();
        return ayuda;
    }

    [Fact]
    public void LaPistaEsLaIntroYTabAbreLaAyudaDelNivel()
    {
        Nivel("Nivel1", "ctx_runa");
        var pausa = Object.FindFirstObjectByType<MenuPausa>();
        Assert.True(AyudaContextual.IntroActiva);
        Assert.True(EntradaJoyCon.Bloqueada);
        Assert.Contains(Localizacion.T("ctx_runa"), EngineHost.VisibleTexts());

        // The first Tab only dismisses the intro and frees the Joy-Con input; opening the level
        // help takes a second Tab.
        EngineHost.PressKey("tab");
        Assert.False(AyudaContextual.IntroActiva);
        Assert.False(EntradaJoyCon.Bloqueada);
        Assert.False(AyudaNivel.Abierta);

        EngineHost.PressKey("tab");
        Assert.True(AyudaNivel.Abierta);
        Assert.Contains(Localizacion.T("ayuda_nivel1"), EngineHost.VisibleTexts());

        // While the level help is open, Escape closes it without pausing; only the next Escape
        // reaches the pause menu.
        EngineHost.PressKey("escape");
        Assert.False(AyudaNivel.Abierta);
        Assert.False(pausa.Pausado);
        EngineHost.PressKey("escape");
        Assert.True(pausa.Pausado);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void SinAyudaDelNivelTabMuestraYOcultaLaPista()
    {
        // After Enter ends the intro here, Tab toggles the hint text on and off instead of opening
        // AyudaNivel.
        Nivel("Nivel70", "ctx_vacio");
        EngineHost.PressKey("enter");
        Assert.False(AyudaContextual.IntroActiva);
        Assert.DoesNotContain(Localizacion.T("ctx_vacio"), EngineHost.VisibleTexts());

        EngineHost.PressKey("tab");
        Assert.False(AyudaNivel.Abierta);
        Assert.Contains(Localizacion.T("ctx_vacio"), EngineHost.VisibleTexts());
        EngineHost.PressKey("tab");
        Assert.DoesNotContain(Localizacion.T("ctx_vacio"), EngineHost.VisibleTexts());
    }

    [Fact]
    public void ElObeliscoAbreSuPistaConLumiCercaYLaCierraAlSalir()
    {
        Nivel("Nivel70", "ctx_vacio");
        var lumi = Prueba.Con<ComportamientoLumi>("Lumi");
        lumi.enabled = false;   // Lumi only marks a place here: she follows no light
        // The obelisk stays at the origin: Lumi at 10 units is out of its reach, and at 1 unit,
        // below, within it.
        lumi.transform.position = new Vector3(10f, 0f, 0f);
        var obelisco = Prueba.Con<ObeliscoAyuda>();
        obelisco.claveAyuda = "ctx_grafo";
        EngineHost.PressKey("enter");
        Assert.DoesNotContain(Localizacion.T("ctx_grafo"), EngineHost.VisibleTexts());

        lumi.transform.position = new Vector3(1f, 0f, 0f);
        EngineHost.Frame();
        Assert.True(AyudaContextual.Instancia.EsDueno(obelisco));
        Assert.Contains(Localizacion.T("ctx_grafo"), EngineHost.VisibleTexts());

        lumi.transform.position = new Vector3(10f, 0f, 0f);
        EngineHost.Frame();
        Assert.False(AyudaContextual.Instancia.HayIntroOAlgo);
    }

    [Fact]
    public void LasPaginasDeUnObeliscoSeVenUnaTrasOtra()
    {
        var ayuda = Nivel("Nivel70", "ctx_vacio");
        EngineHost.PressKey("enter");
        var obelisco = Prueba.Con<ObeliscoAyuda>();
        // The form feed character splits the text into pages: the first frame shows uno, and seven
        // seconds later dos is shown.
        ayuda.Mostrar(obelisco, "uno\u000Cdos");
        EngineHost.Frame();
        Assert.Contains("uno", EngineHost.VisibleTexts());
        EngineHost.Run(7f);
        Assert.Contains("dos", EngineHost.VisibleTexts());

        // Hiding with a null owner leaves the obelisk's text up; the obelisk that showed it is
        // what clears it.
        ayuda.Ocultar(null);
        Assert.True(ayuda.HayIntroOAlgo);
        ayuda.Ocultar(obelisco);
        Assert.False(ayuda.HayIntroOAlgo);
    }

    [Fact]
    public void LaHistoriaLeeSuLaminaDeLaTablaYSinTablaNoSacaElPanel()
    {
        Prueba.Nueva("MenuPrincipal");
        TextosAyuda.InvalidarCache();
        IntroHistoria.Mostrar(null);
        EngineHost.Run(1f);
        // An unknown key comes back unchanged, so a different string proves intro_1 was found in
        // the help table.
        Assert.NotEqual("intro_1", Localizacion.T("intro_1"));
        Assert.Contains(Localizacion.T("intro_1"), EngineHost.VisibleTexts());

        string tabla = Path.Combine(System.AppContext.BaseDirectory, "Resources", "textos_ayuda.json");
        Object.DestroyImmediate(Resources.Load<TextAsset>(TextosAyuda.RutaResources));   // the engine keeps what it loaded
        // The table is moved aside and restored in finally so later tests still find it; while it
        // is gone the story's panel stays inactive.
        File.Move(tabla, tabla + ".fuera");
        try
        {
            Prueba.Nueva("MenuPrincipal");
            TextosAyuda.InvalidarCache();
            IntroHistoria.Mostrar(null);
            EngineHost.Run(1f);
            Assert.False(IntroHistoria.Instancia.transform.Find("CanvasIntroHistoria/Panel").gameObject.activeSelf);
        }
        finally
        {
            File.Move(tabla + ".fuera", tabla);
            TextosAyuda.InvalidarCache();
        }
    }

    [Fact]
    public void ElFinalSinSuPeliculaSeCierraYAvisa()
    {
        Prueba.Nueva("Nivel70");
        bool avisado = false;
        // The ending has no slides: with no movie it closes at once, and its callback still runs.
        IntroHistoria.MostrarFinal(() => avisado = true);
        EngineHost.Frame();
        Assert.True(avisado);
        Assert.False(IntroHistoria.Abierta);
    }
}
