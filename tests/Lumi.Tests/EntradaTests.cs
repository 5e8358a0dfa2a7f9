using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

/// <summary>EntradaJoyCon with mouse and keyboard, with a gamepad and with the video pilot; the pause
/// lock; the pad's A/B buttons and the mouse pointer in a menu.</summary>
public class EntradaTests : IDisposable
{
    readonly EntradaJoyCon _entrada;

    public EntradaTests()
    {
        Prueba.Nueva();
        Prueba.Camara();
        _entrada = Prueba.Con<EntradaJoyCon>();
    }

    public void Dispose()
    {
        EntradaJoyCon.Bloqueada = false;
        EngineHost.Reset();
    }

    /// <summary>Pressed for one frame, then released for one.</summary>
    static void Pulsar(ButtonControl boton)
    {
        boton.SetPressed(true);
        EngineHost.Frame();
        boton.SetPressed(false);
        EngineHost.Frame();
    }

    [Fact]
    public void RatonYTecladoApuntanLuzYVientoYLaPausaLosBloquea()
    {
        // The mouse at three quarters of the screen, right button held; right arrow and Ctrl held.
        Mouse.current.position.SetValue(new Vector2(1440f, 810f));
        Mouse.current.rightButton.SetPressed(true);
        Prueba.Tecla("rightArrow").SetPressed(true);
        Prueba.Tecla("leftCtrl").SetPressed(true);
        EngineHost.Run(0.5f);

        Assert.Equal(new Vector2(0.5f, 0.5f), _entrada.ApuntadoNormalizado);
        Assert.True(_entrada.HazActivo);
        Assert.True(_entrada.Concentracion > 0.9f);
        // 0.7 half-screens per second for 0.5 s.
        Assert.Equal(0.35f, _entrada.ApuntadoViento.x, 3);
        Assert.Equal(1f, _entrada.DireccionViento);
        Assert.Equal(1f, _entrada.Brisa);
        Assert.True(_entrada.Agarre);

        // Paused: the beam goes out, no wind, and the cursors stay where they were.
        EntradaJoyCon.Bloqueada = true;
        EngineHost.Run(0.5f);
        Assert.False(_entrada.HazActivo);
        Assert.Equal(0f, _entrada.Brisa);
        Assert.False(_entrada.Agarre);
        Assert.True(_entrada.Concentracion < 0.01f);
        Assert.Equal(0.35f, _entrada.ApuntadoViento.x, 3);

        EntradaJoyCon.Bloqueada = false;
        EngineHost.Frame();
        Assert.True(_entrada.HazActivo);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LaPalancaPasaPorZonaMuertaCurvaYSensibilidad()
    {
        var pad = InputSystemHost.ConnectGamepad();
        _entrada.curvaRespuesta = 2f;
        SistemaGuardado.Ajustes.sensibilidadLuz = 2f;

        pad.leftStick.SetValue(new Vector2(0.15f, 0f));
        EngineHost.Run(0.5f);
        Assert.Equal(Vector2.zero, _entrada.ApuntadoNormalizado);

        // 0.59 is 0.5 past the 0.18 dead zone, 0.25 through the curve: 0.25 × 1.2 × 2 per second, for 0.5 s.
        pad.leftStick.SetValue(new Vector2(0.59f, 0f));
        EngineHost.Run(0.5f);
        Assert.Equal(0.3f, _entrada.ApuntadoNormalizado.x, 3);
        Assert.Equal(0f, _entrada.ApuntadoNormalizado.y);
    }

    [Fact]
    public void ElPilotoMandaSobreElMandoHastaQueSeApaga()
    {
        var pad = InputSystemHost.ConnectGamepad();
        pad.leftStick.SetValue(new Vector2(-1f, 0f));
        var piloto = Prueba.Con<PilotoGuion>();
        piloto.enabled = false;
        // Half the camera's half-width (5 × 16/9) to the right: 0.5 once reached. No Lumi: the step lasts its maximum.
        piloto.pasos.Add(new PilotoGuion.Paso { luz = new Vector2(5f * 16f / 9f / 2f, 0f), concentrar = true, brisa = 0.4f, maximo = 1f });
        piloto.colaFinal = 0.5f;
        piloto.Arrancar();

        EngineHost.Run(0.9f);
        Assert.Equal(0.5f, _entrada.ApuntadoNormalizado.x, 3);
        Assert.True(_entrada.Concentracion > 0.9f);
        Assert.Equal(0.4f, _entrada.Brisa);

        EngineHost.Run(0.7f);
        Assert.True(piloto.Terminado);
        Assert.Equal(0f, _entrada.Brisa);

        piloto.enabled = false;
        EngineHost.Run(0.5f);
        Assert.True(_entrada.ApuntadoNormalizado.x < 0f);
    }

    [Fact]
    public void EnLaPausaAAceptaBVuelveYElClicEligeLaOpcionBajoElPuntero()
    {
        EngineHost.RegisterScene("MenuPrincipal", () => { });
        var pausa = Prueba.Con<MenuPausa>();
        var pad = InputSystemHost.ConnectGamepad();
        EngineHost.Frame();

        Pulsar(pad.startButton);
        Pulsar(pad.dpad.down);
        Pulsar(pad.buttonEast);         // A accepts "Ajustes"
        Assert.True(AjustesMenu.OverlayActivo);
        Pulsar(pad.buttonSouth);        // B leaves Ajustes, back to the pause
        EngineHost.Run(0.5f);
        Assert.False(AjustesMenu.OverlayActivo);
        Assert.True(pausa.Pausado);
        Pulsar(pad.buttonSouth);        // and B closes the pause
        Assert.False(pausa.Pausado);

        // A click on "Menú principal", the fifth option, takes it at once: on the 1920x1080 screen it
        // sits at the centre, 110 - 4 x 85 above the middle.
        Pulsar(pad.startButton);
        Mouse.current.position.SetValue(new Vector2(960f, 540f + 110f - 4 * 85f));
        Pulsar(Mouse.current.leftButton);
        Assert.Equal("MenuPrincipal", EngineHost.ActiveSceneName);
        Assert.Equal(1f, Time.timeScale);
    }
}
