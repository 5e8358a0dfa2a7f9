using System;
using UnityEngine;
using Xunit;

/// <summary>Two Joy-Cons on PC, fed with input reports the way the device sends them, drive
/// EntradaJoyCon; with no pair it falls back to the keyboard.</summary>
public class JoyConTests : IDisposable
{
    readonly JoyConPC.Mando _izq;
    readonly JoyConPC.Mando _der;
    readonly EntradaJoyCon _entrada;

    public JoyConTests()
    {
        Prueba.Nueva();
        _entrada = Prueba.Con<EntradaJoyCon>();
        _izq = new JoyConPC.Mando(true);
        _der = new JoyConPC.Mando(false);
        JoyConPC.Colocar(_izq, _der);
    }

    public void Dispose()
    {
        JoyConPC.Colocar(null, null);
        EngineHost.Reset();
    }

    /// <summary>Report 0x30: buttons of the right (byte 3) and left (byte 5) Joy-Con, and three
    /// IMU samples from byte 13, each with the same gyro (raw y, z).</summary>
    static byte[] Informe(byte derecho = 0, byte izquierdo = 0, short giroY = 0, short giroZ = 0)
    {
        var informe = new byte[49];
        informe[0] = 0x30;
        informe[3] = derecho;
        informe[5] = izquierdo;
        for (int muestra = 0; muestra < 3; muestra++)
        {
            int giro = 13 + muestra * 12 + 6;
            informe[giro + 2] = (byte)giroY;
            informe[giro + 3] = (byte)(giroY >> 8);
            informe[giro + 4] = (byte)giroZ;
            informe[giro + 5] = (byte)(giroZ >> 8);
        }
        return informe;
    }

    void Frames(int n, byte[] izquierdo, byte[] derecho)
    {
        for (int i = 0; i < n; i++)
        {
            _izq.Recibir(izquierdo);
            _der.Recibir(derecho);
            EngineHost.Frame();
        }
    }

    [Fact]
    public void ZLDelIzquierdoConcentraLaLuz()
    {
        Frames(30, Informe(izquierdo: 0x80), Informe());

        Assert.True(JoyConPC.ParListo);
        Assert.True(_entrada.HazActivo);
        Assert.True(_entrada.Concentracion > 0.9f);
    }

    [Fact]
    public void LAlternaElSeguimientoUnaVezPorPulsacion()
    {
        Frames(5, Informe(izquierdo: 0x40), Informe());
        Assert.False(_entrada.SigueLinterna);

        Frames(2, Informe(), Informe());
        Frames(3, Informe(izquierdo: 0x40), Informe());
        Assert.True(_entrada.SigueLinterna);
    }

    [Fact]
    public void InclinarElIzquierdoApuntaLaLuz()
    {
        // 600 deg/s of yaw (the left controller's z axis is reversed) over the report's three
        // 5 ms samples is 9 degrees, half of the 18-degree range; then the controller is still.
        Frames(1, Informe(giroZ: -8571), Informe());
        Frames(5, Informe(), Informe());

        Assert.Equal(9f, _izq.Guinada, 2);
        Assert.Equal(0.5f, _entrada.ApuntadoNormalizado.x, 2);
        Assert.Equal(0f, _entrada.ApuntadoNormalizado.y, 3);
    }

    [Fact]
    public void UnGiroRapidoDelDerechoLanzaUnPuff()
    {
        int puffs = 0;
        _entrada.AlPuff += _ => puffs++;

        // 4000 raw is 280 deg/s, above the 240 deg/s swing threshold, held for 10 frames.
        Frames(10, Informe(), Informe(giroZ: 4000));

        Assert.Equal(1, puffs);
        Assert.True(_entrada.SustainActivo);
        Assert.Equal(1f, _entrada.Brisa);
    }

    [Fact]
    public void ArribaRecentraElIzquierdo()
    {
        Frames(1, Informe(giroZ: -8571), Informe());
        Frames(1, Informe(izquierdo: 0x02), Informe());
        Frames(1, Informe(), Informe());

        Assert.Equal(0f, _izq.Guinada);
        Assert.Equal(0f, _entrada.ApuntadoNormalizado.x);
    }

    [Fact]
    public void SinParMandaElTeclado()
    {
        JoyConPC.Colocar(null, null);
        int puffs = 0;
        _entrada.AlPuff += _ => puffs++;

        EngineHost.PressKey("space");
        EngineHost.PressKey("f");

        Assert.False(JoyConPC.ParListo);
        Assert.Equal(1, puffs);
        Assert.False(_entrada.SigueLinterna);
        Assert.Empty(EngineHost.Exceptions);
    }
}
