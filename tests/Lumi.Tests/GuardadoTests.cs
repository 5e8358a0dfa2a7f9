using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The progress save (SistemaGuardado on its local JSON file), its migration and BorradorProgreso.</summary>
public class GuardadoTests
{
    string _archivo;

    void Nueva() => _archivo = Path.Combine(Prueba.Nueva(), "lumi_guardado.json");

    /// <summary>As after a restart of the game: the next read loads again from the same folder.</summary>
    static void Reiniciar() => SistemaGuardado.EstablecerProveedor(new AlmacenamientoJsonLocal());

    [Fact]
    public void ElProgresoSobreviveAlReinicioYBorrarloConservaLosAjustes()
    {
        Nueva();
        var borrador = Prueba.Con<BorradorProgreso>();
        EngineHost.Frame();
        SistemaGuardado.MarcarNivelCompletado("Nivel3");
        SistemaGuardado.MarcarLuciernaga("Nivel3");
        SistemaGuardado.Ajustes.idioma = 2;
        SistemaGuardado.GuardarAjustes();

        Reiniciar();
        Assert.True(SistemaGuardado.NivelCompletado("Nivel3"));
        Assert.True(SistemaGuardado.LuciernagaRecogida("Nivel3"));
        Assert.Equal(1, borrador.NivelesSuperados);

        borrador.BorrarProgreso();
        Reiniciar();
        Assert.Equal(0, borrador.NivelesSuperados);
        Assert.Equal(0, borrador.LuciernagasRecogidas);
        Assert.Equal(2, SistemaGuardado.Ajustes.idioma);

        // The main menu's new adventure goes through SistemaGuardado.BorrarProgreso.
        SistemaGuardado.MarcarNivelCompletado("Nivel5");
        SistemaGuardado.BorrarProgreso();
        Reiniciar();
        Assert.False(SistemaGuardado.NivelCompletado("Nivel5"));
        Assert.Equal(2, SistemaGuardado.Ajustes.idioma);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void UnGuardadoV0RenumeraSusClavesHastaV5YSeReescribe()
    {
        Nueva();
        File.WriteAllText(_archivo, "{\"version\":0,\"nivelesCompletados\":[\"Nivel2_GrayBox\",\"Nivel9_GrayBox\"]," +
            "\"luciernagasRecogidas\":[\"Nivel9_GrayBox_1\"],\"ajustes\":{\"idioma\":0}}");

        Assert.Equal(new[] { "Nivel2", "Nivel70" }, SistemaGuardado.Datos.nivelesCompletados);
        Assert.Equal(new[] { "Nivel70_1" }, SistemaGuardado.Datos.luciernagasRecogidas);
        Assert.Equal(0, SistemaGuardado.Ajustes.idioma);

        // The file is rewritten at version 5, so the next load does not migrate it again.
        var archivo = JsonUtility.FromJson<DatosPartida>(File.ReadAllText(_archivo));
        Assert.Equal(5, archivo.version);
        Assert.Equal(new[] { "Nivel2", "Nivel70" }, archivo.nivelesCompletados);
    }

    [Fact]
    public void UnGuardadoIlegibleEmpiezaDeCeroSinSobrescribirloYLoNuevoNoSeMigra()
    {
        Nueva();
        File.WriteAllText(_archivo, "{ no es json");

        Assert.Empty(SistemaGuardado.Datos.nivelesCompletados);
        Assert.Equal("{ no es json", File.ReadAllText(_archivo));

        // What is saved afterwards comes back as it was, not renumbered as an old format.
        SistemaGuardado.MarcarNivelCompletado("Nivel20");
        Reiniciar();
        Assert.True(SistemaGuardado.NivelCompletado("Nivel20"));
        Assert.False(SistemaGuardado.NivelCompletado("Nivel70"));
    }
}
