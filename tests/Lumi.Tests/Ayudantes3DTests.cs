using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The 3D helpers: the spawner, the self-destroying object, the contact trigger, the laser's marker.</summary>
public class Ayudantes3DTests
{
    const BindingFlags Privado = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    /// <summary>What the Inspector sets on a [SerializeField] private field.</summary>
    static void Poner(object componente, string campo, object valor) => componente.GetType().GetField(campo, Privado).SetValue(componente, valor);

    /// <summary>
    /// The stand-in has no 3D physics, so the test sends the trigger message the engine would send
    /// when <paramref name="otro"/> enters or leaves, by reflection as the engine finds it by name.
    /// </summary>
    static void Enviar(MonoBehaviour mb, string mensaje, Collider otro) => mb.GetType().GetMethod(mensaje, Privado).Invoke(mb, new object[] { otro });

    static GameObject[] Clones() => Object.FindObjectsByType<DestruirObjeto>(FindObjectsSortMode.None).Select(d => d.gameObject).ToArray();

    [Fact]
    public void ElGeneradorSueltaObjetosQueSeBorranAlTocarAlJugadorYElActivadorMuestraSuGrupo()
    {
        Prueba.Nueva();
        Prueba.Camara();
        var jugador = new GameObject("Jugador") { tag = "Player" }.AddComponent<Collider>();
        var piedra = new GameObject("Piedra").AddComponent<Collider>();

        // The prefab: an asset, not in play (it sits under an inactive holder); it lives 3 s.
        var recursos = new GameObject("Prefabs");
        recursos.SetActive(false);
        var prefab = new GameObject("Bellota");
        prefab.transform.SetParent(recursos.transform, false);
        prefab.AddComponent<DestruirObjeto>().tiempoActivo = 3f;

        var generador = new GameObject("Generador");
        generador.SetActive(false);
        generador.transform.position = new Vector3(5f, 1f, 0f);
        var gen = generador.AddComponent<GeneradorObjetos>();
        Poner(gen, "objetoPrefab", prefab);
        Poner(gen, "radioAleatorio", 2f);
        Poner(gen, "intervaloSpawn", 1f);
        generador.SetActive(true);

        // The first one after 0.5 s, then one a second, each within 2 m on X and Z at the spawner's height.
        EngineHost.Run(0.45f);
        Assert.Empty(Clones());
        EngineHost.Run(2.1f);
        GameObject[] bellotas = Clones();
        Assert.Equal(3, bellotas.Length);
        Assert.All(bellotas, b => Assert.Equal("Bellota(Clone)", b.name));
        Assert.All(bellotas, b => Assert.True(Mathf.Abs(b.transform.position.x - 5f) <= 2f && b.transform.position.y == 1f && Mathf.Abs(b.transform.position.z) <= 2f));

        // A stone passing through changes nothing; the player destroys it at once.
        Enviar(bellotas[2].GetComponent<DestruirObjeto>(), "OnTriggerEnter", piedra);
        Enviar(bellotas[1].GetComponent<DestruirObjeto>(), "OnTriggerEnter", jugador);
        EngineHost.Frame();
        Assert.True(bellotas[2]);
        Assert.False(bellotas[1]);
        // The first one's 3 s run out (it was born at 0.5 s).
        EngineHost.Run(1f);
        Assert.False(bellotas[0]);
        Assert.True(bellotas[2]);

        // The contact trigger: its group starts hidden and shows only while the player is inside.
        var grupo = new GameObject("Luciernagas");
        var activador = new GameObject("Zona");
        activador.SetActive(false);
        var zona = activador.AddComponent<ActivadorPorContacto>();
        Poner(zona, "objetoAControlar", grupo);
        activador.SetActive(true);
        EngineHost.Frame();
        Assert.False(grupo.activeSelf);
        Enviar(zona, "OnTriggerEnter", piedra);
        Assert.False(grupo.activeSelf);
        Enviar(zona, "OnTriggerEnter", jugador);
        Assert.True(grupo.activeSelf);
        Enviar(zona, "OnTriggerExit", jugador);
        Assert.False(grupo.activeSelf);

        // The laser: its ray finds no floor here, so the marker hides.
        var laser = Prueba.Con<PuntoImpactoLaser>();
        laser.puntoOrigen = new GameObject("Punta").transform;
        laser.esferaIndicadora = new GameObject("Esfera");
        EngineHost.Frame();
        Assert.False(laser.esferaIndicadora.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }
}
