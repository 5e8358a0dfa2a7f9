/*
 * Checks the light beam and the light sensors by aiming the mouse at world points and running
 * frames. It covers the beam's focus and radius, and a LightRevealable fading in and out under it.
 * It also covers how permanent and temporary LightSensitive sensors keep or lose activation when
 * the light leaves.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>La linterna y los sensores de luz (HazDeLuz, LightSensitive, LightRevealable).</summary>
public class LuzTests
{
    // Cámara ortográfica de tamaño 5 en (0, 0): 108 píxeles por unidad desde el centro de la pantalla.
    static void ApuntarRaton(float x, float y) => Mouse.current.position.SetValue(new Vector2(960f + 108f * x, 540f + 108f * y));

    static LightSensitive Sensor(string nombre, float x, bool permanente)
    {
        var sensor = Prueba.Con<LightSensitive>(nombre);
        sensor.transform.position = new Vector3(x, 0f, 0f);
        sensor.permanente = permanente;
        // Half a second of light activates each sensor, well under the 1.5 seconds the second test
        // runs.
        sensor.tiempoActivacion = 0.5f;
        return sensor;
    }

    [Fact]
    public void ElHazSigueAlRatonYLaTelaranaSeVeSoloBajoLaLuz()
    {
        Prueba.Nueva();
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        var haz = Prueba.Con<HazDeLuz>();
        var goTela = new GameObject("Telarana");
        goTela.transform.position = new Vector3(3f, 1f, 0f);
        SpriteRenderer dibujo = goTela.AddComponent<SpriteRenderer>();
        var tela = goTela.AddComponent<LightRevealable>();

        ApuntarRaton(-2f, 0f);
        EngineHost.Run(0.5f);
        Assert.True(haz.Encendido);
        // Compared with ==, which accepts a squared distance under kEpsilon squared, so small
        // float error still matches.
        Assert.True(haz.PuntoFoco == new Vector2(-2f, 0f), "foco " + haz.PuntoFoco);
        Assert.Equal(1.8f, haz.RadioActual, 3);
        Assert.Equal(tela.alfaOculto, dibujo.color.a, 3);

        // La luz sobre la telaraña: se revela hacia su alfa visible.
        ApuntarRaton(3f, 1f);
        EngineHost.Run(1f);
        Assert.True(haz.PuntoFoco == new Vector2(3f, 1f), "foco " + haz.PuntoFoco);
        Assert.True(dibujo.color.a > 0.65f, "alfa " + dibujo.color.a);
        // Being revealed fades the web in without activating the LightSensitive on the same
        // object.
        Assert.False(goTela.GetComponent<LightSensitive>().Activado);

        // La luz se va: vuelve a esconderse.
        ApuntarRaton(-2f, 0f);
        EngineHost.Run(1f);
        Assert.True(dibujo.color.a < 0.06f, "alfa " + dibujo.color.a);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void SinLuzElSensorNoPermanenteSeApagaYElPermanenteSigue()
    {
        Prueba.Nueva();
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<HazDeLuz>();
        // Both sensors sit 0.5 units from the focus at the origin, inside the 1.8 radius the first
        // test measures, so both are lit together.
        LightSensitive fijo = Sensor("Fijo", -0.5f, true);
        LightSensitive pasajero = Sensor("Pasajero", 0.5f, false);
        int apagados = 0;
        pasajero.alDesactivar.AddListener(() => apagados++);

        ApuntarRaton(0f, 0f);
        EngineHost.Run(1.5f);
        Assert.True(fijo.Activado);
        Assert.True(pasajero.Activado);

        // At x = -7 both are out of the light: after half a second the temporary sensor turns off,
        // fires alDesactivar once and drops its exposure to zero, while the permanent one stays
        // on.
        ApuntarRaton(-7f, 0f);
        EngineHost.Run(0.5f);
        Assert.True(fijo.Activado);
        Assert.False(pasajero.Activado);
        Assert.Equal(1, apagados);
        Assert.Equal(0f, pasajero.Exposicion01);
    }
}
