/*
 * Checks the start-up path. After Prueba.Nueva and EngineHost.Boot over the assembly that holds
 * GestorAudio, one frame leaves scene 0 active with a GestorAudio in it. Loading Nivel1 afterwards
 * keeps that very object rather than making another.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The start-up hooks and scene 0.</summary>
public class ArranqueTests
{
    [Fact]
    public void ElArranqueAlzaElAudioYAbreLaEscenaCero()
    {
        Prueba.Nueva("Untitled");
        EngineHost.Boot(typeof(GestorAudio).Assembly);
        EngineHost.Frame();
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        var audio = Object.FindFirstObjectByType<GestorAudio>();
        Assert.NotNull(audio);

        SceneManager.LoadScene("Nivel1");
        EngineHost.Frame();
        Assert.Equal("Nivel1", EngineHost.ActiveSceneName);
        Assert.Same(audio, Object.FindFirstObjectByType<GestorAudio>());
        Assert.Empty(EngineHost.Exceptions);
    }
}
