// The start: a console program that plays the engine's part for the game's scripts. It registers the
// build list and what each scene holds, boots, then reads standard input a line at a time: a key name of
// Keyboard ("downArrow", "enter", "escape", "space", "f3"...) pressed for one frame, "wait S" (run S
// seconds), "screen" or "quit". After each line it prints the active scene and the visible texts. The save
// is kept under the user's local data folder, or in the folder given as the first argument.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        EngineHost.Reset();
        // Where the player keeps the save and PlayerPrefs between runs; a folder given as the first argument instead.
        Application.persistentDataPath = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lumi");
        var escenas = new List<string> { "MenuPrincipal" };
        for (int i = 1; i <= 70; i++) escenas.Add("Nivel" + i);
        escenas.Add("SeleccionNiveles");
        escenas.Add("Ajustes");
        EngineHost.SetBuildList(escenas.ToArray());
        foreach (string e in escenas) EngineHost.RegisterScene(e, Camara);
        EngineHost.RegisterScene("MenuPrincipal", () => { Camara(); Objeto<EntradaJoyCon>(); Objeto<HazDeLuz>(); Objeto<MenuPrincipal>(); });
        EngineHost.RegisterScene("Ajustes", () => { Camara(); Objeto<EntradaJoyCon>(); Objeto<AjustesMenu>(); });
        // What every level holds; the level's own layout (crystals, flowers, bugs) is not written.
        for (int i = 1; i <= 70; i++) EngineHost.RegisterScene("Nivel" + i, () => { Camara(); Objeto<EntradaJoyCon>(); Objeto<HazDeLuz>(); new GameObject("Lumi").AddComponent<ComportamientoLumi>(); Objeto<MenuPausa>(); Objeto<AyudaContextual>(); });

        EngineHost.Boot(typeof(MenuPrincipal).Assembly);
        EngineHost.Frame();
        Pantalla();
        string linea;
        while (!EngineHost.QuitRequested && (linea = Console.ReadLine()) != null)
        {
            linea = linea.Trim();
            if (linea.Length == 0) continue;
            if (linea == "quit") break;
            if (linea.StartsWith("wait "))
            {
                EngineHost.Run(float.Parse(linea.Substring(5), CultureInfo.InvariantCulture));
            }
            else if (linea != "screen" && !EngineHost.PressKey(linea))
            {
                Console.WriteLine("unknown key: " + linea);
            }
            Pantalla();
        }
        return 0;
    }

    /// <summary>The main orthographic camera that every scene holds, with URP's camera data.</summary>
    static void Camara()
    {
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.transform.position = new Vector3(0f, 0f, -10f);
        go.AddComponent<Camera>().orthographic = true;
        go.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>();
    }

    /// <summary>An object holding the game component of that name (placed by the editor in the real scene).</summary>
    static void Objeto<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    static void Pantalla()
    {
        Console.WriteLine("== " + EngineHost.ActiveSceneName + " ==");
        foreach (string t in EngineHost.VisibleTexts()) Console.WriteLine(t.Replace("\n", " / "));
    }
}
