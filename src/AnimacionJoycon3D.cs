using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dibuja el tutorial de voltear el mando: la figura 3D del Joy-Con vuelca un poco en la
/// dirección que toque y vuelve; la flecha de pantalla de esa dirección se enciende a la vez.
///
/// NO es un clon: se gira el pivote ya montado en el estudio (PivoteIzquierdo o PivoteDerecho)
/// y siempre desde la misma pose, con un Slerp suave, así que nunca salta. Se reintenta cada
/// frame hasta que el estudio tenga el pivote.
/// </summary>
public class AnimacionJoycon3D : MonoBehaviour
{
    /// <summary>
    /// El estudio donde está la figura montada. Se asigna en el Inspector o con <see cref="Configurar"/>.
    /// </summary>
    [SerializeField] private EstudioJoycon _estudio;
    /// <summary>Marcado = mando izquierdo; sin marcar = el derecho</summary>
    [Tooltip("Marcado = mando izquierdo; sin marcar = el derecho")]
    [SerializeField] private bool _mandoIzquierdo = true;

    [Header("Pose del mando")]
    /// <summary>
    /// Cuánto se tumba el mando hacia adelante, igual que en la solapa de las palancas.
    /// </summary>
    [Tooltip("Cuanto se tumba el mando hacia adelante, igual que en la solapa de las palancas")]
    [SerializeField] private float _inclinacionMando = 45f;

    [Header("Flechas de la direccion (UI)")]
    [SerializeField] private Graphic _flechaArriba;
    [SerializeField] private Graphic _flechaDerecha;
    [SerializeField] private Graphic _flechaAbajo;
    [SerializeField] private Graphic _flechaIzquierda;

    [Header("Movimiento")]
    /// <summary>
    /// Cuánto sube y baja la punta desde la pose tumbada (eje X local del pivote). Se SUMA a la
    /// inclinación: partiendo ya de 45+45 dejaría el mando plano.
    /// </summary>
    [Tooltip("Cuanto sube y baja la punta desde la pose tumbada (sumado a la inclinacion, 45+45 dejaria el mando plano)")]
    [SerializeField] private float _gradosVertical = 22f;
    [SerializeField] private float _grados = 45f;
    /// <summary>Segundos de ida (y de vuelta)</summary>
    [Tooltip("Segundos de ida (y de vuelta)")]
    [SerializeField] private float _duracion = 0.35f;
    /// <summary>Segundos aguantando la inclinacion</summary>
    [Tooltip("Segundos aguantando la inclinacion")]
    [SerializeField] private float _mantener = 0.35f;
    /// <summary>Segundos de descanso al volver al centro</summary>
    [Tooltip("Segundos de descanso al volver al centro")]
    [SerializeField] private float _pausa = 0.15f;

    /// <summary>Tinte de las flechas que no tocan</summary>
    [Tooltip("Tinte de las flechas que no tocan")]
    [SerializeField] private Color _apagada = new Color(1f, 1f, 1f, 0.28f);
    /// <summary>Cuanto crece la flecha de la direccion activa</summary>
    [Tooltip("Cuanto crece la flecha de la direccion activa")]
    [SerializeField] private float _escalaFlecha = 1.25f;

    private Transform _pivote;
    // Pose de partida del pivote (tumbado _inclinacionMando grados); todos los volcados parten de ella.
    private Quaternion _pose = Quaternion.identity;

    /// <summary>
    /// Conecta el estudio que trae la figura montada, el lado y las flechas de la direccion.
    /// </summary>
    public void Configurar(EstudioJoycon estudio, bool mandoIzquierdo, Graphic arriba = null, Graphic derecha = null, Graphic abajo = null, Graphic izquierda = null)
    {
        // Only stores values. Bailar reads the arrows when it starts, and a pivot once found is
        // kept, so call this before enabling or re-enable afterwards.
        _estudio = estudio;
        _mandoIzquierdo = mandoIzquierdo;
        _flechaArriba = arriba;
        _flechaDerecha = derecha;
        _flechaAbajo = abajo;
        _flechaIzquierda = izquierda;
    }

    private void OnEnable()
    {
        // Each enable restarts the dance from the first step.
        StartCoroutine(Bailar());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        // Leaves every arrow dimmed at normal size.
        Encender(null);
    }

    private System.Collections.IEnumerator Bailar()
    {
        // Arriba, derecha, abajo, izquierda, volviendo al centro tras cada uno.
        var pasos = new (Vector3 Giro, Graphic Flecha)[]
        {
            (new Vector3(-_gradosVertical, 0f, 0f), _flechaArriba),
            (new Vector3(0f, 0f, -_grados), _flechaDerecha),
            (new Vector3(_gradosVertical, 0f, 0f), _flechaAbajo),
            (new Vector3(0f, 0f, _grados), _flechaIzquierda)
        };

        // Hasta que el estudio tenga el pivote del lado correcto; se reintenta cada frame.
        while (_pivote == null)
        {
            if (_estudio != null)
                _pivote = _mandoIzquierdo ? _estudio.PivoteIzquierdo : _estudio.PivoteDerecho;
            // Yields only while still missing, so no frame is lost once the pivot appears.
            if (_pivote == null)
                yield return null;
        }

        // El volcado se gira SIEMPRE desde la pose, no acumulado, y vuelve a ella al terminar:
        // así el mando no deriva nunca por mucho que se repitan los pasos.
        _pose = Quaternion.Euler(_inclinacionMando, 0f, 0f);
        // Snapping to the pose at each start also undoes a tilt left halfway by a disable.
        _pivote.localRotation = _pose;

        while (true)
        {
            // Each step takes 0.35 + 0.35 + 0.35 + 0.15 = 1.2 s, so a full lap takes 4.8 s.
            foreach (var paso in pasos)
            {
                Encender(paso.Flecha);
                // The tilt is multiplied on the left, so it turns about the parent's axes. For the
                // X tilts this simply adds to the pose: 45 − 22 = 23° up and 45 + 22 = 67° down.
                yield return Girar(Quaternion.Euler(paso.Giro) * _pose);
                // Realtime waits and unscaledDeltaTime keep the tutorial moving while timeScale is
                // 0.
                yield return new WaitForSecondsRealtime(_mantener);
                yield return Girar(_pose);
                Encender(null);
                yield return new WaitForSecondsRealtime(_pausa);
            }
        }
    }

    private System.Collections.IEnumerator Girar(Quaternion destino)
    {
        if (_pivote == null) yield break;
        var inicio = _pivote.localRotation;
        var t = 0f;
        while (t < _duracion)
        {
            t += Time.unscaledDeltaTime;
            var paso = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / _duracion));
            _pivote.localRotation = Quaternion.Slerp(inicio, destino, paso);
            yield return null;
        }
        // Ends exactly on the target. With _duracion ≤ 0 the loop is skipped and it snaps straight
        // there.
        _pivote.localRotation = destino;
    }

    private void Encender(Graphic activa)
    {
        Tintar(_flechaArriba, activa);
        Tintar(_flechaDerecha, activa);
        Tintar(_flechaAbajo, activa);
        Tintar(_flechaIzquierda, activa);
    }

    private void Tintar(Graphic flecha, Graphic activa)
    {
        if (flecha == null) return;
        // Compared by reference: a null active arrow dims all four.
        var esta = flecha == activa;
        flecha.color = esta ? Color.white : _apagada;
        // Overwrites any scale set in the editor with one or _escalaFlecha.
        flecha.transform.localScale = Vector3.one * (esta ? _escalaFlecha : 1f);
    }
}
