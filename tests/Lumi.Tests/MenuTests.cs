using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The main menu, the level list, how to play, and the story's slides to their end.</summary>
public class MenuTests
{
    static readonly string[] Opciones = { "empezar", "continuar", "niveles", "como_jugar", "historia", "ajustes", "salir" };

    /// <summary>Scene 0 as the editor holds it: the camera, the Joy-Con input, the flashlight and the menu, on a fresh save.</summary>
    static void Menu(params string[] completados)
    {
        Prueba.Nueva("MenuPrincipal");
        foreach (string nivel in completados) SistemaGuardado.MarcarNivelCompletado(nivel);
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<HazDeLuz>();
        Prueba.Con<MenuPrincipal>();
        EngineHost.Frame();
    }

    static void Pulsar(params string[] teclas)
    {
        foreach (string tecla in teclas) EngineHost.PressKey(tecla);
    }

    [Fact]
    public void ElMenuMuestraSusSieteOpcionesCambiaDeIdiomaConLasBanderasYLaLuzConfirma()
    {
        Menu();
        foreach (string clave in Opciones) Assert.Contains(Localizacion.T(clave), EngineHost.VisibleTexts());

        // Up from "Empezar" enters the flag row on the current language (EN); right is ES.
        Pulsar("upArrow", "rightArrow", "enter");
        Assert.Equal(0, SistemaGuardado.Ajustes.idioma);
        EngineHost.Frame();
        Assert.Contains("Empezar", EngineHost.VisibleTexts());
        Assert.Contains("Salir", EngineHost.VisibleTexts());

        // The concentrated beam held on "Ajustes" (anchor x 0.78 − 55, y 540 + 175 − 5 × 75) confirms it.
        Mouse.current.position.SetValue(new Vector2(1920f * 0.78f - 55f, 340f));
        Mouse.current.rightButton.SetPressed(true);
        EngineHost.Run(0.3f);
        Assert.Equal("MenuPrincipal", EngineHost.ActiveSceneName);
        EngineHost.Run(0.6f);
        Assert.Equal("Ajustes", EngineHost.ActiveSceneName);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void EmpezarConAvancePreguntaUnaVezYLaPreguntaCaduca()
    {
        Menu("Nivel1");
        // With progress the cursor starts on "Continuar"; up is "Empezar".
        Pulsar("upArrow", "enter");
        Assert.Contains(Localizacion.T("empezar_seguro"), EngineHost.VisibleTexts());
        EngineHost.Run(3.1f);
        Assert.Contains(Localizacion.T("empezar"), EngineHost.VisibleTexts());
        Assert.True(SistemaGuardado.NivelCompletado("Nivel1"));

        Pulsar("enter");
        Assert.Contains(Localizacion.T("empezar_seguro"), EngineHost.VisibleTexts());
        Pulsar("enter");
        Assert.False(SistemaGuardado.NivelCompletado("Nivel1"));
        Assert.True(IntroHistoria.Abierta);
    }

    [Fact]
    public void SalirTerminaElPrograma()
    {
        Menu();
        // Up from the flag row lands on the last option.
        Pulsar("upArrow", "upArrow", "enter");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void LaListaEmpiezaEnElPrimerNivelSinCompletarYEntraEnEl()
    {
        Menu("Nivel1", "Nivel2");
        Pulsar("downArrow", "enter");
        Assert.True(ListaNivelesDemo.Abierta);
        Assert.Contains("1. " + Localizacion.T("nivel1") + "  ✦", EngineHost.VisibleTexts());

        EngineHost.Run(0.3f);
        Pulsar("enter");
        Assert.Equal("Nivel3", EngineHost.ActiveSceneName);
        Assert.False(ListaNivelesDemo.Abierta);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ComoSeJuegaCambiaDeSolapaYSeCierraDevolviendoElMenu()
    {
        Menu();
        Pulsar("downArrow", "downArrow", "downArrow", "enter");
        Assert.True(ComoSeJuegaLumi.Abierta);
        Assert.True(EntradaJoyCon.Bloqueada);
        Assert.Contains(Localizacion.T("como_jugar_mando"), EngineHost.VisibleTexts());

        Pulsar("rightArrow");
        Assert.Contains(Localizacion.T("como_jugar_joycon"), EngineHost.VisibleTexts());
        Assert.DoesNotContain(Localizacion.T("como_jugar_mando"), EngineHost.VisibleTexts());

        Pulsar("escape");
        Assert.False(ComoSeJuegaLumi.Abierta);
        Assert.False(EntradaJoyCon.Bloqueada);
        // The menu reads input again: "Salir" is three options further down.
        Pulsar("downArrow", "downArrow", "downArrow", "enter");
        Assert.True(EngineHost.QuitRequested);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LaHistoriaPasaSusDiezLaminasYAlAcabarAbreLaListaDeNiveles()
    {
        Menu();
        // "Empezar" on an empty save: the story comes first, since it was never seen.
        Pulsar("enter");
        for (int n = 1; n <= IntroHistoria.Laminas; n++)
        {
            EngineHost.Run(1.2f);   // the fade to black and back (2 × 0.55 s): presses during it don't count
            Assert.Contains(Localizacion.T("intro_" + n), EngineHost.VisibleTexts());
            Assert.Equal("MenuPrincipal", EngineHost.ActiveSceneName);
            Pulsar("enter");
        }
        // The last slide shows the game's title over the menu's own.
        Assert.Equal(2, EngineHost.VisibleTexts().FindAll(t => t == "A Light for Lumi").Count);

        EngineHost.Run(0.7f);
        Assert.False(IntroHistoria.Abierta);
        Assert.True(SistemaGuardado.Datos.introVista);
        Assert.Equal("SeleccionNiveles", EngineHost.ActiveSceneName);
        Assert.Empty(EngineHost.Exceptions);
    }
}
