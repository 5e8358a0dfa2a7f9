using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>J9: the Switch save path, on PlayerPrefs and the save-data plug-in.</summary>
public class GuardadoSwitchTests : IDisposable
{
    public GuardadoSwitchTests()
    {
        EngineHost.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "lumi-tests", Guid.NewGuid().ToString("N"));
        PlayerPrefsHost.Reload();
    }

    public void Dispose()
    {
        SistemaGuardado.EstablecerProveedor(new AlmacenamientoJsonLocal());
        EngineHost.Reset();
    }

    [Fact]
    public void ACompletedLevelIsSavedUnderPlayerPrefsAndLoadedAgain()
    {
        SistemaGuardado.EstablecerProveedor(new AlmacenamientoPlayerPrefsSwitch());
        SistemaGuardado.MarcarNivelCompletado("Nivel3");
        Assert.Contains("Nivel3", PlayerPrefs.GetString("lumi_guardado", ""));

        // As after a restart: only what was committed is there.
        PlayerPrefsHost.Reload();
        SistemaGuardado.EstablecerProveedor(new AlmacenamientoPlayerPrefsSwitch());

        Assert.True(SistemaGuardado.NivelCompletado("Nivel3"));
        Assert.False(SistemaGuardado.NivelCompletado("Nivel4"));
    }

    [Fact]
    public void TheSaveButtonCommitsPlayerPrefs()
    {
        PlayerPrefs.SetInt("prueba", 7);
        new GameObject("Guardar").AddComponent<GuardaPartida>().PulsarBotonGuardar();

        PlayerPrefsHost.Reload();
        Assert.Equal(7, PlayerPrefs.GetInt("prueba", 0));
    }
}
