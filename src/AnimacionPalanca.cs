/*
 * Animates a stick on a 3D controller model through up, right, down and left in an endless loop,
 * and lights the matching UI arrow and 3D arrow at each step. OnEnable tilts the controller and
 * starts Bailar. Bailar waits until the studio supplies the stick, caches the 3D arrows and their
 * scales, places the ring over the stick once, then cycles through the four steps. Each step
 * lights the arrows, eases the stick out with Tumbar, holds, eases it back, dims the arrows and
 * pauses. OnDisable stops the loop and puts the stick and arrows back to rest. All timing uses
 * unscaled time, so it keeps running when timeScale is zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MUEVE LA PALANCA DEL MANDO EN LAS CUATRO DIRECCIONES.
///
/// 1. Se tumba el mando hacia adelante.
/// 2. La palanca se inclina en cada eje y las flechas dicen si es arriba,
///    derecha, abajo o izquierda.
/// </summary>
public class AnimacionPalanca : MonoBehaviour
{
    /// <summary>
    /// Source of the stick, the controller pivot, the 3D arrows and the camera; Bailar polls it
    /// every frame until the stick appears.
    /// </summary>
    [SerializeField] private EstudioJoycon _estudio;

    [Tooltip("Marcado = mando izquierdo; sin marcar = el derecho")]
    [SerializeField] private bool _mandoIzquierdo = true;

    [Header("Pose del mando")]
    [Tooltip("Cuanto se tumba el mando hacia adelante mientras se ve esta solapa")]
    [SerializeField] private float _inclinacionMando = 45f;

    [Header("Movimiento de la palanca")]
    [Tooltip("Cuanto se tumba la palanca")]
    [SerializeField] private float _grados = 24f;
    /// <summary>
    /// Each direction takes about 2 × 0.18 + 0.45 + 0.12 = 0.93 s with the defaults, so a full
    /// four-way cycle lasts roughly 3.7 s plus frame rounding.
    /// </summary>
    [SerializeField] private float _duracion = 0.18f;
    [SerializeField] private float _mantener = 0.45f;
    [SerializeField] private float _pausa = 0.12f;

    [Header("Indicadores")]
    [Tooltip("Imagen donde se ve el estudio 3D; sirve para colocar el aro")]
    [SerializeField] private RectTransform _pantalla;
    [Tooltip("Distancia de las flechas al centro del aro")]
    [SerializeField] private float _radioFlechas = 92f;
    [SerializeField] private RectTransform _aro;
    [SerializeField] private Graphic _flechaArriba;
    [SerializeField] private Graphic _flechaDerecha;
    [SerializeField] private Graphic _flechaAbajo;
    [SerializeField] private Graphic _flechaIzquierda;
    [SerializeField] private Color _apagada = new Color(1f, 1f, 1f, 0.28f);
    [SerializeField] private float _escalaFlecha = 1.25f;

    [Header("Flechas 3D (tumbadas junto al stick)")]
    [Tooltip("Si el estudio las trae, se usan estas en vez de las de la UI")]
    [SerializeField] private Color _colorEncendida = new Color(1f, 0.86f, 0.35f);
    [SerializeField] private Color _colorApagada = new Color(0.45f, 0.38f, 0.18f);
    [SerializeField] private float _escala3D = 1.25f;

    /// <summary>
    /// Resolved lazily in Bailar, only while still null.
    /// </summary>
    private Transform _palanca;
    private Transform _mando;
    private Renderer[] _flechas3D;
    /// <summary>
    /// Parallel to _flechas3D by index; holds each arrow's resting scale so highlighting never
    /// compounds.
    /// </summary>
    private Vector3[]  _escalasBase;
    /// <summary>
    /// Created on first use and reused for every renderer.
    /// </summary>
    private MaterialPropertyBlock _bloque;

    /// <summary>
    /// Only stores the values. Bailar re-resolves the stick only while _palanca is null, so a later
    /// call does not change which stick is animated.
    /// </summary>
    public void Configurar(EstudioJoycon estudio, bool mandoIzquierdo,
                           RectTransform pantalla = null)
    {
        _estudio = estudio;
        _mandoIzquierdo = mandoIzquierdo;
        _pantalla = pantalla;
    }

    private void OnEnable()
    {
        // On the first enable _mando is still null and this does nothing; Bailar applies the pose
        // again once the pivot exists.
        AplicarPose();
        StartCoroutine(Bailar());
    }

    /// <summary>Tumba el mando hacia adelante.</summary>
    private void AplicarPose()
    {
        if (_mando != null)
            _mando.localRotation = Quaternion.Euler(_inclinacionMando, 0f, 0f);
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        // Index −1 matches no arrow, so all 3D arrows return to the dim colour and base scale
        // before being hidden.
        Encender3D(-1);
        if (_flechas3D != null)
            foreach (Renderer r in _flechas3D)
                if (r != null) r.enabled = false;
        // Stopping the coroutine mid-Tumbar would otherwise leave the stick tilted.
        if (_palanca != null) _palanca.localRotation = Quaternion.identity;
        Encender(null);
    }

    private IEnumerator Bailar()
    {
        // Built once per run, so _grados is read when the coroutine starts. Indice is the element
        // of _flechas3D lit in that step: 0 with up, 1 with right, 2 with down, 3 with left.
        var pasos = new[]
        {
            new { Giro = new Vector3(_grados, 0f, 0f),  Flecha = _flechaArriba,    Indice = 0 },
            new { Giro = new Vector3(0f, -_grados, 0f), Flecha = _flechaDerecha,   Indice = 1 },
            new { Giro = new Vector3(-_grados, 0f, 0f), Flecha = _flechaAbajo,     Indice = 2 },
            new { Giro = new Vector3(0f, _grados, 0f),  Flecha = _flechaIzquierda, Indice = 3 },
        };

        // El estudio no tiene todavía las dos palancas a mano: espera unos frames.
        while (_palanca == null)
        {
            // Without a studio the loop just yields every frame and the animation never starts.
            if (_estudio != null)
            {
                _palanca = _mandoIzquierdo ? _estudio.PalancaIzquierda : _estudio.PalancaDerecha;
                _mando = _mandoIzquierdo ? _estudio.PivoteIzquierdo : _estudio.PivoteDerecho;
            }
            // Yields only when the stick is still missing, so a stick found on the first check
            // starts the animation in the same frame.
            if (_palanca == null) yield return null;
        }
        AplicarPose();   // ahora que el mando existe

        // Read once; if null, Encender3D and OnDisable skip the 3D arrows.
        _flechas3D = _mandoIzquierdo ? _estudio.FlechasIzquierda : _estudio.FlechasDerecha;
        if (_flechas3D != null)
        {
            _escalasBase = new Vector3[_flechas3D.Length];
            for (int i = 0; i < _flechas3D.Length; i++)
            {
                // Null entries keep a zero base scale, but Encender3D skips them as well.
                if (_flechas3D[i] == null) continue;
                _escalasBase[i] = _flechas3D[i].transform.localScale;
                // Re-shows renderers that OnDisable hid.
                _flechas3D[i].enabled = true;
            }
        }

        // Placed only once per run; later moves of the image or camera are not followed.
        ColocarIndicadores();

        while (true)
        {
            foreach (var paso in pasos)
            {
                Encender(paso.Flecha);
                Encender3D(paso.Indice);
                // Yielding an IEnumerator runs Tumbar to completion before the hold starts.
                yield return Tumbar(Quaternion.Euler(paso.Giro));
                yield return new WaitForSecondsRealtime(_mantener);
                yield return Tumbar(Quaternion.identity);
                Encender(null);
                Encender3D(-1);
                yield return new WaitForSecondsRealtime(_pausa);
            }
        }
    }

    /// <summary>
    /// Pone el aro y las flechas sobre la palanca real, tal como la ve la
    /// cámara del estudio dentro de la imagen.
    /// </summary>
    private void ColocarIndicadores()
    {
        // If any piece is missing, the ring and arrows stay where they were.
        if (_aro == null || _pantalla == null || _estudio == null ||
            _estudio.Camara == null || _palanca == null) return;

        // Punto de la palanca en pantalla (0..1) → dentro de la imagen.
        Vector3 vistaPort = _estudio.Camara.WorldToViewportPoint(_palanca.position);
        // Maps viewport 0..1 to offsets from the image centre. For example, viewport (0.75, 0.5)
        // on the 580-wide image gives x = 145, y = 0.
        Vector3 local = new Vector3((vistaPort.x - 0.5f) * _pantalla.rect.width,
                                    (vistaPort.y - 0.5f) * _pantalla.rect.height, 0f);
        // Goes through world space so the point can be re-expressed in the ring's parent.
        Vector3 mundo = _pantalla.TransformPoint(local);

        // Se convierte una vez y se colocan todas alrededor del aro.
        Vector2 centro = ComoAnchoredPosition(_aro, mundo);
        _aro.anchoredPosition = centro;

        // Arrows reuse the ring's anchored coordinates, so they sit _radioFlechas units around it
        // when they share the ring's parent and anchoring.
        Colocar(_flechaArriba,    centro + Vector2.up    * _radioFlechas);
        Colocar(_flechaAbajo,     centro + Vector2.down  * _radioFlechas);
        Colocar(_flechaIzquierda, centro + Vector2.left  * _radioFlechas);
        Colocar(_flechaDerecha,   centro + Vector2.right * _radioFlechas);
    }

    /// <summary>Posición en anchoredPosition para un punto del mundo, resuelta
    /// contra el padre real de `objetivo` y teniendo en cuenta su anclaje.</summary>
    private static Vector2 ComoAnchoredPosition(RectTransform objetivo, Vector3 mundo)
    {
        // The parent must be a RectTransform, or the cast throws.
        RectTransform padre = (RectTransform)objetivo.parent;
        Vector2 enPadre = padre.InverseTransformPoint(mundo);

        // anchoredPosition se mide desde el anclaje, no desde el centro del padre.
        Vector2 anclaje = padre.rect.position + Vector2.Scale(padre.rect.size, objetivo.anchorMin);
        return enPadre - anclaje;
    }

    private static void Colocar(Graphic flecha, Vector2 posicion)
    {
        if (flecha != null) ((RectTransform)flecha.transform).anchoredPosition = posicion;
    }

    private IEnumerator Tumbar(Quaternion destino)
    {
        if (_palanca == null) yield break;

        // Starting from the current rotation lets an interrupted tilt ease on from wherever it
        // stopped.
        Quaternion inicio = _palanca.localRotation;
        float t = 0;
        while (t < _duracion)
        {
            t += Time.unscaledDeltaTime;
            // The clamp pins overshoot to 1. For example, t = 0.09 of 0.18 gives p = 0.5. With
            // _duracion ≤ 0 the loop is skipped and the stick snaps.
            float p = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / _duracion));
            _palanca.localRotation = Quaternion.Slerp(inicio, destino, p);
            yield return null;
        }
        // Lands exactly on the target despite frame steps.
        _palanca.localRotation = destino;
    }

    /// <summary>Todas a un tono apagado y una a uno vivo.</summary>
    private void Encender3D(int indice)
    {
        if (_flechas3D == null) return;
        if (_bloque == null) _bloque = new MaterialPropertyBlock();

        for (int i = 0; i < _flechas3D.Length; i++)
        {
            Renderer r = _flechas3D[i];
            if (r == null) continue;
            bool viva = i == indice;

            // Reading the renderer's block first keeps its other overrides, because the shared
            // block is overwritten for each renderer.
            r.GetPropertyBlock(_bloque);
            // Both colour names are set so the tint shows whether the shader uses _BaseColor or
            // _Color.
            _bloque.SetColor("_BaseColor", viva ? _colorEncendida : _colorApagada);
            _bloque.SetColor("_Color",  viva ? _colorEncendida : _colorApagada);
            r.SetPropertyBlock(_bloque);

            // Scales from the stored base, so repeated calls never accumulate.
            r.transform.localScale = _escalasBase[i] * (viva ? _escala3D : 1f);
        }
    }

    /// <summary>
    /// Passing null dims all four arrows.
    /// </summary>
    private void Encender(Graphic activa)
    {
        Tintar(_flechaArriba,    activa);
        Tintar(_flechaDerecha,   activa);
        Tintar(_flechaAbajo,     activa);
        Tintar(_flechaIzquierda, activa);
    }

    private void Tintar(Graphic flecha, Graphic activa)
    {
        if (flecha == null) return;
        // A reference comparison, so only the very arrow passed in is lit.
        bool viva = flecha == activa;
        flecha.color = viva ? Color.white : _apagada;
        flecha.transform.localScale = Vector3.one * (viva ? _escalaFlecha : 1f);
    }
}
