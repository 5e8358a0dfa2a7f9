using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Una piedra que se puede COGER con el poder de viento.
///
/// Mientras va cogida se mueve hacia el punto objetivo (`Coger` / `Seguir`) sin gravedad;
/// al soltarla (`Soltar`) cae con una gravedad reducida y se posa al tocar terreno fijo
/// por arriba, al quedarse quieta o al llegar a la altura del borde inferior del encuadre.
///
/// Necesita un Rigidbody2D (se añade solo si falta); para que se arrastre debe ser dinámico.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class CogibleConViento : MonoBehaviour
{
    public static readonly List<CogibleConViento> Instancias = new List<CogibleConViento>();

    [Tooltip("Distancia al cursor de viento a la que se puede coger.")]
    public float radioAgarre = 1.1f;

    [Tooltip("Rapidez con la que se va al cursor mientras va cogido (más = más pegado).")]
    public float rigidezAgarre = 14f;

    [Tooltip("Velocidad máxima mientras va cogido (que no atraviese muros de un tirón).")]
    public float velocidadMaxima = 12f;

    [Tooltip("Gravedad de la caída al soltarlo.")]
    public float gravedadCaida = 0.5f;

    [Tooltip("Altura sobre el borde inferior del encuadre a la que se posa si no encuentra nada debajo.")]
    public float alturaSuelo = 0.9f;

    Rigidbody2D _rb;
    float _gravedadOriginal;
    Vector2 _objetivo;
    float _tiempoCayendo;

    public bool Cogido { get; private set; }
    public bool Cayendo { get; private set; }

    void Awake() { _rb = GetComponent<Rigidbody2D>(); }

    void OnEnable()  { Instancias.Add(this); }
    void OnDisable()
    {
        Instancias.Remove(this);
        // Held or falling, its gravity is the grab's or the fall's: the saved one comes back.
        if (Cogido || Cayendo) _rb.gravityScale = _gravedadOriginal;
        Cogido = false;
        Cayendo = false;
    }

    /// <summary>La piedra más cercana al punto dentro de su radio de agarre, o null.</summary>
    public static CogibleConViento MasCercano(Vector2 punto)
    {
        CogibleConViento mejor = null;
        float mejorD = float.MaxValue;
        for (int i = 0; i < Instancias.Count; i++)
        {
            var c = Instancias[i];
            if (c == null || !c.isActiveAndEnabled) continue;
            // Uses the body's position when there is one, since that is what FixedUpdate moves.
            float d = Vector2.Distance(punto, c._rb != null ? c._rb.position : (Vector2)c.transform.position);
            // With equal distances, the first one in the list is kept.
            if (d <= c.radioAgarre && d < mejorD) { mejor = c; mejorD = d; }
        }
        return mejor;
    }

    /// <summary>Se cuelga de la estela: a partir de ahora va al punto objetivo.</summary>
    public void Coger(Vector2 objetivo)
    {
        // Gravity is saved only on a fresh grab. Grabbing again during a fall must not save the
        // reduced fall gravity as the original.
        if (!Cogido && !Cayendo) _gravedadOriginal = _rb.gravityScale;
        Cogido = true;
        Cayendo = false;
        _objetivo = objetivo;
        _rb.gravityScale = 0f;
        _rb.WakeUp();
    }

    public void Seguir(Vector2 objetivo) { _objetivo = objetivo; }

    /// <summary>Se suelta: cae con la gravedad reducida y se posa donde pare.</summary>
    public void Soltar()
    {
        if (!Cogido) return;
        Cogido = false;
        Cayendo = true;
        _tiempoCayendo = 0f;
        _rb.gravityScale = gravedadCaida;
        _rb.WakeUp();
    }

    void FixedUpdate()
    {
        if (Cogido)
        {
            // Speed proportional to distance. Example: 0.5 away × 14 = 7 u/s; from 1 away, 14 is
            // capped to 12.
            Vector2 vel = (_objetivo - _rb.position) * rigidezAgarre;
            if (vel.magnitude > velocidadMaxima) vel = vel.normalized * velocidadMaxima;
            _rb.linearVelocity = vel;
            return;
        }
        if (!Cayendo) return;

        _tiempoCayendo += Time.fixedDeltaTime;

        // Sin nada debajo: se posa a la altura del borde inferior del encuadre.
        // Referido a la cámara, porque las escenas no tienen una Y absoluta fija.
        var cam = Camera.main;
        if (cam != null && cam.orthographic)
        {
            // Example: camera at y 0 with orthographicSize 5 gives a floor at -5 + 0.9 = -4.1.
            float suelo = cam.transform.position.y - cam.orthographicSize + alturaSuelo;
            // Only while descending, so a stone still moving up through that height is not
            // stopped.
            if (_rb.position.y <= suelo && _rb.linearVelocity.y <= 0f)
            { _rb.position = new Vector2(_rb.position.x, suelo); Posar(); return; }
        }
        // The 0.25 s margin keeps the stone from settling at the start of the fall, while its
        // vertical speed is still near 0.
        if (_tiempoCayendo > 0.25f && Mathf.Abs(_rb.linearVelocity.y) < 0.05f)
            Posar();
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (!Cayendo) return;
        // Solo posa sobre superficies fijas (el terreno); chocar con otro cuerpo que se
        // mueve, como otra piedra cayendo, no la detiene.
        if (col.rigidbody != null && col.rigidbody.bodyType != RigidbodyType2D.Static) return;
        // Solo los choques por arriba (la cara de arriba del terreno, no una pared lateral).
        for (int i = 0; i < col.contactCount; i++)
        {
            // Only contacts with a normal mostly upward (within 60° of vertical) count as floor.
            if (col.GetContact(i).normal.y > 0.5f) { Posar(); return; }
        }
    }

    void Posar()
    {
        Cayendo = false;
        // Restores the gravity saved in Coger.
        _rb.gravityScale = _gravedadOriginal;
        _rb.linearVelocity = Vector2.zero;
    }
}
