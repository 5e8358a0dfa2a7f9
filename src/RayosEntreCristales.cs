/*
 * Draws light rays between crystals as they wake, using a chain order that is rebuilt every frame
 * from the configured crystals. Each frame the lit crystals are collected and sorted into a chain,
 * and a segment is requested between each pair of neighbours, plus a closing segment when the
 * figure is complete. Segments persist in a list keyed by their unordered crystal pair, so an
 * existing ray is reused rather than recreated. Each segment's progress moves toward 1 while it is
 * requested and toward 0 otherwise. Fully retracted segments are destroyed, and the rest are drawn
 * as two stretched sprites: a halo and a brighter core.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Línea de luz orgánica que une los cristales de un conjunto según se encienden: cada uno
/// activo con el siguiente; con «cerrarFigura», el último con el primero (forma completa).
/// Sprite de banda uniforme (RayoLinea.png): horizontal nítido a cualquier grosor.
/// </summary>
public class RayosEntreCristales : MonoBehaviour
{
    [Tooltip("Cristales a unir. Vacío = los Cristal hijos de este objeto (se releen solos).")]
    public Cristal[] cristales;

    [Tooltip("Cómo se encadenan: en el orden en que se encienden (N45), de izquierda a " +
             "derecha según su posición, por su indiceOrden o por el NÚMERO de su nombre " +
             "(Cristal1, Cristal2...; N50). Salvo el primero, la cadena se recalcula en " +
             "cada frame: mover un cristal no la rompe.")]
    public OrdenCadena orden;

    [Tooltip("CADENA ESTRICTA (Quararel, 4-dic, N50): el rayo nace en el PRIMER cristal del orden y " +
             "solo avanza mientras los cristales siguientes estén encendidos: 1-2-3... Si el 1 " +
             "está apagado no se dibuja nada; si falta el 3, el rayo llega hasta el 2. No vale " +
             "con orden = Activacion.")]
    public bool cadenaDesdeElPrimero;

    [Tooltip("Sprite del trazo: banda uniforme (Arte/Cristal/RayoLinea.png).")]
    public Sprite spriteTrazo;

    [Tooltip("Color del rayo.")]
    public Color color = new Color(1f, 0.93f, 0.62f, 0.75f);

    [Tooltip("Grosor del halo del rayo.")]
    public float grosor = 0.4f;

    [Tooltip("Grosor del núcleo claro (fracción del halo).")]
    [Range(0.05f, 0.6f)]
    public float nucleo = 0.22f;

    [Tooltip("Velocidad a la que crece el rayo (unidades por segundo).")]
    public float velocidadTrazo = 9f;

    [Tooltip("Cierra la figura (último con el primero) cuando están todos activos.")]
    public bool cerrarFigura = true;

    [Tooltip("Orden de dibujo (por debajo de los cristales si estos van más alto).")]
    public int ordenRender = 8;

    /// <summary>
    /// Set once in Awake; when true, the crystal list is refilled from the children in Update.
    /// </summary>
    private bool _autoHijos;
    /// <summary>
    /// In the non-strict mode this list persists between frames, so in Activacion mode its order is
    /// the order in which the crystals woke. In strict mode it is rebuilt each frame.
    /// </summary>
    private readonly List<Cristal> _ordenActivacion = new List<Cristal>();

    /// <summary>
    /// One entry per crystal pair; an entry stays after it stops being requested until its
    /// retraction finishes.
    /// </summary>
    private readonly List<Segmento> _segmentos = new List<Segmento>();

    private void Awake()
    {
        _autoHijos = cristales == null || cristales.Length == 0;
        if (_autoHijos)
        {
            cristales = GetComponentsInChildren<Cristal>(true);
        }
        if (spriteTrazo == null)
        {
            // Without a sprite here or on any RayoDeCristal, segments still advance but Pintar
            // creates and draws nothing.
            var otro = FindAnyObjectByType<RayoDeCristal>();
            if (otro != null)
            {
                spriteTrazo = otro.spriteTrazo;
            }
        }
    }

    // «Despierto» = cualquier estado distinto de apagado.
    private static bool Despierto(Cristal c)
    {
        return c != null && c.Estado != EstadoCristal.Dormido;
    }

    private void Update()
    {
        // Si van saliendo de uno en uno (no vienen hechos), se vigilan añadiendo los nuevos.
        if (_autoHijos && Time.frameCount % 30 == 0)
        {
            // Rescans every 30 frames, including inactive children, so crystals spawned later join
            // the chain.
            cristales = GetComponentsInChildren<Cristal>(true);
        }
        if (cristales == null)
        {
            return;
        }

        int total;
        // Cadena estricta (N50): desde el primero y solo hasta el primer apagado.
        if (cadenaDesdeElPrimero && orden != OrdenCadena.Activacion)
        {
            _ordenActivacion.Clear();
            foreach (var c in cristales)
            {
                if (c != null)
                {
                    _ordenActivacion.Add(c);
                }
            }
            // Sorting happens before the cut, so the chain follows the chosen order and not the
            // wake order.
            Ordenar();
            int corte = 0;
            while (corte < _ordenActivacion.Count && Despierto(_ordenActivacion[corte]))
            {
                corte++;
            }
            // Example: crystals 1,2,3,4 in order with 1, 2 and 4 lit: the cut stops at index 2,
            // the chain keeps 1 and 2, and 4 gets no ray.
            _ordenActivacion.RemoveRange(corte, _ordenActivacion.Count - corte);
        }
        else
        {
            // Memoria de ACTIVACIÓN (N45): se quitan los apagados, se añaden al final los
            // recién encendidos y después se ordena según el modo elegido.
            _ordenActivacion.RemoveAll(c => !Despierto(c));
            foreach (var c in cristales)
            {
                // The Contains check stops a crystal that stays lit from being appended again each
                // frame.
                if (Despierto(c) && !_ordenActivacion.Contains(c))
                {
                    _ordenActivacion.Add(c);
                }
            }
            Ordenar();
        }
        foreach (var s in _segmentos)
        {
            // Every segment starts the frame unrequested, and Marcar revives only the ones still
            // needed; the rest retract.
            s.vivo = false;
        }
        // With zero or one crystal in the chain, no segment is requested.
        for (int i = 1; i < _ordenActivacion.Count; i++)
        {
            Marcar(_ordenActivacion[i - 1], _ordenActivacion[i]);
        }
        total = 0;
        foreach (var c in cristales)
        {
            if (c != null)
            {
                total++;
            }
        }
        // Requires at least three crystals so a pair is not closed onto itself, and requires every
        // non-null crystal to be in the chain.
        if (cerrarFigura && _ordenActivacion.Count >= 3 && _ordenActivacion.Count == total)
        {
            Marcar(_ordenActivacion[_ordenActivacion.Count - 1], _ordenActivacion[0]);
        }

        // Inflado orgánico y retirada de segmentos apagados.
        for (int i = _segmentos.Count - 1; i >= 0; i--)
        {
            var s = _segmentos[i];
            // If either crystal is gone, the length is 0, the step becomes 1, and the segment
            // snaps to its target in one frame.
            float longitud = s.a != null && s.b != null ? Vector2.Distance(s.a.transform.position, s.b.transform.position) : 0f;
            // The step is a fraction of the segment, so rays grow at constant world speed.
            // Example: 9 units/s over a length of 3 gives 3 per second, so the ray is fully grown
            // in a third of a second.
            float paso = longitud > 0.01f ? velocidadTrazo / longitud * Time.deltaTime : 1f;
            s.progreso = Mathf.MoveTowards(s.progreso, s.vivo ? 1f : 0f, paso);
            // Only a segment that has fully retracted and was not requested again this frame is
            // destroyed, together with its two renderers.
            if (s.progreso <= 0f && !s.vivo)
            {
                if (s.halo != null)
                {
                    Destroy(s.halo.gameObject);
                }
                if (s.nucleo != null)
                {
                    Destroy(s.nucleo.gameObject);
                }
                _segmentos.RemoveAt(i);
            }
            else
            {
                Pintar(s);
            }
        }
    }

    private void Ordenar()
    {
        if (orden == OrdenCadena.IzquierdaADerecha)
        {
            _ordenActivacion.Sort((x, y) => x.transform.position.x.CompareTo(y.transform.position.x));
            return;
        }
        if (orden == OrdenCadena.IndiceOrden)
        {
            _ordenActivacion.Sort((x, y) => x.indiceOrden.CompareTo(y.indiceOrden));
            return;
        }
        if (orden == OrdenCadena.NumeroDelNombre)
        {
            // Cristal1, Cristal2... por el número de su nombre (N50): la cadena sigue al
            // nombre, no a la posición ni al orden de activación.
            _ordenActivacion.Sort((x, y) => NumeroDe(x).CompareTo(NumeroDe(y)));
        }
    }

    // El NÚMERO del nombre (el primer dígito y los que le siguen) — sin él, al final.
    private static int NumeroDe(Cristal c)
    {
        string nombre = c.name;
        int i = 0;
        while (i < nombre.Length && !char.IsDigit(nombre[i]))
        {
            i++;
        }
        int fin = i;
        while (fin < nombre.Length && char.IsDigit(nombre[fin]))
        {
            fin++;
        }
        // Example: "Cristal12b3" reads 12. A name with no digits returns int.MaxValue, so that
        // crystal sorts last.
        return fin > i ? int.Parse(nombre.Substring(i, fin - i)) : int.MaxValue;
    }

    private void Marcar(Cristal a, Cristal b)
    {
        foreach (var s in _segmentos)
        {
            // Matches in either direction, so a reversed pair or the closing pair reuses the same
            // ray.
            if ((s.a == a && s.b == b) || (s.a == b && s.b == a))
            {
                s.vivo = true;
                return;
            }
        }
        // A new segment starts with progress 0, so it grows in from its first crystal.
        _segmentos.Add(new Segmento { a = a, b = b, vivo = true });
    }

    private SpriteRenderer Crear(string nombre)
    {
        var go = new GameObject(nombre);
        go.transform.SetParent(transform, false);
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = spriteTrazo;
        return sr;
    }

    private void Pintar(Segmento s)
    {
        if (s.a == null || s.b == null || spriteTrazo == null)
        {
            return;
        }
        if (s.halo == null)
        {
            // Renderers are created lazily on the first paint; the names only label the objects.
            s.halo = Crear("Rayo_" + s.a.name + "_" + s.b.name);
        }
        if (s.nucleo == null)
        {
            s.nucleo = Crear("Nucleo_" + s.a.name + "_" + s.b.name);
        }

        Vector2 a = s.a.transform.position;
        // The far end slides from the first crystal toward the second by the progress, so the ray
        // always grows out of s.a.
        Vector2 b = Vector2.Lerp(a, s.b.transform.position, s.progreso);
        float largoActual = Vector2.Distance(a, b);

        // The pulse ranges from 0.7 to 1.0. The instance-ID term shifts the phase per starting
        // crystal, so rays do not throb in unison.
        float pulso = 0.85f + 0.15f * Mathf.Sin(Time.time * 9f + s.a.GetInstanceID() * 0.37f);
        Colocar(s.halo, a, b, largoActual, grosor, ordenRender,
            new Color(color.r, color.g, color.b, color.a * 0.7f * pulso));
        Color nucleoColor = Color.Lerp(color, Color.white, 0.7f);
        // The core is pushed 70% toward white and gets nearly double the alpha (clamped), so it
        // reads brighter than the halo.
        nucleoColor.a = Mathf.Clamp01(color.a * 1.9f) * pulso;
        // The core sorts one above the halo so it is drawn on top.
        Colocar(s.nucleo, a, b, largoActual, grosor * nucleo, ordenRender + 1, nucleoColor);
    }

    private void Colocar(SpriteRenderer sr, Vector2 a, Vector2 b, float largo, float ancho, int orden, Color c)
    {
        // Rays shorter than 0.01 units are hidden instead of being scaled to near zero.
        sr.enabled = largo > 0.01f;
        if (!sr.enabled)
        {
            return;
        }
        sr.sortingOrder = orden;
        sr.color = c;
        sr.transform.position = (a + b) * 0.5f;
        // Turns the sprite's x axis to point from a to b; the sprite is horizontal.
        sr.transform.rotation = Quaternion.FromToRotation(Vector3.right, (b - a).normalized);
        float anchoOriginal = Mathf.Max(0.01f, spriteTrazo.bounds.size.x);
        float altoOriginal = Mathf.Max(0.01f, spriteTrazo.bounds.size.y);
        // Pensado para hijo directo de un objeto con escala UNIFORME: se divide por la
        // escala heredada (lossyScale) para que el trazo salga en proporción independiente.
        Vector3 escalaPadre = transform.lossyScale;
        float sx = Mathf.Approximately(escalaPadre.x, 0f) ? 1f : escalaPadre.x;
        float sy = Mathf.Approximately(escalaPadre.y, 0f) ? 1f : escalaPadre.y;
        // Example: a sprite of 1×0.25, a length of 3, a width of 0.4 and a parent scale of 1 give
        // a local scale of (3, 1.6, 1).
        sr.transform.localScale = new Vector3(largo / anchoOriginal / sx, ancho / altoOriginal / sy, 1f);
    }

    private class Segmento
    {
        public Cristal a;
        public Cristal b;
        /// <summary>
        /// Runs from 0 to 1; a value of 1 means the ray reaches the second crystal.
        /// </summary>
        public float progreso;
        /// <summary>
        /// True when the ray was requested this frame; decides whether progress rises or falls.
        /// </summary>
        public bool vivo;
        public SpriteRenderer halo;
        public SpriteRenderer nucleo;
    }

    public enum OrdenCadena
    {
        /// <summary>
        /// Ordenar leaves the list untouched in this mode, so the chain follows wake order.
        /// </summary>
        Activacion,
        IzquierdaADerecha,
        IndiceOrden,
        NumeroDelNombre
    }
}
