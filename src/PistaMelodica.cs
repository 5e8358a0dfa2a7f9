using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Repite la melodía en bucle como pista: cada tanto, los cristales del puzzle se encienden
/// de a uno, en orden, con su nota. Se detiene al resolverse.
/// No mueve nada de los cristales: solo les pide pista.
/// </summary>
[RequireComponent(typeof(ConstelacionCristales))]
public class PistaMelodica : MonoBehaviour
{
    [Tooltip("Segundos entre repeticiones de la frase.")]
    public float intervalo = 7f;
    [Tooltip("Segundos entre nota y nota de la frase.")]
    public float cadencia = 0.5f;
    [Tooltip("Espera inicial antes de la primera frase (que el jugador llegue y mire).")]
    public float esperaInicial = 2.5f;

    ConstelacionCristales _puzzle;

    void Awake()
    {
        _puzzle = GetComponent<ConstelacionCristales>();
    }

    void Start()
    {
        StartCoroutine(Cantar());
    }

    IEnumerator Cantar()
    {
        yield return new WaitForSeconds(esperaInicial);
        var notas = new List<Cristal>(_puzzle.cristales);
        // Sorted by indiceOrden rather than array order so the hint plays the solution sequence;
        // empty slots go last. Only the copy is sorted.
        notas.Sort((a, b) => a == null || b == null ? (a == null).CompareTo(b == null)
                                                    : a.indiceOrden.CompareTo(b.indiceOrden));
        while (!_puzzle.Completado)
        {
            foreach (var c in notas)
            {
                // Checked before every note so the hint stops mid-phrase once solved.
                if (_puzzle.Completado) yield break;
                // Notes are skipped while time is stopped; WaitForSeconds uses scaled time.
                if (Time.timeScale > 0f && c != null)
                {
                    c.MostrarPista();
                    // A negative gradoNota falls back to the order index as the note.
                    GestorAudio.NotaCristal(c.gradoNota >= 0 ? c.gradoNota : c.indiceOrden);
                }
                yield return new WaitForSeconds(cadencia);
            }
            yield return new WaitForSeconds(intervalo);
        }
    }
}
