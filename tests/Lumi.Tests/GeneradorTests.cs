using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The level generator's data and the ant cave: galleries, their signed distance, the seeded walls.</summary>
public class GeneradorTests
{
    /// <summary>A cave as the editor holds it: the cave and its galleries hung below it.</summary>
    static CuevaProcedural Cueva(int semilla)
    {
        var cueva = Prueba.Con<CuevaProcedural>("Cueva");
        cueva.semilla = semilla;
        Galeria(cueva, "Arena", new Vector3(10f, 2f, 0f), new Vector2(0f, 0f), new Vector2(4f, 0f), new Vector2(8f, 0f));
        var roca = Galeria(cueva, "Roca", new Vector3(30f, 2f, 0f), new Vector2(0f, 0f));
        roca.suelo = GaleriaProcedural.Suelo.Roca;
        roca.camaras.Add(new GaleriaProcedural.Camara { centro = new Vector2(0f, 3f), radio = 1f });
        Galeria(cueva, "Tapiada", new Vector3(50f, 2f, 0f), Vector2.zero).gameObject.SetActive(false);
        return cueva;
    }

    static GaleriaProcedural Galeria(CuevaProcedural cueva, string nombre, Vector3 donde, params Vector2[] nodos)
    {
        var g = new GameObject(nombre).AddComponent<GaleriaProcedural>();
        g.transform.SetParent(cueva.transform, false);
        g.transform.position = donde;
        foreach (Vector2 n in nodos) g.nodos.Add(new GaleriaProcedural.Nodo { posicion = n });
        return g;
    }

    [Fact]
    public void LaCuevaSaleIgualDeLaMismaSemillaYLaHormigaAndaPorElSueloDeSuGaleria()
    {
        Prueba.Nueva("Nivel55");
        Prueba.Camara();
        CuevaProcedural cueva = Cueva(54);
        List<GaleriaProcedural> galerias = cueva.Galerias();
        Assert.Equal(new[] { "Arena", "Roca" }, galerias.ConvertAll(g => g.name));
        GaleriaProcedural arena = galerias[0];

        // The sand gallery: a straight tunnel 8 long, 3.4 wide, from (10, 2) to (18, 2).
        Assert.Equal(8f, arena.Largo, 3);
        arena.PuntoEn(4f, out Vector2 centro, out Vector2 tangente, out float ancho);
        Assert.Equal(14f, centro.x, 3);
        Assert.Equal(Vector2.right, tangente);
        Assert.Equal(3.4f, ancho, 4);
        Assert.Equal(-1.7f, cueva.SdfLiso(new Vector2(14f, 2f), galerias, out float dArena, out float dRoca), 3);
        Assert.Equal(-1.7f, dArena, 3);
        Assert.Equal(16f - 1.7f, dRoca, 3);
        // The one-node rock gallery is a round of its default width, and its chamber widens it above.
        Assert.Equal(-1.7f, cueva.SdfLiso(new Vector2(30f, 2f), galerias, out _, out _), 3);
        Assert.Equal(-1f, cueva.SdfLiso(new Vector2(30f, 5f), galerias, out _, out _), 3);

        // The walls' roughness comes from the seed alone: the same seed, the same cave.
        CuevaProcedural gemela = Cueva(54), otra = Cueva(55);
        bool difiere = false;
        for (float x = 8f; x < 20f; x += 0.7f)
        {
            var p = new Vector2(x, 3.1f);
            Assert.Equal(cueva.Sdf(p, galerias), gemela.Sdf(p, gemela.Galerias()));
            Assert.InRange(cueva.RuidoBorde(p), -cueva.rugosidad, cueva.rugosidad);
            difiere |= cueva.RuidoBorde(p) != otra.RuidoBorde(p);
        }
        Assert.True(difiere);

        // An ant that patrols the middle of the sand gallery walks on its floor.
        var hormiga = Prueba.Con<BichoEstorbo>("Hormiga");
        hormiga.movimiento = BichoEstorbo.Movimiento.Galeria;
        hormiga.galeria = arena;
        hormiga.desde = hormiga.hasta = 0.5f;
        EngineHost.Run(0.5f);
        Assert.InRange(hormiga.transform.position.x, 14f, 14.06f);
        Assert.Equal(2f - (1.7f - hormiga.holguraPared), hormiga.transform.position.y, 3);

        // The hedge of the generated glade: rocks draw over the other materials unless set by hand.
        var seto = Prueba.Con<SetoProcedural>();
        seto.material = SetoProcedural.Material.Rocas;
        Assert.Equal(7, seto.OrdenDibujoEfectivo);
        seto.material = SetoProcedural.Material.Arena;
        Assert.Equal(6, seto.OrdenDibujoEfectivo);
        seto.ordenDibujo = 3;
        Assert.Equal(3, seto.OrdenDibujoEfectivo);
        Assert.Empty(EngineHost.Exceptions);
    }
}
