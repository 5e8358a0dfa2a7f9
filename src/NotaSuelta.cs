using UnityEngine;

/// <summary>
/// Nota suelta del minijuego de la partitura: colgada de una telaraña.
/// Mientras la telaraña la sostenga está estática y dormida; al romperse (su GO se destruye
/// solo), la nota cae por gravedad hasta que se fija en el pentagrama.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class NotaSuelta : MonoBehaviour
{
    [Tooltip("Telaraña que la aprisiona: al romperse (su GO se destruye), la nota cae.")]
    public Destructible telarana;

    Rigidbody2D _rb;
    public bool Libre { get; private set; }
    public bool Colocada { get; private set; }

    void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        // Simulation is off so it hangs still until released.
        _rb.simulated = false;
    }

    void Update()
    {
        // Unity's == treats a destroyed telarana as null, which triggers release. One never
        // assigned releases on the first frame. Colocada stops a fixed note from falling again.
        if (!Libre && !Colocada && telarana == null) Liberar();
    }

    void Liberar()
    {
        Libre = true;
        _rb.simulated = true;
        _rb.WakeUp();
    }

    /// <summary>La coloca en su sitio del pentagrama (ya no se mueve ni cae).</summary>
    public void Fijar(Vector3 posicion)
    {
        Colocada = true;
        // Simulation goes off before moving, so the note stays at the set position.
        _rb.simulated = false;
        transform.position = posicion;
    }
}
