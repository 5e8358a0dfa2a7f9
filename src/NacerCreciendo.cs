using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Light2D = UnityEngine.Rendering.Universal.Light2D;

/// <summary>
/// El nacimiento de Lumi: nada más exista, su cuerpo crece a su tamaño y, a la
/// vez, un pulso de luz ensancha y se apaga ("al nacer crece y su luz crece
/// también"). Al activarse guarda la escala final de su Transform, se encoge y
/// crece a ella; a la vez crea una luz puntual que revienta y se desvanece.
/// Es un componente aparte para no tocar ComportamientoLumi, que ya gestiona
/// su propia luz y el Rigidbody.
///
/// Montaje (en vivo): añadirlo a Lumi_1; la luz del nacimiento se crea y se
/// destruye sola.
/// </summary>
public class NacerCreciendo : MonoBehaviour
{
    [Tooltip("Segundos que tarda en llegar a su tamaño.")]
    public float duracion = 0.7f;

    [Tooltip("Cuánto se pasa de su tamaño antes de asentarse (0,25 = un 25 % más grande un instante).")]
    public float rebote = 0.25f;

    [Tooltip("Color del golpe de luz al nacer.")]
    public Color colorLuz = new Color(0.75f, 0.95f, 1f);

    [Tooltip("Intensidad de la luz al nacer; se apaga en 'duracion' segundos.")]
    public float intensidadLuz = 2.2f;

    Vector3 _escalaFinal;
    bool _leida;

    void OnEnable()
    {
        if (!Application.isPlaying) return;    // en el editor no hay animación: se queda en su escala
        // The final scale is read only on the first enable. Reading it on a later enable could
        // capture a scale left shrunken by an interrupted growth.
        if (!_leida)
        {
            _escalaFinal = transform.localScale;
            _leida = true;
        }
        StopAllCoroutines();
        StartCoroutine(Crecer());
    }

    IEnumerator Crecer()
    {
        transform.localScale = _escalaFinal * 0.05f;

        // Luz puntual hija, en el mismo sitio: se crea y se destruye sola. La de un crecimiento
        // cortado al desactivarse se quita antes.
        var previa = transform.Find("LuzNacer");
        if (previa != null) Destroy(previa.gameObject);
        var go = new GameObject("LuzNacer");
        go.transform.SetParent(transform, false);
        var luz = go.AddComponent<Light2D>();
        luz.shadowsEnabled = false;
        luz.lightType = Light2D.LightType.Point;
        luz.color = colorLuz;
        luz.pointLightInnerRadius = 0f;
        luz.pointLightOuterRadius = 3f;
        luz.intensity = intensidadLuz;

        float t = 0f;
        while (t < duracion)
        {
            t += Time.deltaTime;
            // The divisor has a floor of 0.05 s, so a duracion at or near zero cannot divide by
            // zero.
            float v = Mathf.Clamp01(t / Mathf.Max(0.05f, duracion));

            // Cuerpo: asomo rápido con rebote (seno que empieza y acaba
            // en 0 para no dar tirones al aterrizar).
            float e = 1f - Mathf.Pow(1f - v, 3f);          // ease-out
            // The overshoot factor is 1 at both ends. With rebote 0.25 at v = 0.5 it is 1 +
            // 0.25·1·0.5 = 1.125.
            float pasarse = 1f + rebote * Mathf.Sin(v * Mathf.PI) * (1f - v);
            transform.localScale = _escalaFinal * Mathf.Lerp(0.05f, 1f, e) * pasarse;

            // Luz: se desvanece del todo en 'duracion'.
            luz.intensity = intensidadLuz * (1f - v);
            yield return null;
        }
        // The loop can end a frame past duracion, so the exact final scale is set before the light
        // is removed.
        transform.localScale = _escalaFinal;
        Destroy(go);
    }
}
