/*
 * Stores one asset of level definitions that the level generator reads, one DefinicionClaro row
 * per level in play order. Each row bundles the generator inputs for that level: its kind, seed,
 * difficulty, width in screens, creature and child-flower counts, gate and fog tuning, and
 * localisation keys. Changing a level means editing its row and regenerating, unless the row is
 * marked as locked.
 */
using UnityEngine;

/// <summary>
/// Las fichas de los claros, una por nivel: cambiar la clase de un nivel,
/// darle otra semilla o subir la dificultad es editar un renglón de esta tabla.
///
///  · Dificultad: 0 = claro holgado y amable, 1 = claro apretado.
///  · Semilla: misma semilla = mismo claro, exactamente.
///  · Nombres: claves de Localizacion.
/// </summary>
[CreateAssetMenu(menuName = "Lumi/Tabla de claros", fileName = "TablaClaros")]
public class TablaClaros : ScriptableObject
{
    /// <summary>
    /// Array position is the play order, which is separate from the scene number stored in each
    /// row's numero field.
    /// </summary>
    [Tooltip("Un renglón por claro, en orden de juego.")]
    public DefinicionClaro[] claros;
}

/// <summary>
/// Serializable, so Unity stores each row inside the TablaClaros asset and draws it as an editable
/// entry in the Inspector.
/// </summary>
[System.Serializable]
public class DefinicionClaro
{
    [Tooltip("BLOQUEADO: el nivel ya lo ha retocado Quararel a mano y el generador NO debe tocarlo. " +
             "Con esto marcado, 'Generar claros' lo salta entero — ni siquiera vacía _Contenido.")]
    public bool bloqueado;

    [Tooltip("Familia de desafío del claro.")]
    public TipoClaro tipo;

    /// <summary>
    /// Range only clamps edits made in the Inspector; a value written by code or by hand in the
    /// asset file can fall outside 0 to 6.
    /// </summary>
    [Tooltip("Cuántos bichos molestos se plantan en el claro (0 = ninguno). " +
             "Rozarlos reinicia el claro: ni daño, ni vidas, ni muerte — a empezar otra vez.")]
    [Range(0, 6)] public int bichos;

    [Tooltip("FLORES HIJAS: capullos apagados repartidos por el claro que Lumi tiene que " +
             "ir a despertar uno a uno. Hasta que no están todos abiertos, la flor madre no " +
             "resplandece. 0 = el claro se pasa como siempre. Súbelo para obligar a recorrer " +
             "la pantalla entera en vez de ir en línea recta a la meta.")]
    [Range(0, 6)] public int floresHijas;

    [Tooltip("Las flores hijas de este claro son LEJANAS: se ven pequeñas porque están al " +
             "fondo, donde Lumi no llega, y se abren sosteniendo encima el haz CONCENTRADO de " +
             "la linterna en vez de llevándola.")]
    public bool floresLejanas;

    [Tooltip("Número de nivel: la escena será NivelN.unity.")]
    public int numero = 9;

    [Tooltip("Semilla: misma semilla = mismo claro, exactamente. Cámbiala si no te gusta el trazado.")]
    public int semilla = 1;

    /// <summary>
    /// Like the other Range fields, this clamps only in the Inspector, so code must not assume the
    /// value lies between 0 and 1.
    /// </summary>
    [Tooltip("0 = holgado y amable, 1 = apretado. Mueve huecos, cantidad de obstáculos y márgenes.")]
    [Range(0f, 1f)] public float dificultad = 0.4f;

    /// <summary>
    /// The Inspector allows up to 9 screens, more than the widths of 1 to 3 that the tooltip
    /// describes.
    /// </summary>
    [Tooltip("ANCHO del nivel en PANTALLAS. 1 = claro de una pantalla (10-49). 2 y 3 = " +
             "nivel LARGO con travelling de cámara (50-59 son de dos pantallas y 60-69 de " +
             "tres, Quararel 1-sep): el fondo se genera con ese ancho y la cámara lleva SeguirCamara.")]
    [Range(1, 9)] public int pantallas = 1;

    /// <summary>
    /// Uses -1 as a sentinel meaning the value comes from the difficulty; 0 is therefore a real
    /// setting, not "automatic".
    /// </summary>
    [Tooltip("HUECO de las compuertas rítmicas, en unidades (solo claros con puertas). " +
             "-1 = automático según la dificultad (4,3 a 3,7). Bajarlo alarga las hojas y " +
             "estrecha el paso. OJO: el seto se come ~1,1 del hueco visual; por debajo de " +
             "3,2 el claro puede no validar (paso real < 2,1, lo que hizo intransitables " +
             "N44/N46 en ago-20).")]
    public float huecoPuertas = -1f;

    [Tooltip("Cristales como los del PUZZLE DEL GRAFO del nivel final: se despiertan con el " +
             "haz ancho, sin tener que concentrar la luz. Desmárcalo para exigir concentrarla.")]
    public bool cristalesGrandes = true;

    [Tooltip("Los cristales van DENTRO del banco de niebla (hay que soplar para poder " +
             "encenderlos). OJO: la niebla al volver APAGA los cristales ya encendidos, así " +
             "que con regeneración activa el nivel se vuelve una carrera. Desmárcalo y la " +
             "niebla solo cierra el paso.")]
    public bool cristalesEnLaNiebla = true;

    [Tooltip("Segundos que tarda la niebla en EMPEZAR a recomponerse. -1 = automático según " +
             "la dificultad. Súbelo si no da tiempo a hacer lo que hay al otro lado.")]
    public float retardoNiebla = -1f;

    /// <summary>
    /// Three cases: -1 means automatic, 0 means the fog never returns, and any other value sets the
    /// speed.
    /// </summary>
    [Tooltip("Velocidad a la que se recompone la niebla. -1 = automático. 0 = no vuelve.")]
    public float velocidadNiebla = -1f;

    [Tooltip("Clave de Localizacion con la pista del obelisco de este claro.")]
    public string claveAyuda = "ctx_laberinto";

    /// <summary>
    /// Both this and claveAyuda are lookup keys into Localizacion, not the text shown to the
    /// player.
    /// </summary>
    [Tooltip("Nombre del claro en el mapa (clave de Localizacion).")]
    public string claveNombre = "nivel9";
}
