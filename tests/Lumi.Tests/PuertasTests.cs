using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Puertas, placas, runas, semillas y notas (PuertaAbrible, PuertaRitmica, PlacaDePeso, RunaDeLuz,
/// TelonDeTelarana, RequiereLumiCerca, LlamaAnclaje, SemillaDeLuz, NotaSuelta, ColocadorDeNotas, PistaMelodica).
/// </summary>
public class PuertasTests
{
    static PuertaAbrible Puerta(float x)
    {
        var go = new GameObject("Puerta");
        go.transform.position = new Vector3(x, 0f, 0f);
        return go.AddComponent<PuertaAbrible>();
    }

    [Fact]
    public void LaRunaConLumiCercaYSinGuardianAbreLaPuerta()
    {
        Prueba.Nueva("Nivel20");
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<HazDeLuz>();
        new GameObject("Lumi").AddComponent<ComportamientoLumi>();
        var puerta = Puerta(6f);
        var goRuna = new GameObject("Runa");
        goRuna.transform.position = new Vector3(3f, 0f, 0f);
        var runa = goRuna.AddComponent<RunaDeLuz>();
        runa.loQueAbre = new[] { puerta };
        var anclaje = goRuna.AddComponent<RequiereLumiCerca>();
        var arana = new GameObject("Arana").transform;
        arana.position = new Vector3(3.5f, 1f, 0f);
        anclaje.guardian = arana;
        var sensor = goRuna.GetComponent<LightSensitive>();

        // La linterna sobre la runa trae a Lumi, pero la araña la custodia: no carga.
        Mouse.current.position.SetValue(new Vector2(960f + 3f * 108f, 540f));
        EngineHost.Run(3f);
        Assert.True(anclaje.LumiCerca);
        Assert.False(sensor.Activado);
        Assert.False(puerta.Abierta);

        // Lejos la araña, la runa se enciende y la puerta se aparta todo su recorrido.
        arana.position = new Vector3(-6f, 0f, 0f);
        EngineHost.Run(3.5f);
        Assert.True(sensor.Activado);
        Assert.True(puerta.Abierta);
        Assert.Equal(new Vector3(6f, 3.2f, 0f), puerta.transform.position);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LaPlacaAbreMientrasTienePesoYCierraAlQuitarlo()
    {
        Prueba.Nueva("Nivel20");
        var puerta = Puerta(4f);
        var placa = Prueba.Con<PlacaDePeso>();
        placa.loQueAbre = new[] { puerta };
        // Una hoja con físicas, quieta sobre el plato.
        var hoja = Prueba.Con<Rigidbody2D>("Hoja");
        hoja.gravityScale = 0f;
        hoja.transform.position = new Vector3(0.5f, 0.3f, 0f);

        EngineHost.Run(1.5f);
        Assert.True(placa.Pulsada);
        Assert.Equal(new Vector3(4f, 3.2f, 0f), puerta.transform.position);

        // Tirada en el suelo, fuera de la zona baja del plato: la puerta vuelve a su sitio.
        hoja.transform.position = new Vector3(0.5f, -1f, 0f);
        EngineHost.Run(1.5f);
        Assert.False(placa.Pulsada);
        Assert.Equal(new Vector3(4f, 0f, 0f), puerta.transform.position);
    }
}
