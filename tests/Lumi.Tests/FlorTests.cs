using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// La flor hogar y el paso de nivel (FlorHogar, FlorHija, EspinoDeLaFlor, TransicionNivel,
/// CelebracionLuciernagas, CoreografiaFinal).
/// </summary>
public class FlorTests
{
    // Cámara ortográfica de tamaño 5 en (0, 0) a 16:9: 108 píxeles por unidad.
    static void ApuntarRaton(float x, float y) =>
        Mouse.current.position.SetValue(new Vector2(960f + x * 108f, 540f + y * 108f));

    [Fact]
    public void LumiAbreLaFlorHijaLlegaALaFlorHogarYSeCargaElNivelSiguiente()
    {
        Prueba.Nueva("Nivel1");
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<HazDeLuz>();
        var lumi = new GameObject("Lumi").AddComponent<ComportamientoLumi>();
        var hija = new GameObject("FlorHija").AddComponent<FlorHija>();
        hija.transform.position = new Vector3(-3f, 0f, 0f);
        var hogar = new GameObject("FlorHogar").AddComponent<FlorHogar>();
        hogar.transform.position = new Vector3(3f, 0f, 0f);
        Prueba.Con<TransicionNivel>();
        Prueba.Con<CelebracionLuciernagas>();
        SistemaGuardado.MarcarLuciernaga("Nivel1");

        // Con la flor hija aún cerrada, Lumi llega a la flor hogar y no pasa nada.
        ApuntarRaton(3f, 0f);
        EngineHost.Run(3f);
        Assert.True(Vector2.Distance(lumi.transform.position, hogar.transform.position) < 0.5f);
        Assert.False(hogar.NivelCompletado);

        // Junto a la flor hija un rato: se abre. De vuelta a casa, el nivel se completa.
        ApuntarRaton(-3f, 0f);
        EngineHost.Run(4f);
        Assert.True(hija.Abierta);
        ApuntarRaton(3f, 0f);
        EngineHost.Run(3f);
        Assert.True(hogar.NivelCompletado);
        Assert.True(lumi.EnCasa);
        Assert.True(SistemaGuardado.NivelCompletado("Nivel1"));
        // Una bailarina por la luciérnaga guardada del nivel.
        Assert.NotNull(GameObject.Find("Bailarina_00"));
        Assert.Null(GameObject.Find("Bailarina_01"));
        Assert.Equal("Nivel1", EngineHost.ActiveSceneName);

        // Tras la celebración y el fundido, el nivel siguiente de la lista.
        EngineHost.Run(3f);
        Assert.Equal("Nivel2", EngineHost.ActiveSceneName);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LaCoreografiaFinalSigueConUnCristalDestruido()
    {
        Prueba.Nueva("Nivel1");
        var camara = Prueba.Camara();
        Prueba.Con<ResolutorNivel>();
        new GameObject("A").AddComponent<Cristal>();
        var roto = new GameObject("B").AddComponent<Cristal>();
        var coreografia = Prueba.Con<CoreografiaFinal>();
        EngineHost.Frame();

        // Un cristal de la ruta ya no está: la cascada lo salta y el zoom llega igual.
        Object.Destroy(roto.gameObject);
        EngineHost.Frame();
        coreografia.Lanzar();
        EngineHost.Run(2.5f);
        Assert.Empty(EngineHost.Exceptions);
        Assert.True(camara.orthographicSize < 4.9f);
    }

    [Fact]
    public void UnEspinoVivoApagaLaFlorYLaUltimaEscenaVuelveALaCero()
    {
        Prueba.Nueva("Nivel70");
        // Una lista de escenas que acaba en el Nivel70.
        EngineHost.SetBuildList(Prueba.Escenas.Take(71).ToArray());
        Prueba.Camara();
        var lumi = new GameObject("Lumi").AddComponent<ComportamientoLumi>();
        var hogar = Prueba.Con<FlorHogar>();
        var espino = Prueba.Con<EspinoDeLaFlor>();
        Prueba.Con<TransicionNivel>();

        // Lumi encima de la flor, pero el espino sigue en pie.
        EngineHost.Run(0.5f);
        Assert.False(hogar.NivelCompletado);

        Object.Destroy(espino.gameObject);
        EngineHost.Run(0.5f);
        Assert.True(hogar.NivelCompletado);
        EngineHost.Run(3f);
        Assert.Equal("MenuPrincipal", EngineHost.ActiveSceneName);
    }
}
