using UnityEngine;
using Xunit;

/// <summary>
/// Viento, niebla, hojas y telarañas (SistemaViento, HojaViento, CogibleConViento, CirculoNiebla,
/// CampoNiebla, Destructible, CorrienteAmbiental, GiroPorViento, EspejoDeRocio).
/// </summary>
public class VientoTests
{
    // La escena de viento: cámara, entrada y el sistema de viento, cuyo cursor arranca en (0, 0).
    static void Escena()
    {
        Prueba.Nueva();
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<SistemaViento>();
    }

    static T En<T>(string nombre, float x, float y) where T : Component
    {
        var c = Prueba.Con<T>(nombre);
        c.transform.position = new Vector3(x, y, 0f);
        return c;
    }

    [Fact]
    public void LaRafagaAclaraLaNieblaRompeLaTelaranaYLanzaLaHoja()
    {
        Escena();
        var campo = Prueba.Con<CampoNiebla>("Niebla");
        var niebla = new GameObject("Circulo").AddComponent<CirculoNiebla>();
        niebla.transform.SetParent(campo.transform, false);
        niebla.transform.position = new Vector3(-1f, 0f, 0f);
        var tela = En<Destructible>("Telarana", 1f, 0f);
        var hoja = En<HojaViento>("Hoja", 0f, 2f);
        // Lejos del cursor, a esta hoja solo la lleva la corriente del lugar.
        var lejana = En<HojaViento>("HojaLejana", 6f, -3f);
        Prueba.Con<CorrienteAmbiental>();
        EngineHost.Frame();
        Assert.True(CampoNiebla.PuntoBloqueado(new Vector2(-1f, 0f)));
        Assert.True(Destructible.PuntoBloqueado(new Vector2(1f, 0f)));

        // Espacio: una ráfaga sobre el cursor de viento.
        EngineHost.PressKey("space");
        Assert.Equal(0.3f, niebla.Densidad, 3);
        Assert.False(CampoNiebla.PuntoBloqueado(new Vector2(-1f, 0f)));
        Assert.True(tela.Rota);
        Assert.False(Destructible.PuntoBloqueado(new Vector2(1f, 0f)));
        Assert.True(hoja.GetComponent<Rigidbody2D>().linearVelocity.y > 4f);
        EngineHost.Run(0.5f);
        Assert.True(tela == null);
        Assert.True(lejana.transform.position.x > 6.02f && lejana.transform.position.y > -3f);

        // Mayúsculas: viento mantenido, drena lo que queda.
        Prueba.Tecla("leftShift").SetPressed(true);
        EngineHost.Run(0.3f);
        Prueba.Tecla("leftShift").SetPressed(false);
        EngineHost.Frame();
        Assert.Equal(0f, niebla.Densidad);

        // Sin viento, la niebla espera su retardo y vuelve a formarse.
        EngineHost.Run(1.3f);
        Assert.Equal(0f, niebla.Densidad);
        EngineHost.Run(1f);
        Assert.InRange(niebla.Densidad, 0.05f, 0.2f);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ElRemolinoGiraElEspejoYElAgarreLlevaLaPiedraHastaElSuelo()
    {
        Escena();
        var piedra = En<CogibleConViento>("Piedra", 0.5f, 0f);
        var cuerpo = piedra.GetComponent<Rigidbody2D>();
        cuerpo.gravityScale = 0f;
        var espejo = En<EspejoDeRocio>("Espejo", 0f, 1.5f);
        // Un cristal dormido con giro "solo despierto": el remolino no lo mueve.
        var goCristal = new GameObject("Lente");
        goCristal.transform.position = new Vector3(0f, -1.5f, 0f);
        var sensor = goCristal.AddComponent<LightSensitive>();
        goCristal.AddComponent<Cristal>();
        goCristal.AddComponent<GiroPorViento>().soloDespierto = true;

        // Ctrl: brisa y agarre sobre el cursor (0, 0).
        Prueba.Tecla("leftCtrl").SetPressed(true);
        EngineHost.Run(1f);
        Assert.True(piedra.Cogido);
        Assert.True(Vector2.Distance(cuerpo.position, Vector2.zero) < 0.01f);
        Assert.Equal(12f, espejo.transform.eulerAngles.z, 0);
        Assert.Equal(0f, goCristal.transform.eulerAngles.z);

        // Flecha derecha: el cursor se va y la piedra lo sigue; el espejo queda fuera de alcance y se frena.
        Prueba.Tecla("rightArrow").SetPressed(true);
        EngineHost.Run(0.5f);
        Prueba.Tecla("rightArrow").SetPressed(false);
        EngineHost.Run(0.3f);
        float x = SistemaViento.Instancia.PosicionViento.x;
        Assert.InRange(x, 2.5f, 3.5f);
        Assert.True(Vector2.Distance(cuerpo.position, new Vector2(x, 0f)) < 0.05f);
        float giro = espejo.transform.eulerAngles.z;
        EngineHost.Run(0.5f);
        Assert.Equal(giro, espejo.transform.eulerAngles.z);

        // Se suelta: cae con su gravedad de caída y se posa a 0.9 del borde inferior del encuadre.
        Prueba.Tecla("leftCtrl").SetPressed(false);
        EngineHost.Run(2f);
        Assert.False(piedra.Cayendo);
        Assert.Equal(-4.1f, cuerpo.position.y, 2);
        Assert.Equal(0f, cuerpo.gravityScale);
    }

    [Fact]
    public void LaCorrienteEmpujaIgualACualquierRitmoDeImagen()
    {
        // Sin vaivén, la corriente da 0,6 u/s² a la derecha: en un segundo, 0,6 u/s, también a 240 imágenes por segundo.
        Escena();
        var hoja = En<HojaViento>("Hoja", 0f, 0f);
        Prueba.Con<CorrienteAmbiental>().vaiven = 0f;
        EngineHost.Run(1f, 1f / 240f);
        Assert.Equal(0.6f, hoja.GetComponent<Rigidbody2D>().linearVelocity.x, 1);
    }
}
