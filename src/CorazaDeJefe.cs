using UnityEngine;

/// <summary>
/// La coraza del bicho final. Mientras la lleva, el rayo lo quema y lo desgasta, pero el Destello no lo alcanza.
/// Cuando le quedan pocos golpes, la coraza se rompe. Entonces aparecen las esquirlas, el sprite cambia al del
/// jefe sin coraza, se encienden sus ataques de la fase 2 y acelera. Desde ese momento el Destello sí lo alcanza.
/// Va sobre el prefab del BichoEstorbo final; el sprite sin coraza se asigna en el Inspector.
/// </summary>
[RequireComponent(typeof(BichoEstorbo))]
public class CorazaDeJefe : MonoBehaviour
{
    [Tooltip("Cuánto acelera al perder la coraza (multiplica su velocidad).")]
    public float aceleracion = 1.4f;
    [Tooltip("Dibujo del jefe SIN la coraza (fase 2).")]
    public Sprite spriteSinCoraza;

    [Tooltip("Color de las esquirlas de la coraza al reventar.")]
    public Color colorEsquirlas = new Color(0.7f, 0.88f, 1f, 1f);
    [Tooltip("Cuántas esquirlas salen al reventar.")]
    public int esquirlas = 36;

    [Tooltip("Lo que se enciende al romperse la coraza (sus ataques de la fase 2).")]
    public Behaviour[] activarAlRomper;

    private BichoEstorbo _bicho;
    private SpriteRenderer _sprite;
    private bool _rota;

    public bool Rota { get { return _rota; } }

    private void Awake()
    {
        _bicho = GetComponent<BichoEstorbo>();
        _sprite = GetComponent<SpriteRenderer>();
		_bicho.loQuemaElRayo = true;
		_bicho.elRayoLoDesgasta = true;
		_bicho.loAlcanzaElDestello = false;
        // The phase-2 attacks stay off until Romper turns them on.
        if (activarAlRomper != null)
            foreach (var c in activarAlRomper)
                if (c != null) c.enabled = false;
    }

    private void Update()
    {
        if (_rota || _bicho == null || _bicho.Ardiendo) return;
        int umbral = Mathf.Max(1, _bicho.golpesDeDestello);
        // Breaks once the remaining hits drop to max(1, golpesDeDestello) minus puntosDeCoraza.
        // With 3 and 1 it breaks at 2 hits left; with 3 and 0 it breaks at 3 left.
        if (_bicho.GolpesRestantes > umbral - Mathf.Max(0, _bicho.puntosDeCoraza)) return;
        Romper();
    }

    /// <summary>
    /// Revienta la coraza (una sola vez). El rayo deja de desgastarlo y el Destello pasa a alcanzarlo. Además
    /// acelera, suelta las esquirlas, cambia el sprite y enciende sus ataques de la fase 2.
    /// </summary>
    private void Romper()
    {
		// This is set first so Update never calls Romper a second time.
		_rota = true;
        _bicho.elRayoLoDesgasta = false;
        _bicho.loQuemaElRayo = false;
        _bicho.loAlcanzaElDestello = true;
        // Multiplies the current speed once, e.g. 2 × 1.4 = 2.8.
        _bicho.CambiarVelocidad(_bicho.velocidad * aceleracion);

        // The shard area comes from the armored sprite's bounds, so it is measured before the
        // sprite swap below. For example, 4×2 bounds give 1.8×0.9. With no SpriteRenderer the area
        // is 1.5×1.5 and the order is 37.
        Vector2 tamano = _sprite != null ? (Vector2)_sprite.bounds.size * 0.45f : Vector2.one * 1.5f;
        int orden = _sprite != null ? _sprite.sortingOrder + 2 : 37;
        DerrumbeDeMuro.RomperEnPiedras(transform.position, tamano, transform.position + Vector3.down * 0.3f,
                                       colorEsquirlas, esquirlas, orden);

        if (_sprite != null && spriteSinCoraza != null) _sprite.sprite = spriteSinCoraza;
        if (activarAlRomper != null)
            foreach (var c in activarAlRomper)
                if (c != null) c.enabled = true;

        GestorAudio.Crujido();
        GestorVibracion.Crujido();
        _bicho.RefrescarBarra();
    }
}
