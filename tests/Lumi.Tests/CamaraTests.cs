using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>Cámaras (SeguirCamara, CamaraVertical, ModoCine).</summary>
public class CamaraTests
{
    [Fact]
    public void LaCamaraAvanzaConLaLuzEnElBordeSinDejarAtrasALumi()
    {
        Prueba.Nueva("Nivel5");
        var cam = Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<HazDeLuz>();
        var lumi = new GameObject("Lumi").AddComponent<ComportamientoLumi>();
        // Un muro más alto que la pantalla en x = 2: Lumi no pasa de ahí.
        var muro = new GameObject("Muro");
        muro.transform.position = new Vector3(2f, 0f, 0f);
        var obstaculo = muro.AddComponent<Obstaculo>();
        obstaculo.forma = Obstaculo.Forma.Caja;
        obstaculo.tamano = new Vector2(1f, 20f);
        var seguir = cam.gameObject.AddComponent<SeguirCamara>();

        // La palanca a la derecha lleva la linterna al borde y la cámara se desplaza.
        InputSystemHost.ConnectGamepad().leftStick.SetValue(new Vector2(1f, 0f));
        EngineHost.Run(1f);
        float x1 = cam.transform.position.x;
        Assert.True(x1 > 1f, "cámara en " + x1);

        // Con Lumi atascada tras el muro, la cámara se para a holguraLumi de ella.
        EngineHost.Run(6f);
        float x2 = cam.transform.position.x;
        Assert.True(lumi.transform.position.x < 2f);
        Assert.Equal(lumi.transform.position.x + seguir.holguraLumi, x2, 1);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void F9EntraEnModoCineYAlSalirDevuelveCamaraYMarcadores()
    {
        Prueba.Nueva("Nivel5");
        var cam = Prueba.Camara();
        cam.orthographicSize = 5f;
        var seguir = cam.gameObject.AddComponent<SeguirCamara>();
        var lumi = new GameObject("Lumi");
        lumi.transform.position = new Vector3(4f, 2f, 0f);
        lumi.AddComponent<ComportamientoLumi>();
        var canvas = new GameObject("Marcador", typeof(Canvas)).GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        var cine = Prueba.Con<ModoCine>();
        Vector3 antes = cam.transform.position;

        EngineHost.PressKey("f9");
        EngineHost.Run(3f);
        Assert.True(cine.Activo);
        Assert.False(canvas.enabled);
        Assert.False(seguir.enabled);
        Assert.Equal(4.5f, cam.orthographicSize);
        // Sigue a Lumi; en vertical, a menos de la mitad.
        Assert.Equal(4f, cam.transform.position.x, 0);
        Assert.Equal(0.9f, cam.transform.position.y, 0);

        EngineHost.PressKey("f9");
        Assert.False(cine.Activo);
        Assert.True(canvas.enabled);
        Assert.True(seguir.enabled);
        Assert.Equal(5f, cam.orthographicSize);
        Assert.Equal(antes, cam.transform.position);
    }
}
