using UnityEngine;
using Xunit;

/// <summary>J1: the start-up hooks and scene 0.</summary>
public class ArranqueTests
{
    [Fact]
    public void ElArranqueAbreLaEscenaCero()
    {
        Prueba.Nueva("Untitled");
        EngineHost.Boot(typeof(TextosAyuda).Assembly);
        EngineHost.Frame();
        Assert.Equal("MenuPrincipal", EngineHost.ActiveSceneName);
        Assert.Empty(EngineHost.Exceptions);
    }
}
