using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The egg nest, fireflies counted by level, the F3 overlay across scenes.</summary>
public class NidoTests
{
    /// <summary>A nest with two egg prefabs and an alúa prefab (a BichoEstorbo, kept far off), as a level holds it.</summary>
    static NidoDeHuevos Nido(int semilla)
    {
        var alua = new GameObject("Bicho_Alua_Persecucion");
        alua.transform.position = new Vector3(100f, 100f, 0f);
        alua.AddComponent<BichoEstorbo>();
        var nido = Prueba.Con<NidoDeHuevos>("Nido");
        nido.prefabsHuevos = new[] { new GameObject("Racimo"), new GameObject("HuevoSuelto") };
        nido.prefabGuardiana = alua;
        nido.semilla = semilla;
        return nido;
    }

    static List<(string, Vector3, float)> Montar(int semilla)
    {
        Prueba.Nueva();
        var nido = Nido(semilla);
        EngineHost.Frame();
        var montones = new List<(string, Vector3, float)>();
        foreach (var h in nido.GetComponentsInChildren<Transform>())
            if (h.parent == nido.transform) montones.Add((h.name, h.position, h.localScale.x));   // the guards' wing beat pulses y only
        return montones;
    }

    [Fact]
    public void LaMismaSemillaDaElMismoNido()
    {
        var nido = Montar(56);
        Assert.Equal(14 + 5, nido.Count);
        // The piles lie in the bottom band of the 10 x 4 rectangle.
        Assert.All(nido.GetRange(0, 14), h => Assert.InRange(h.Item2.y, -2f, -1f));
        Assert.Equal(nido, Montar(56));
        Assert.NotEqual(nido, Montar(57));
    }

    [Fact]
    public void UnaGuardianaPersigueALumiCuandoEntraEnSuRadio()
    {
        Prueba.Nueva();
        Prueba.Camara();
        var lumi = Prueba.Con<ComportamientoLumi>("Lumi");
        lumi.enabled = false;   // she stays where the test puts her
        lumi.transform.position = new Vector3(0f, 20f, 0f);
        var nido = Nido(56);
        nido.guardianas = 1;
        EngineHost.Run(1f);
        var guardiana = nido.GetComponentInChildren<BichoEstorbo>();
        // Lumi far off: the guard circles the nest at radioRonda.
        Assert.Equal(nido.radioRonda, Vector2.Distance(guardiana.transform.position, nido.transform.position), 3);

        lumi.transform.position = new Vector3(0f, 6f, 0f);
        float antes = Vector2.Distance(lumi.transform.position, guardiana.transform.position);
        Assert.True(antes < nido.radioGuardia);
        EngineHost.Run(1f);
        // It leaves its round and closes in at its chase speed.
        Assert.InRange(Vector2.Distance(lumi.transform.position, guardiana.transform.position), antes - nido.velocidadPersecucion - 0.1f, antes - nido.velocidadPersecucion * 0.8f);
        Assert.True(Vector2.Distance(guardiana.transform.position, nido.transform.position) > nido.radioRonda);
    }

    [Fact]
    public void LasLuciernagasDeNivel10NoCuentanEnNivel1()
    {
        Prueba.Nueva("Nivel1");
        foreach (string clave in new[] { "Nivel1", "Nivel1#b", "Nivel10", "Nivel12#a" }) SistemaGuardado.MarcarLuciernaga(clave);
        Prueba.Con<ContadorLuciernagas>();
        EngineHost.Frame();
        Assert.Contains("2/2", EngineHost.VisibleTexts());
    }

    [Fact]
    public void ElDibujoDeF3SigueTrasCambiarDeEscena()
    {
        Prueba.Nueva();
        DepuracionNavegacion.Activa = false;
        EngineHost.Boot(typeof(DepuracionNavegacion).Assembly);
        EngineHost.PressKey("f3");
        try
        {
            Assert.True(DepuracionNavegacion.Activa);
            SceneManager.LoadScene("Nivel2");
            EngineHost.Frame();
            Assert.Equal("Nivel2", EngineHost.ActiveSceneName);
            Assert.NotNull(Object.FindFirstObjectByType<DepuracionNavegacion>());
        }
        finally
        {
            DepuracionNavegacion.Activa = false;   // the mark is static and saved: later tests start with it off
        }
    }
}
