using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Catálogo de bichos de luz: objetos extra que viven en un archivo de ajuste
/// (un recurso "SombrasBichos" en una carpeta Resources) en vez de estar
/// cosidos a la escena. Cada entrada asocia el nombre del sprite de un bicho
/// con el prefab, la posición, la escala y el color de su bicho de luz.
///
/// Es un archivo DEL PROYECTO, no de la escena: funciona igual en cualquier
/// escena que use el script.
/// </summary>
public class CatalogoSombras : ScriptableObject
{
    [System.Serializable]
    public class Entrada
    {
        [Tooltip("Nombre del sprite del bicho (BichoHormiga, BichoEscarabajo...).")]
        public string sprite;
        /// <summary>
        /// The prefab is stored by name only, not as a reference.
        /// </summary>
        public string prefab;
        public Vector3 posicion;
        public Vector3 escala;
        public Color color;
    }

    public List<Entrada> entradas = new List<Entrada>();

    // Caché estática: UNA lectura de disco para toda la escena.
    private static CatalogoSombras _cache;
    private static bool _buscado;

    public static CatalogoSombras Cargar()
    {
        // In play mode a single search is cached, even one that found nothing. In the editor
        // outside play mode a missing asset is searched again, so one created later is found.
        if (!_buscado || (_cache == null && !Application.isPlaying))
        {
            // Resources: se busca por NOMBRE en cualquier carpeta Resources
            // del proyecto, así no se rompe nada si el archivo se mueve.
            _cache = Resources.Load<CatalogoSombras>("SombrasBichos");
            _buscado = true;
        }
        return _cache;
    }

    /// <summary>El bicho de luz que sustituye al bicho cuyo sprite es ese.</summary>
    public Entrada Buscar(string nombreSprite)
    {
        // Null or empty names never match. On duplicate sprite names the first entry wins, and the
        // comparison is exact and case-sensitive.
        if (string.IsNullOrEmpty(nombreSprite)) return null;
        for (int i = 0; i < entradas.Count; i++)
            if (entradas[i].sprite == nombreSprite) return entradas[i];
        return null;
    }
}
