/*
 * Matches loose notes to the slots of the sibling ConstelacionCristales by index, so note i only
 * fits slot i. Each frame until all are placed, it resets the LightSensitive of unfilled slots
 * unless already Activado. Any free note dropped within radioColocacion of its slot is fixed
 * there: its sprite and tint are copied into the slot's AnimacionCuadros and the note is hidden.
 * Once every slot is filled, the pista is enabled. After that, the alpha fade still runs every
 * frame.
 */
using UnityEngine;

[RequireComponent(typeof(ConstelacionCristales))]
public class ColocadorDeNotas : MonoBehaviour
{
    [Tooltip("Notas sueltas repartidas por la pantalla (en sus telarañas).")]
    public NotaSuelta[] notas;
    [Tooltip("Distancia a un hueco libre para que la nota se fije.")]
    public float radioColocacion = 0.8f;
    [Tooltip("Alfa del hueco en fantasma (aún sin su nota).")]
    public float alfaFantasma = 0.22f;
    [Tooltip("Pista melódica del grupo: empieza desactivada y arranca al colocar las 5.")]
    public PistaMelodica pista;

    public bool TodoColocado { get; private set; }

    private ConstelacionCristales _puzzle;
    private SpriteRenderer[] _visuales;
    private bool[] _lleno;

    private void Awake()
    {
        _puzzle = GetComponent<ConstelacionCristales>();
        // Depends on cristales being assigned before Awake; _visuales and _lleno share its length,
        // and a slot without an AnimacionCuadros child keeps a null visual that the fade loop
        // skips.
        int n = _puzzle.cristales.Length;
        _visuales = new SpriteRenderer[n];
        _lleno = new bool[n];
        for (int i = 0; i < n; i++)
        {
            AnimacionCuadros anim = _puzzle.cristales[i].GetComponentInChildren<AnimacionCuadros>();
            if (anim != null)
            {
                _visuales[i] = anim.GetComponent<SpriteRenderer>();
            }
        }
    }

    private void Update()
    {
        if (!TodoColocado)
        {
            // Un hueco sin su nota no cuenta: su cristal se reinicia mientras no esté activado.
            for (int i = 0; i < _lleno.Length; i++)
            {
                if (_lleno[i])
                {
                    continue;
                }
                // An empty slot is told to Reiniciar every frame, unless its LightSensitive is
                // already Activado.
                LightSensitive sens = _puzzle.cristales[i].GetComponent<LightSensitive>();
                if (sens != null && !sens.Activado)
                {
                    sens.Reiniciar();
                }
            }

            if (notas != null)
            {
                for (int i = 0; i < notas.Length && i < _lleno.Length; i++)
                {
                    NotaSuelta nota = notas[i];
                    // Cada nota va a su hueco: se fija al soltarla cerca de él.
                    if (nota == null || !nota.Libre || nota.Colocada || _lleno[i])
                    {
                        continue;
                    }
                    Transform hueco = _puzzle.cristales[i].transform;
                    if (Vector2.Distance(nota.transform.position, hueco.position) > radioColocacion)
                    {
                        continue;
                    }

                    // El cristal del hueco pinta el sprite de la nota.
                    SpriteRenderer img = nota.GetComponentInChildren<SpriteRenderer>();
                    AnimacionCuadros anim = _puzzle.cristales[i].GetComponentInChildren<AnimacionCuadros>();
                    if (img != null && anim != null)
                    {
                        anim.cuadros = new Sprite[] { img.sprite };
                        _visuales[i].sprite = img.sprite;
                        Color c = _visuales[i].color;
                        // Keeps the slot's current ghost alpha, so the fade loop raises it to 1
                        // gradually instead of popping.
                        _visuales[i].color = new Color(img.color.r, img.color.g, img.color.b, c.a);
                    }

                    nota.Fijar(hueco.position);
                    nota.gameObject.SetActive(false);
                    // A filled slot is also skipped by the reset loop on later frames.
                    _lleno[i] = true;
                    GestorAudio.Chispa();
                    GestorVibracion.Cristal();
                }
            }

            // Todo colocado cuando cada hueco tiene su nota: arranca la pista.
            bool todos = true;
            for (int i = 0; i < _lleno.Length; i++)
            {
                if (!_lleno[i])
                {
                    todos = false;
                }
            }
            if (todos)
            {
                TodoColocado = true;
                if (pista != null)
                {
                    pista.enabled = true;
                }
            }
        }

        // Los huecos libres siguen en fantasma — incluso si girando el cristal dueño
        // se ha apagado, la silueta vuelve: que quede claro que sigue por resolver.
        for (int i = 0; i < _visuales.Length; i++)
        {
            if (_visuales[i] == null)
            {
                continue;
            }
            // At 2.5 alpha per second, a slot going from the 0.22 ghost to 1 takes 0.78 / 2.5 ≈
            // 0.31 s.
            float objetivo = _lleno[i] ? 1f : alfaFantasma;
            Color c = _visuales[i].color;
            c.a = Mathf.MoveTowards(c.a, objetivo, 2.5f * Time.deltaTime);
            _visuales[i].color = c;
        }
    }
}
