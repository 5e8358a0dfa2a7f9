using UnityEngine;
using Xunit;

/// <summary>GuardaPartida's save button commits PlayerPrefs through the Switch save-data plug-in.</summary>
public class GuardaPartidaTests
{
    [Fact]
    public void ElBotonGuardarConfirmaPlayerPrefs()
    {
        Prueba.Nueva();
        PlayerPrefs.SetInt("prueba", 7);
        Prueba.Con<GuardaPartida>().PulsarBotonGuardar();

        PlayerPrefsHost.Reload();
        Assert.Equal(7, PlayerPrefs.GetInt("prueba", 0));
    }
}
