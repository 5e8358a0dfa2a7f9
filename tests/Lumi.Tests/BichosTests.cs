using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Bichos y jefes (BichoEstorbo, lanzadores, CombateDeJefe, CorazaDeJefe, ZonaSusto, ZarzaArdiente).</summary>
public class BichosTests
{
    /// <summary>La escena de un claro: cámara, entrada, linterna sobre Lumi (en el centro) y la transición.</summary>
    static ComportamientoLumi Claro(Vector2 lumi)
    {
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<HazDeLuz>();
        Prueba.Con<TransicionNivel>();
        var go = new GameObject("Lumi");
        go.transform.position = lumi;
        Mouse.current.position.SetValue(new Vector2(960f + lumi.x * 108f, 540f + lumi.y * 108f));
        return go.AddComponent<ComportamientoLumi>();
    }

    /// <summary>Un prefab: bajo un contenedor inactivo, fuera de la escena viva, como un asset.</summary>
    static GameObject Molde(string nombre, params System.Type[] componentes)
    {
        var almacen = new GameObject("Prefabs");
        almacen.SetActive(false);
        var go = new GameObject(nombre, componentes);
        go.transform.SetParent(almacen.transform, false);
        return go;
    }

    [Fact]
    public void UnBichoQueRozaALumiRecargaElNivel()
    {
        Prueba.Nueva("Nivel1");
        int cargas = 0;
        EngineHost.RegisterScene("Nivel1", () => cargas++);
        var lumi = Claro(Vector2.zero);
        // Vaivén de 3 u a la izquierda de Lumi: su extremo derecho pasa por ella.
        var bicho = Prueba.Con<BichoEstorbo>("Bicho");
        bicho.transform.position = new Vector3(-1.5f, 0f, 0f);
        bicho.recorrido = new Vector2(3f, 0f);

        EngineHost.Run(0.5f);
        Assert.Equal(0, cargas);
        Assert.True(bicho.transform.position.x < -0.5f);

        EngineHost.Run(1.5f);
        Assert.Equal(1, cargas);
        Assert.True(lumi == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ElBichoDeRondaMiraHaciaDondeVa()
    {
        Prueba.Nueva("Nivel1");
        var bicho = new GameObject("Bicho", typeof(SpriteRenderer)).AddComponent<BichoEstorbo>();
        bicho.movimiento = BichoEstorbo.Movimiento.Ronda;
        var sprite = bicho.GetComponent<SpriteRenderer>();

        // A 1,2 rad/s, de 1,5 a 2,5 s la vuelta va de arriba a la izquierda: x baja y mira a la izquierda.
        EngineHost.Run(1.5f);
        for (int i = 0; i < 60; i++)
        {
            float x = bicho.transform.position.x;
            EngineHost.Frame();
            Assert.True(bicho.transform.position.x < x);
            Assert.True(sprite.flipX);
        }
    }

    [Fact]
    public void ElJefeClavaLaCamaraPierdeLaCorazaBajoElRayoYArdeConLosDestellos()
    {
        Prueba.Nueva("Nivel58");
        var camara = Prueba.Camara().gameObject.AddComponent<SeguirCamara>();
        Claro(new Vector2(-6f, 3f));
        var go = new GameObject("Jefe");
        go.transform.position = new Vector3(3f, 0f, 0f);
        var jefe = go.AddComponent<BichoEstorbo>();
        jefe.movimiento = BichoEstorbo.Movimiento.Quieto;
        jefe.despiertaConElRayo = true;
        // Tres golpes, el último círculo de coraza: se rompe al quedarle dos.
        jefe.golpesDeDestello = 3; jefe.puntosDeCoraza = 1;
        var coraza = go.AddComponent<CorazaDeJefe>();
        go.AddComponent<CombateDeJefe>().posicionCamara = new Vector2(2f, 0f);
        var rayo = Prueba.Con<RayoDeCristal>("Rayo");
        rayo.emitirSiempre = true; rayo.giraConElViento = false; rayo.enabled = false;
        rayo.transform.position = new Vector3(-3f, 0f, 0f);
        EngineHost.Run(0.2f);
        Assert.True(jefe.Dormido);
        Assert.False(camara.EstaFija);

        // Fase 1: el primer toque del rayo solo lo despierta, y el combate clava la cámara.
        rayo.enabled = true;
        EngineHost.Run(2f / 60f);
        Assert.False(jefe.Dormido);
        Assert.Equal(3, jefe.GolpesRestantes);
        Assert.True(camara.EstaFija);
        // Con la coraza, el destello no lo alcanza; el rayo lo desgasta un golpe por segundo.
        jefe.RecibirDestello();
        Assert.Equal(3, jefe.GolpesRestantes);
        float velocidad = jefe.velocidad;
        EngineHost.Run(1.1f);

        // Fase 2: sin coraza, más rápido; el rayo ya no le quita nada.
        Assert.True(coraza.Rota);
        Assert.Equal(2, jefe.GolpesRestantes);
        Assert.Equal(velocidad * coraza.aceleracion, jefe.velocidad, 4);
        EngineHost.Run(2f);
        Assert.Equal(2, jefe.GolpesRestantes);
        // Fase 3: dos destellos lo hacen arder y la cámara se suelta.
        jefe.RecibirDestello();
        jefe.RecibirDestello();
        EngineHost.Frame();
        Assert.True(jefe.Ardiendo);
        Assert.False(camara.EstaFija);
        EngineHost.Run(0.7f);
        Assert.True(jefe == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LaZarzaAsustaALumiHastaQueElHazConcentradoLaQuema()
    {
        // Nivel 14: el primero en que las zarzas arden.
        Prueba.Nueva("Nivel14");
        var lumi = Claro(new Vector2(-3f, 0f));
        lumi.esquivarObstaculos = false;
        var zarza = Prueba.Con<ZonaSusto>("Zarza");
        Mouse.current.position.SetValue(new Vector2(960f + 2f * 108f, 540f));

        // Lumi va recta hacia la luz: la zarza la asusta y la hace retroceder.
        float maxX = float.MinValue;
        for (int i = 0; i < 120; i++) { EngineHost.Frame(); maxX = Mathf.Max(maxX, lumi.transform.position.x); }
        Assert.InRange(maxX, -0.7f, -0.45f);

        // El haz concentrado (1,3 de luz) la consume en 3 a 6 s de luz; tras las cenizas, ya no asusta.
        Mouse.current.position.SetValue(new Vector2(960f, 540f));
        Mouse.current.rightButton.SetPressed(true);
        EngineHost.Run(2f);
        Assert.True(zarza.enabled);
        EngineHost.Run(6f);
        Assert.True(zarza == null);

        Mouse.current.rightButton.SetPressed(false);
        Mouse.current.position.SetValue(new Vector2(960f + 2f * 108f, 540f));
        EngineHost.Run(2f);
        Assert.True(lumi.transform.position.x > 1.5f, "Lumi en " + lumi.transform.position);
    }

    [Fact]
    public void LaReinaDespiertaYSueltaUnaAluaQuePersigueALumi()
    {
        Prueba.Nueva("Nivel55");
        Claro(Vector2.zero);
        var reina = Prueba.Con<BichoEstorbo>("Reina");
        reina.transform.position = new Vector3(5f, 0f, 0f);
        reina.movimiento = BichoEstorbo.Movimiento.Quieto;
        reina.despiertaConLumiCerca = true; reina.distanciaDespertar = 4f;
        var lanzador = reina.gameObject.AddComponent<LanzadorDeAluas>();
        lanzador.prefabAlua = Molde("Bicho_Alua_Persecucion", typeof(BichoEstorbo));
        lanzador.cadencia = 2f; lanzador.maximoVivas = 1; lanzador.escalaAlua = 1f;

        // Dormida (Lumi a 5 u) no suelta nada; a 3,5 u de Lumi despierta y cuenta la cadencia.
        EngineHost.Run(3f);
        Assert.True(reina.Dormido);
        reina.transform.position = new Vector3(3.5f, 0f, 0f);
        EngineHost.Run(1.9f);
        Assert.False(reina.Dormido);
        Assert.Null(GameObject.Find("Alua"));
        EngineHost.Run(0.2f);
        var alua = GameObject.Find("Alua").GetComponent<BichoEstorbo>();
        Assert.Equal(BichoEstorbo.Movimiento.Persecucion, alua.movimiento);

        // Una sola viva a la vez, y se le echa encima a Lumi (sale de la boca, a 4,4 u de ella).
        EngineHost.Run(2.2f);
        Assert.Single(BichoEstorbo.Instancias, b => b.name == "Alua");
        Assert.InRange(alua.transform.position.x, 0.3f, 1.5f);
    }
}
