using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Lumi sigue la luz rodeando obstáculos (ComportamientoLumi, RejillaNavegacion, Obstaculo,
/// DepuracionNavegacion).
/// </summary>
public class NavegacionTests
{
    // Cámara ortográfica de tamaño 5 en (0, 0) a 16:9: la pantalla va de -8.89 a 8.89 en x.
    private const float SemiAnchoPantalla = 5f * 1920f / 1080f;

    // La escena del nivel: cámara, entrada, linterna, Lumi en (-5, 0) y un muro de Obstaculo en x = 0.
    private static (ComportamientoLumi lumi, Obstaculo muro) Escena(Vector2 tamanoMuro)
    {
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<HazDeLuz>();

        var goLumi = new GameObject("Lumi");
        goLumi.transform.position = new Vector3(-5f, 0f, 0f);
        var lumi = goLumi.AddComponent<ComportamientoLumi>();

        var goMuro = new GameObject("Muro");
        var muro = goMuro.AddComponent<Obstaculo>();
        muro.forma = Obstaculo.Forma.Caja;
        muro.tamano = tamanoMuro;
        return (lumi, muro);
    }

    // El ratón apunta la linterna: el foco va al punto de mundo bajo él.
    private static void ApuntarRaton(Vector2 mundo)
    {
        float sx = (mundo.x / SemiAnchoPantalla + 1f) * 0.5f * 1920f;
        float sy = (mundo.y / 5f + 1f) * 0.5f * 1080f;
        Mouse.current.position.SetValue(new Vector2(sx, sy));
    }

    [Fact]
    public void LumiRodeaElMuroHastaElFocoSinEntrarEnEl()
    {
        Prueba.Nueva();
        var (lumi, muro) = Escena(new Vector2(1f, 5f));
        var foco = new Vector2(5f, 0f);
        ApuntarRaton(foco);

        for (int i = 0; i < 60 * 12; i++)
        {
            EngineHost.Frame();
            Assert.False(muro.Bloquea(lumi.transform.position), "Lumi dentro del muro en " + lumi.transform.position);
        }

        Assert.Equal(foco.x, HazDeLuz.Instancia.PuntoFoco.x, 1);
        Assert.True(Vector2.Distance(lumi.transform.position, foco) < 0.3f, "Lumi en " + lumi.transform.position);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ConElPasoCerradoNoHayRutaYLumiSeQueda()
    {
        Prueba.Nueva();
        // Muro más alto que la pantalla: no hay forma de rodearlo.
        var (lumi, _) = Escena(new Vector2(1f, 20f));
        ApuntarRaton(new Vector2(5f, 0f));

        EngineHost.Run(2f);

        Assert.Equal(0, lumi.IntentoRuta);
        Assert.Null(lumi.RutaActual);
        Assert.Equal(new Vector3(-5f, 0f, 0f), lumi.transform.position);
    }

    [Fact]
    public void F3MuestraLaRejillaDeLumi()
    {
        Prueba.Nueva();
        ComportamientoLumi lumi = null;
        // Una escena propia de esta prueba, que arranca con los ganchos de inicio del juego (el oyente de F3).
        EngineHost.SetBuildList("PruebaNavegacion");
        EngineHost.RegisterScene("PruebaNavegacion", () => { lumi = Escena(new Vector2(1f, 5f)).lumi; });
        EngineHost.Boot(typeof(ComportamientoLumi).Assembly);
        ApuntarRaton(new Vector2(5f, 0f));
        EngineHost.Run(0.5f);
        Assert.Null(UnityEngine.Object.FindFirstObjectByType<DepuracionNavegacion>());

        EngineHost.PressKey("f3");
        EngineHost.Run(0.2f);

        try
        {
            var depuracion = UnityEngine.Object.FindFirstObjectByType<DepuracionNavegacion>();
            Assert.NotNull(depuracion);
            // Un cuadrado (4 vértices) por celda roja o naranja de la rejilla que usa Lumi.
            var r = lumi.RejillaActual;
            int celdas = 0;
            for (int fila = 0; fila < r.Filas; fila++)
            for (int col = 0; col < r.Columnas; col++)
                if (r.Bloqueada(col, fila) || r.EnBorde(col, fila)) celdas++;
            Assert.True(celdas > 0);
            var malla = depuracion.GetComponentsInChildren<MeshFilter>().Single(m => m.name == "Celdas").mesh;
            Assert.Equal(4 * celdas, malla.vertices.Length);
            // La ruta dibujada: Lumi y cada punto de paso.
            var linea = depuracion.GetComponentsInChildren<LineRenderer>().Single(l => l.name == "Ruta");
            Assert.Equal(lumi.RutaActual.Count + 1, linea.positionCount);
        }
        finally
        {
            DepuracionNavegacion.Activa = false;
        }
    }
}
