using System.Collections;
using UnityEngine;

/// <summary>
/// Barrera de ramas que cierra el paso hasta que se resuelve la constelación
/// (<see cref="ConstelacionCristales.barrera"/>). Al abrirse deja de bloquear (su Obstaculo y
/// sus colliders se apagan) y sus ramas se desvanecen.
/// </summary>
public class BarreraRamas : MonoBehaviour
{
    /// <summary>Segundos que tardan las ramas en desvanecerse.</summary>
    private const float DuracionFundido = 1.2f;

    /// <summary>Abre la barrera: deja de bloquear al momento y se desvanece.</summary>
    public void Abrir()
    {
        foreach (var obstaculo in GetComponentsInChildren<Obstaculo>()) obstaculo.enabled = false;
        foreach (var collider in GetComponentsInChildren<Collider2D>()) collider.enabled = false;
        StartCoroutine(Desvanecer());
    }

    private IEnumerator Desvanecer()
    {
        SpriteRenderer[] ramas = GetComponentsInChildren<SpriteRenderer>();
        float[] alfas = new float[ramas.Length];
        for (int i = 0; i < ramas.Length; i++) alfas[i] = ramas[i].color.a;
        for (float t = 0f; t < 1f; t += Time.deltaTime / DuracionFundido)
        {
            for (int i = 0; i < ramas.Length; i++)
            {
                Color c = ramas[i].color;
                c.a = alfas[i] * (1f - t);
                ramas[i].color = c;
            }
            yield return null;
        }
        // Ya del todo invisible, la barrera se retira.
        gameObject.SetActive(false);
    }
}
