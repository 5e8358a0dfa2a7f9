/*
 * Checks the fireflies through the light beam: the mouse is aimed in world units, EngineHost runs
 * frames, and the tests read the saved state, the visible counter and each lost firefly's phase.
 * The hidden-firefly test builds Nivel1 through a registered scene, so the second load shows what
 * the save keeps. The rescue test wires the lost fireflies, the home flower and the mist field
 * into RescateLuciernagas by hand.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Luciérnagas (LuciernagaEscondida, LuciernagaPerdida, RescateLuciernagas, ContadorLuciernagas).</summary>
public class LuciernagasTests
{
    // Cámara ortográfica de tamaño 5 en (0, 0) a 16:9: 108 píxeles por unidad.
    static void ApuntarRaton(float x, float y) =>
        Mouse.current.position.SetValue(new Vector2(960f + x * 108f, 540f + y * 108f));

    /// <summary>
    /// The camera, Joy-Con input and light beam that both tests set up before aiming the mouse.
    /// </summary>
    static void EscenaBase()
    {
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<HazDeLuz>();
    }

    [Fact]
    public void LumiRecogeLaLuciernagaEscondidaYAlVolverAlNivelYaNoEsta()
    {
        Prueba.Nueva("Nivel1");
        // The builder runs on every load, so the firefly placed here comes back each time unless
        // saved state removes it.
        EngineHost.RegisterScene("Nivel1", () =>
        {
            EscenaBase();
            new GameObject("Lumi").AddComponent<ComportamientoLumi>();
            var luci = new GameObject("Luciernaga");
            luci.transform.position = new Vector3(4f, 1f, 0f);
            luci.AddComponent<LuciernagaEscondida>();
            Prueba.Con<ContadorLuciernagas>();
        });
        SceneManager.LoadScene("Nivel1");
        EngineHost.Frame();
        EngineHost.Frame();
        Assert.Contains("0/1", EngineHost.VisibleTexts());

        // La linterna lleva a Lumi hasta la luciérnaga: se recoge, se guarda y se va.
        ApuntarRaton(4f, 1f);
        // ApuntarRaton(4, 1) puts the pointer at pixel (960 + 4 × 108, 540 + 108) = (1392, 648),
        // over the firefly; three seconds are enough for Lumi to reach and collect it.
        EngineHost.Run(3f);
        Assert.True(SistemaGuardado.LuciernagaRecogida("Nivel1"));
        Assert.Null(Object.FindFirstObjectByType<LuciernagaEscondida>());
        Assert.Contains("1/1", EngineHost.VisibleTexts());

        // De nuevo en el nivel: la ya guardada no vuelve y el marcador sigue en 1/1.
        SceneManager.LoadScene("Nivel1");
        EngineHost.Run(0.2f);
        Assert.Null(Object.FindFirstObjectByType<LuciernagaEscondida>());
        Assert.Contains("1/1", EngineHost.VisibleTexts());
        Assert.Empty(EngineHost.Exceptions);
    }

    static LuciernagaPerdida Perdida(float x, float y)
    {
        var go = new GameObject("LuciernagaPerdida");
        go.transform.position = new Vector3(x, y, 0f);
        var sensor = go.AddComponent<LightSensitive>();
        return go.AddComponent<LuciernagaPerdida>();
    }

    [Fact]
    public void ElRescateSeCompletaConLaUltimaDespiertaYDisuelveElVapor()
    {
        Prueba.Nueva("Nivel3");
        EscenaBase();
        var flor = new GameObject("FlorHogar").transform;
        flor.position = new Vector3(0f, -3f, 0f);
        var vapor = Prueba.Con<CampoNiebla>();
        vapor.transform.position = new Vector3(-6f, 3f, 0f);
        new GameObject("Circulo").AddComponent<CirculoNiebla>().transform.SetParent(vapor.transform, false);
        var rescate = Prueba.Con<RescateLuciernagas>();
        var a = Perdida(4f, 1f);
        var b = Perdida(-4f, 1f);
        rescate.luciernagas = new[] { a, b };
        rescate.flor = flor;
        rescate.vapor = vapor;

        // Una despierta y vuela a la flor; la otra duerme: aún no hay rescate.
        ApuntarRaton(4f, 1f);
        // After four seconds the lit firefly has flown to the flower and orbits it while the other
        // still sleeps, so the rescue is not yet complete.
        EngineHost.Run(4f);
        Assert.Equal(LuciernagaPerdida.Estado.Orbitando, a.Fase);
        Assert.Equal(LuciernagaPerdida.Estado.Dormida, b.Fase);
        Assert.False(rescate.Completado);

        ApuntarRaton(-4f, 1f);
        EngineHost.Run(2f);
        Assert.True(rescate.Completado);
        // Two more seconds after completion let the mist field switch itself off.
        EngineHost.Run(2f);
        Assert.False(vapor.gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }
}
