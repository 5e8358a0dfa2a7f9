using UnityEngine;

/// <summary>
/// Revela una imagen cuando otro cristal se activa: al iluminar uno, se revela una imagen
/// haciéndose la luz. Aparece con un fundido suave, pensado para los nudos de la telaraña
/// gigante. No depende de nada del orquestador: lee el estado del cristal.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class ImagenAlActivar : MonoBehaviour
{
    [Tooltip("Cristal que la revela. Si se deja vacío lo busca en el padre.")]
    public Cristal cristal;
    [Tooltip("Velocidad del fundido (alfa por segundo).")]
    public float velocidadFundido = 3f;
    [Tooltip("Alfa al quedar visible.")]
    public float alfaVisible = 1f;
    [Tooltip("Invertido: visible mientras el cristal DUERME y se desvanece al activarse (nudos de la telaraña gigante).")]
    public bool invertir;

    SpriteRenderer _sr;
    float _alfa;

    void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        if (cristal == null) cristal = GetComponentInParent<Cristal>();
        // Starts at the resting value so an inverted image is already visible on the first frame
        // instead of fading in.
        _alfa = invertir ? alfaVisible : 0f;
        Aplicar();
    }

    void Update()
    {
        if (cristal == null) return;
        // The inequality works as an XOR: with invertir off the image shows while the crystal is
        // not Dormido, and with it on the image shows while the crystal is Dormido.
        float objetivo = (cristal.Estado != EstadoCristal.Dormido) != invertir ? alfaVisible : 0f;
        _alfa = Mathf.MoveTowards(_alfa, objetivo, velocidadFundido * Time.deltaTime);
        Aplicar();
    }

    void Aplicar()
    {
        var c = _sr.color;
        c.a = _alfa;
        _sr.color = c;
        // Below 0.01 alpha the renderer is disabled; it is only toggled when the state changes.
        bool visible = _alfa > 0.01f;
        if (_sr.enabled != visible) _sr.enabled = visible;
    }
}
