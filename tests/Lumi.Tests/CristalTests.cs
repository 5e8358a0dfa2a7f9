/*
 * Tests for crystals, the level solver and the button hints. A concentrated beam charges a
 * crystal, its ring arc tracks the charge, and lighting both crystals completes the level. An
 * ordered level puts every crystal back to sleep on a wrong pick. The level list shows exactly
 * three hints, and the hint row is replaced, not duplicated, when the language changes. A rotated
 * fixed crystal keeps its socket below it. Each test builds its scene with Prueba, then advances
 * time with EngineHost.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Crystals and the level puzzle; and the button hints of the level list.</summary>
public class CristalTests
{
    /// <summary>A crystal as a level scene holds it: its drawing, its light sensor and the Cristal.</summary>
    static Cristal NuevoCristal(float x, int orden)
    {
        var go = new GameObject("Cristal" + orden);
        // Each crystal sits on the x axis at the given x, so tests can aim at it by its screen
        // offset.
        go.transform.position = new Vector3(x, 0f, 0f);
        go.AddComponent<SpriteRenderer>();
        var sensor = go.AddComponent<LightSensitive>();
        // Far crystal (Nivel 2): only the concentrated beam reaches this threshold.
        sensor.intensidadMinima = 0.8f;
        var cristal = go.AddComponent<Cristal>();
        cristal.indiceOrden = orden;
        return cristal;
    }

    [Fact]
    public void ElHazConcentradoCargaElCristalSuAroLoSigueYElNivelSeCompleta()
    {
        Prueba.Nueva();
        Prueba.Camara();
        Prueba.Con<EntradaJoyCon>();
        Prueba.Con<HazDeLuz>();
        var resolutor = Prueba.Con<ResolutorNivel>();
        Cristal a = NuevoCristal(0f, 0);
        Cristal b = NuevoCristal(3f, 1);
        var sensorA = a.GetComponent<LightSensitive>();
        // The arc is the LineRenderer of the AnilloDeCarga found on A or its children.
        LineRenderer arco = a.GetComponentInChildren<AnilloDeCarga>().GetComponent<LineRenderer>();

        // The mouse on A (the screen centre): the wide beam stays below A's threshold.
        Mouse.current.position.SetValue(new Vector2(960f, 540f));
        EngineHost.Run(0.3f);
        Assert.Equal(0f, sensorA.Exposicion01);
        Assert.False(arco.enabled);

        // Right button: concentrated. A charges and its ring's arc follows the charge.
        Mouse.current.rightButton.SetPressed(true);
        EngineHost.Run(0.4f);
        float carga = sensorA.Exposicion01;
        // After 0.4 s of concentrated light, A is only part charged.
        Assert.InRange(carga, 0.1f, 0.9f);
        Assert.True(arco.enabled);
        // Expected points are 96 scaled by the charge, rounded up, plus one. For example, a charge
        // of 0.5 gives ceil(48) + 1 = 49, so a count from 46 to 49 passes.
        int puntos = Mathf.CeilToInt(96 * carga) + 1;
        Assert.InRange(arco.positionCount, puntos - 3, puntos);

        // One more second: A is fully active and its arc is hidden again. One crystal out of two
        // does not complete the level.
        EngineHost.Run(1f);
        Assert.Equal(EstadoCristal.Activo, a.Estado);
        Assert.False(arco.enabled);
        Assert.Equal(EstadoCristal.Dormido, b.Estado);
        Assert.False(resolutor.Completado);

        // B sits 3 units right: 3 × 108 pixels from the centre. Lighting it completes the level.
        Mouse.current.position.SetValue(new Vector2(960f + 324f, 540f));
        EngineHost.Run(1.5f);
        Assert.True(resolutor.Completado);
        Assert.Equal(EstadoCristal.Completado, a.Estado);
        Assert.Equal(EstadoCristal.Completado, b.Estado);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void UnNivelConOrdenApagaSusCristalesAlFallar()
    {
        Prueba.Nueva();
        var resolutor = Prueba.Con<ResolutorNivel>();
        // With requiereOrden set, crystals must be activated in indiceOrden order.
        resolutor.requiereOrden = true;
        int fallos = 0;
        resolutor.alFallarSecuencia.AddListener(() => fallos++);
        Cristal[] cristales = { NuevoCristal(-2f, 0), NuevoCristal(0f, 1), NuevoCristal(2f, 2) };
        EngineHost.Frame();

        // Activation is requested directly, without any light.
        resolutor.IntentarActivar(cristales[0]);
        Assert.Equal(EstadoCristal.Activo, cristales[0].Estado);

        // 1 is next; picking 2 puts every crystal back to sleep.
        resolutor.IntentarActivar(cristales[2]);
        Assert.Equal(1, fallos);
        Assert.All(cristales, c => Assert.Equal(EstadoCristal.Dormido, c.Estado));
        Assert.False(resolutor.Completado);
    }

    [Fact]
    public void LaListaDeNivelesMuestraSusTresPistasDeBotones()
    {
        Prueba.Nueva("SeleccionNiveles");
        ListaNivelesDemo.Mostrar();
        EngineHost.Frame();

        var textos = EngineHost.VisibleTexts();
        foreach (string clave in new[] { "pista_navegar", "pista_aceptar", "pista_volver" })
            Assert.Single(textos, Localizacion.T(clave));
        // The hint row sits under the list's canvas, with one child per button sprite.
        var fila = GameObject.Find("CanvasListaNiveles").transform.Find("PistasBotones");
        Assert.NotNull(fila.Find("BotonStick"));
        Assert.NotNull(fila.Find("BotonA"));
        Assert.NotNull(fila.Find("BotonB"));
    }

    [Fact]
    public void LasPistasSeRehacenEnSuSitioAlCambiarDeIdioma()
    {
        Prueba.Nueva("MenuPrincipal");
        var canvas = new GameObject("Canvas", typeof(Canvas)).transform;
        string[] sprites = { "BotonStick", "BotonA" };
        string[] claves = { "pista_navegar", "pista_aceptar" };
        // Language 0 is used first, so antes holds the hint's text in that language.
        SistemaGuardado.Ajustes.idioma = 0;
        UiPistasBotones.Construir(canvas, sprites, claves, 1.35f);
        string antes = Localizacion.T("pista_navegar");
        EngineHost.Frame();

        SistemaGuardado.Ajustes.idioma = 2;
        // Building again on the same canvas must replace the earlier row. The Single checks below
        // would fail on a duplicate.
        UiPistasBotones.Construir(canvas, sprites, claves, 1.35f);
        EngineHost.Frame();

        var textos = EngineHost.VisibleTexts();
        Assert.Single(textos, Localizacion.T("pista_navegar"));
        Assert.Single(textos, Localizacion.T("pista_aceptar"));
        // This relies on the hint text differing between languages 0 and 2.
        Assert.DoesNotContain(antes, textos);
    }

    [Fact]
    public void ElZocaloDeUnCristalFijoGiradoQuedaDebajo()
    {
        Prueba.Nueva();
        var go = new GameObject("Fijo");
        go.transform.position = new Vector3(2f, 1f, 0f);
        go.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
        go.AddComponent<CristalFijo>();

        // bajadaZocalo is 0.55 world units: straight below the crystal, turned or not.
        Vector3 zocalo = go.transform.Find("Zocalo").position;
        Assert.Equal(2f, zocalo.x, 3);
        // 1 − 0.55 = 0.45. Despite the 90° turn, x stays at 2, so the drop is in world space.
        Assert.Equal(0.45f, zocalo.y, 3);
    }
}
