using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Audio volumes, gamepad vibration and camera post-processing follow the saved settings.</summary>
public class SalidaTests
{
    /// <summary>Every scene holds the main camera with its URP camera data.</summary>
    static void EscenaConCamara() => Prueba.Camara().gameObject.AddComponent<UniversalAdditionalCameraData>();

    static AjustesUsuario Nueva()
    {
        Prueba.Nueva("Untitled");
        return SistemaGuardado.Ajustes;
    }

    [Fact]
    public void VolumenesVibracionYPostprocesoSiguenLosAjustes()
    {
        var ajustes = Nueva();
        ajustes.volumenMusica = 0.5f;
        ajustes.volumenAmbiente = 0.25f;
        ajustes.vibracion = 1;
        EngineHost.RegisterScene("MenuPrincipal", EscenaConCamara);
        EngineHost.RegisterScene("Nivel1", EscenaConCamara);
        EngineHost.Boot(typeof(GestorAudio).Assembly);
        EngineHost.Run(3f);

        // The director's sources: 8 for shots, then the wind, fire, crickets, water and music loops.
        var fuentes = Object.FindFirstObjectByType<GestorAudio>().GetComponentsInChildren<AudioSource>();
        Assert.Equal(0.55f * 0.25f, fuentes[10].volume, 3);
        Assert.Equal(0.6f * 0.5f, fuentes[12].volume, 3);
        Assert.True(Camera.main.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing);

        // Medium vibration halves a crystal pulse, which stops by itself.
        var pad = InputSystemHost.ConnectGamepad();
        GestorVibracion.Cristal();
        Assert.Equal(0.175f, pad.LowFrequencyMotor, 3);
        Assert.Equal(0.25f, pad.HighFrequencyMotor, 3);
        EngineHost.Run(0.3f);
        Assert.Equal(0f, pad.HighFrequencyMotor);

        // Post-processing off: the next scene's camera renders without it; in a level the music drops to its base.
        ajustes.postProcesado = false;
        SceneManager.LoadScene("Nivel1");
        EngineHost.Run(1f);
        Assert.False(Camera.main.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing);
        Assert.Equal(0.15f * 0.5f, fuentes[12].volume, 3);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LaVibracionContinuaSoloDuraMientrasSeAportaYApagadaNoVibra()
    {
        var ajustes = Nueva();
        var pad = InputSystemHost.ConnectGamepad();
        GestorVibracion.VibracionContinua(0.3f, 0.6f);
        GestorVibracion.VibracionContinua(0.5f, 0.2f);
        EngineHost.Frame();
        Assert.Equal(0.5f, pad.LowFrequencyMotor, 3);
        Assert.Equal(0.6f, pad.HighFrequencyMotor, 3);

        EngineHost.Frame();
        Assert.Equal(0f, pad.LowFrequencyMotor);

        ajustes.vibracion = 0;
        GestorVibracion.VibracionContinua(1f, 1f);
        EngineHost.Frame();
        GestorVibracion.Pinchazo();
        Assert.Equal(0f, pad.LowFrequencyMotor);
        Assert.Equal(0f, pad.HighFrequencyMotor);
    }
}
