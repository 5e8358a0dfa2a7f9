using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// La reina lanza alúas desde su boca (el prefab Bicho_Alua_Persecucion): cada una persigue a
/// Lumi. Solo dispara cuando la reina está DESPIERTA, con Lumi fuera de casa y a su alcance, y
/// con un máximo de alúas vivas a la vez. Al destruirse el lanzador, las vivas arden.
///
/// Cuelga AL LADO del BichoEstorbo de la reina; la boca se voltea con el sprite.
/// </summary>
[RequireComponent(typeof(BichoEstorbo))]
public class LanzadorDeAluas : MonoBehaviour
{
    [Tooltip("Prefab de la alúa (Assets/Prefabs/Bichos/Bicho_Alua_Persecucion).")]
    public GameObject prefabAlua;

    [Tooltip("Segundos entre alúa y alúa, contados desde que la reina DESPIERTA: la primera sale a 'cadencia' segundos del despertar y luego una cada 'cadencia' (Irene, 2-sep).")]
    public float cadencia = 10f;

    [Tooltip("Cuántas alúas puede haber vivas a la vez.")]
    public int maximoVivas = 3;

    [Tooltip("Solo suelta alúas si Lumi está a esta distancia o menos.")]
    public float alcance = 18f;

    [Tooltip("Dónde está la BOCA en el sprite de la reina, en unidades del sprite sin escalar (x positiva = hacia donde mira; se voltea sola cuando va a la izquierda).")]
    public Vector2 boca = new Vector2(0.9f, -0.02f);

    [Tooltip("Escala de cada alúa (el prefab nace a 1).")]
    public float escalaAlua = 2.2f;

    // ---------------------------------------------------------------
    private BichoEstorbo _bicho;
    private SpriteRenderer _sprite;
    private ComportamientoLumi _lumi;
    private readonly List<BichoEstorbo> _vivas = new List<BichoEstorbo>();
    private float _proxima;
    private bool _despierta;

    private void Start()
    {
        _bicho = GetComponent<BichoEstorbo>();
        _sprite = GetComponent<SpriteRenderer>();
        if (_sprite == null) _sprite = GetComponentInChildren<SpriteRenderer>();
        _lumi = FindFirstObjectByType<ComportamientoLumi>();
    }

    private void Update()
    {
        if (_bicho == null || _lumi == null || prefabAlua == null) return;

        // Pruning runs every frame, even while the queen sleeps, so a burnt or destroyed alúa
        // frees its slot.
        _vivas.RemoveAll(a => a == null || a.Ardiendo);
        // Once _despierta is set it stays set. If the queen sleeps again, the timer keeps running
        // and is not restarted.
        if (_bicho.Dormido || _bicho.Ardiendo || _lumi.EnCasa) return;

        if (!_despierta)
        {
            // Despierta ahora mismo: empieza a contar la cadencia desde aquí (no dispara en
            // el mismo frame — un aviso a la vez, y con tiempo de verla venir).
            _despierta = true;
            _proxima = Time.time + Mathf.Max(0.5f, cadencia);
        }
        // When Lumi is out of range, _proxima is not moved forward. The next alúa leaves as soon
        // as Lumi comes back in range.
        if (Time.time < _proxima || _vivas.Count >= maximoVivas) return;
        if (Vector2.Distance(_lumi.transform.position, transform.position) > alcance) return;

        // The 0.5 s floor stops a zero or negative cadence from firing every frame.
        _proxima = Time.time + Mathf.Max(0.5f, cadencia);
        Soltar();
    }

    private void Soltar()
    {
        bool flip = _sprite != null && _sprite.flipX;
        // TransformPoint applies the queen's scale, so boca is in unscaled sprite units. For
        // example, boca.x = 0.9 at scale 2 puts the mouth 1.8 u ahead.
        Vector3 aqui = transform.TransformPoint(new Vector3(flip ? -boca.x : boca.x, boca.y, 0f));

        // Alúas hang from the queen's parent, so they don't inherit her flip or scale and aren't
        // destroyed with her. OnDestroy burns them instead.
        GameObject go = Instantiate(prefabAlua, aqui, Quaternion.identity, transform.parent);
        go.name = "Alua";
        // This sets an absolute scale, replacing the prefab's own.
        go.transform.localScale = Vector3.one * escalaAlua;

        BichoEstorbo b = go.GetComponent<BichoEstorbo>();
        if (b != null)
        {
            b.movimiento = BichoEstorbo.Movimiento.Persecucion;
            b.rumbo = (Vector2)_lumi.transform.position - (Vector2)aqui;
            // La reina ya ha despertado: la alúa se enciende sola, sin esperar otra luz.
            b.duermeHastaQueLeDaLaLuz = false;
            b.despiertaConLumiCerca = false;
            // Only alúas carrying BichoEstorbo are tracked, so any others never count toward
            // maximoVivas.
            _vivas.Add(b);
        }
        GestorAudio.GritoHormigaCorto();
        GestorVibracion.Crujido();
    }

    private void OnDestroy()
    {
        foreach (BichoEstorbo b in _vivas)
            if (b != null && !b.Ardiendo) b.Arder();
        _vivas.Clear();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.6f, 0.6f, 0.25f);
        Gizmos.DrawWireSphere(transform.position, alcance);
    }
}
