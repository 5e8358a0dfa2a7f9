using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>El poder del destello (FlorRoja, DestelloDeLumi, GotaDeLuz, TaponRompible, DerrumbeDeMuro).</summary>
public class DestelloTests
{
    static TaponRompible Tapon(string nombre, float x, bool conDestello)
    {
        var go = new GameObject(nombre);
        go.transform.position = new Vector3(x, 0f, 0f);
        var tapon = go.AddComponent<TaponRompible>();
        tapon.seRompeConDestello = conDestello;
        var caja = go.GetComponent<Obstaculo>();
        caja.forma = Obstaculo.Forma.Caja;
        caja.tamano = new Vector2(1f, 2f);
        return tapon;
    }

    [Fact]
    public void LaFlorRojaCargaElDestelloQueRompeElTaponYRebrota()
    {
        Prueba.Nueva();
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        var lumi = Prueba.Con<ComportamientoLumi>("Lumi");
        var flor = Prueba.Con<FlorRoja>();
        flor.transform.position = new Vector3(0.5f, 0f, 0f);
        TaponRompible tapon = Tapon("Tapon", 2.5f, true);
        TaponRompible roca = Tapon("Roca", -2.5f, false);

        // Lumi toca la flor: se gasta y Lumi lleva el destello.
        EngineHost.Frame();
        var destello = lumi.GetComponent<DestelloDeLumi>();
        Assert.True(destello.Cargado);
        Assert.True(flor.Gastada);

        // E: la onda alcanza los dos tapones; el rompible revienta en piedras, el otro solo tiembla.
        EngineHost.PressKey("e");
        EngineHost.Run(0.5f);
        Assert.False(destello.Cargado);
        Assert.True(tapon == null);
        Assert.False(Obstaculo.PuntoBloqueado(new Vector2(2.5f, 0f)));
        Assert.NotNull(GameObject.Find("Piedras_derrumbe"));
        Assert.False(roca.Roto);
        Assert.True(Obstaculo.PuntoBloqueado(new Vector2(-2.5f, 0f)));
        EngineHost.Run(2f);
        Assert.Null(GameObject.Find("Piedras_derrumbe"));
        Assert.False(destello.Cargado);

        // A los cinco segundos de gastarse, la flor rebrota y Lumi, que sigue al lado, se recarga.
        EngineHost.Run(2.6f);
        Assert.True(destello.Cargado);
        Assert.True(flor.Gastada);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LaGotaSoloEstallaFormadaYReabreLaSecuencia()
    {
        Prueba.Nueva();
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<HazDeLuz>();
        var resolutor = Prueba.Con<ResolutorNivel>();
        var goCristal = new GameObject("Cristal");
        goCristal.transform.position = new Vector3(-6f, 0f, 0f);
        var sensor = goCristal.AddComponent<LightSensitive>();
        var cristal = goCristal.AddComponent<Cristal>();
        var gota = Prueba.Con<GotaDeLuz>();
        var luzGota = gota.transform.Find("Cuerpo/LuzGota").GetComponent<UnityEngine.Rendering.Universal.Light2D>();
        EngineHost.Frame();
        resolutor.IntentarActivar(cristal);
        Assert.True(resolutor.Completado);

        // El haz concentrado sobre la gota aún sin aparecer no la carga.
        Mouse.current.position.SetValue(new Vector2(960f, 540f));
        Mouse.current.rightButton.SetPressed(true);
        EngineHost.Run(2f);
        Assert.Equal(0f, gota.GetComponent<LightSensitive>().Exposicion01);

        // Aparece, crece, se carga bajo el haz, late y estalla: el cristal vuelve a dormir.
        gota.Aparecer();
        EngineHost.Run(2.5f);
        Assert.True(resolutor.Completado);
        EngineHost.Run(1f);
        Assert.Equal(EstadoCristal.Dormido, cristal.Estado);
        Assert.False(resolutor.Completado);
        EngineHost.Run(1.2f);
        Assert.Equal(0f, luzGota.intensity);
        Assert.Equal(0f, gota.GetComponent<LightSensitive>().Exposicion01);
    }
}
