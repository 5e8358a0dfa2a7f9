/*
 * Drives the settings menu with simulated key presses, once as its own scene and once as an
 * overlay opened from the pause menu. Each test checks the outcome through the visible texts, the
 * reread save and the active scene name. Nueva gives each test a fresh world, so the counts of
 * arrow presses follow the menu's row order from its starting row. Moving the language row one
 * step right switches the expected labels from English to German.
 */
using UnityEngine;
using Xunit;

/// <summary>La escena Ajustes y los ajustes abiertos desde la pausa.</summary>
public class AjustesTests
{
    /// <summary>Mundo limpio en la escena dada, con un guardado vacío.</summary>
    private static void Nueva(string escena)
    {
        Prueba.Nueva(escena);
    }

    [Fact]
    public void EnLaEscenaAjustes_ElAlemanReetiquetaYSeGuarda_YVolverLlevaAlMenuPrincipal()
    {
        Nueva("Ajustes");
        // Registering MenuPrincipal with an empty loader lets the final enter switch the active
        // scene without building that scene.
        EngineHost.RegisterScene("MenuPrincipal", () => { });
        Prueba.Con<AjustesMenu>();
        EngineHost.Frame();
        Assert.Contains("Language:  English", EngineHost.VisibleTexts());

        for (int i = 0; i < 6; i++) EngineHost.PressKey("downArrow");  // hasta "idioma"
        EngineHost.PressKey("rightArrow");                              // inglés -> alemán

        Assert.Contains("Sprache:  Deutsch", EngineHost.VisibleTexts());
        Assert.Contains("Lichtempfindlichkeit:  100%", EngineHost.VisibleTexts());
        // Installing a new AlmacenamientoJsonLocal makes SistemaGuardado reread the file, so the
        // assertion checks what was written to disk; idioma 2 is the German choice selected above.
        SistemaGuardado.EstablecerProveedor(new AlmacenamientoJsonLocal());   // relee el archivo
        Assert.Equal(2, SistemaGuardado.Ajustes.idioma);

        for (int i = 0; i < 3; i++) EngineHost.PressKey("downArrow");  // hasta "volver"
        EngineHost.PressKey("enter");
        Assert.Equal("MenuPrincipal", EngineHost.ActiveSceneName);
    }

    [Fact]
    public void DesdeLaPausa_AjustesSeAbreEncima_EscapeLoCierraYLaPausaSigue()
    {
        Nueva("Nivel1");
        MenuPausa pausa = Prueba.Con<MenuPausa>();
        EngineHost.Frame();

        EngineHost.PressKey("escape");      // pausa
        EngineHost.PressKey("downArrow");   // "ajustes"
        EngineHost.PressKey("enter");
        // While the overlay is open, EntradaJoyCon reports itself blocked and the pause menu's own
        // texts are hidden.
        Assert.True(AjustesMenu.OverlayActivo);
        Assert.True(EntradaJoyCon.Bloqueada);
        Assert.Contains("Language:  English", EngineHost.VisibleTexts());
        Assert.DoesNotContain("Continue", EngineHost.VisibleTexts());
        for (int i = 0; i < 6; i++) EngineHost.PressKey("downArrow");  // "idioma"
        EngineHost.PressKey("rightArrow");                              // alemán

        EngineHost.PressKey("escape");
        EngineHost.Run(0.5f);
        Assert.False(AjustesMenu.OverlayActivo);
        Assert.False(EntradaJoyCon.Bloqueada);
        Assert.True(pausa.Pausado);
        // El menú de pausa sigue, ya en alemán: opciones y pistas de botones.
        Assert.Contains("Weiter", EngineHost.VisibleTexts());
        Assert.Contains("Navigieren", EngineHost.VisibleTexts());
        Assert.DoesNotContain("Navigate", EngineHost.VisibleTexts());
    }
}
