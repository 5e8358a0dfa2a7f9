using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Ambient and decoration: sprite cycles, drifting pollen, the short-lived bursts.</summary>
public class AmbienteTests
{
    static Sprite Dibujo() => Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 100f);

    [Fact]
    public void ElCicloDeCuadrosVaYVuelveASuRitmoYElPolenDerivaConLaBrisa()
    {
        Prueba.Nueva();
        Prueba.Camara();
        var anim = Prueba.Con<AnimacionCuadros>("Mariposa");
        anim.cuadros = new[] { Dibujo(), Dibujo(), Dibujo() };
        anim.cuadrosPorSegundo = 10f;
        anim.pingPong = true;
        var sr = anim.GetComponent<SpriteRenderer>();

        // The pollen layer as the editor leaves it: its fields are set before it wakes.
        var capa = new GameObject("Polen");
        capa.SetActive(false);
        capa.transform.position = new Vector3(10f, 0f, 0f);
        var polen = capa.AddComponent<PolenAmbiental>();
        polen.spriteMota = Dibujo();
        polen.cantidad = 6;
        polen.area = new Vector2(4f, 2f);
        polen.brisa = new Vector2(3f, 0f);
        polen.derivaAleatoria = 0f;
        capa.SetActive(true);
        Transform[] motas = capa.GetComponentsInChildren<SpriteRenderer>().Select(m => m.transform).ToArray();
        Vector3[] antes = motas.Select(m => m.localPosition).ToArray();
        Assert.Equal(new[] { "Polen_00", "Polen_01", "Polen_02", "Polen_03", "Polen_04", "Polen_05" }, motas.Select(m => m.name));
        Assert.All(antes, p => Assert.True(Mathf.Abs(p.x) <= 2f && Mathf.Abs(p.y) <= 1f));

        // One frame a tenth of a second: one sprite forward, then back (0 1 2 1 0 1 2...).
        var vistos = Enumerable.Range(0, 6).Select(_ =>
        {
            EngineHost.Frame(0.1f);
            return System.Array.IndexOf(anim.cuadros, sr.sprite);
        }).ToArray();
        Assert.Equal(new[] { 1, 2, 1, 0, 1, 2 }, vistos);

        // Six frames of 3 u/s breeze: 1.8 units right, wrapped back in at the area's left edge.
        for (int i = 0; i < motas.Length; i++)
        {
            float x = antes[i].x + 1.8f;
            if (x > 2f) x -= 4f;
            Assert.Equal(x, motas[i].localPosition.x, 3);
            Assert.Equal(antes[i].y, motas[i].localPosition.y, 5);
            Assert.InRange(motas[i].GetComponent<SpriteRenderer>().color.a, 0f, polen.alfaMaximo);
        }
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LosEstallidosYLasHojasSeBorranSolosAlApagarse()
    {
        Prueba.Nueva();
        EstallidoNiebla.Lanzar(Vector3.zero, 2f, Color.white, Dibujo());
        DestelloLuciernaga.Lanzar(Vector3.zero, Color.yellow, Dibujo());
        HojaRevoloteo.Lanzar(Vector3.zero, Dibujo(), Color.white, 0.8f, Vector2.up);
        EstallidoNiebla.Lanzar(Vector3.zero, 2f, Color.white, null);
        Assert.Equal(9, GameObject.Find("EstallidoNiebla").GetComponentsInChildren<SpriteRenderer>().Length);

        // The spark lives at most 0.8 s, a fog mote 1.6 s, a leaf 2.8 s.
        EngineHost.Run(0.9f);
        Assert.Null(GameObject.Find("DestelloLuciernaga"));
        Assert.NotNull(GameObject.Find("EstallidoNiebla"));
        EngineHost.Run(0.8f);
        Assert.Null(GameObject.Find("EstallidoNiebla"));
        EngineHost.Run(1.2f);
        Assert.Null(GameObject.Find("Hoja"));
        Assert.Empty(EngineHost.Exceptions);
    }
}
