using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What each test starts from: a fresh world in the given scene, an empty save folder read as the save, the game's build list.</summary>
static class Prueba
{
    public static readonly string[] Escenas = CrearEscenas();

    static string[] CrearEscenas()
    {
        var l = new List<string> { "MenuPrincipal" };
        for (int i = 1; i <= 70; i++) l.Add("Nivel" + i);
        l.Add("SeleccionNiveles");
        l.Add("Ajustes");
        return l.ToArray();
    }

    /// <summary>Resets the engine into scene <paramref name="escena"/> and returns the fresh save folder.</summary>
    public static string Nueva(string escena = "Nivel1")
    {
        EngineHost.SetBuildList(Escenas);
        EngineHost.Reset(escena);
        string carpeta = Path.Combine(Path.GetTempPath(), "lumi-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(carpeta);
        Application.persistentDataPath = carpeta;
        // As a new start of the game: the save is read again, from the new folder.
        SistemaGuardado.EstablecerProveedor(new AlmacenamientoJsonLocal());
        return carpeta;
    }

    /// <summary>The main orthographic camera at z -10, as every scene holds.</summary>
    public static Camera Camara()
    {
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.transform.position = new Vector3(0f, 0f, -10f);
        var cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        return cam;
    }

    public static T Con<T>(string nombre = null) where T : Component => new GameObject(nombre ?? typeof(T).Name).AddComponent<T>();

    public static KeyControl Tecla(string nombre) => Keyboard.current.GetKeyByName(nombre);
}
