using UnityEngine;
using Xunit;

/// <summary>The Switch save path, on PlayerPrefs and the save-data plug-in.</summary>
public class GuardadoSwitchTests
{
    [Fact]
    public void UnNivelCompletadoSeGuardaEnPlayerPrefsYSeVuelveACargar()
    {
        Prueba.Nueva();
        SistemaGuardado.EstablecerProveedor(new AlmacenamientoPlayerPrefsSwitch());
        SistemaGuardado.MarcarNivelCompletado("Nivel3");
        Assert.Contains("Nivel3", PlayerPrefs.GetString("lumi_guardado", ""));

        // As after a restart: only what was committed is there.
        PlayerPrefsHost.Reload();
        SistemaGuardado.EstablecerProveedor(new AlmacenamientoPlayerPrefsSwitch());

        Assert.True(SistemaGuardado.NivelCompletado("Nivel3"));
        Assert.False(SistemaGuardado.NivelCompletado("Nivel4"));
    }
}
