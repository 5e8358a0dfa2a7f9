using UnityEngine;

/// <summary>
/// Combate de jefe con cámara clavada.
///
/// Mientras el jefe esté VIVO (despierto y sin arder), la cámara se fija en
/// un punto del mundo: el Nivel 55 solo se mueve en horizontal y el combate
/// con Zabuko tiene que caber ENTERO en pantalla. Al arder el jefe la cámara
/// se libera y SeguirCamara retoma el foco.
///
/// El anclaje es por ESCENA: un componente de la propia escena, porque cada
/// nivel tendrá su jefe en su sitio. Exige un BichoEstorbo en el mismo objeto.
/// </summary>
[RequireComponent(typeof(BichoEstorbo))]
public class CombateDeJefe : MonoBehaviour
{
    [Tooltip("Dónde se clava la cámara durante el combate (x en unidades de mundo; la y se conserva salvo que se marque 'fijarTambienY'). En el N55: 62,01.")]
    public Vector2 posicionCamara = new Vector2(62.01f, 0f);
    [Tooltip("Fijar también la y de la cámara (normalmente no hace falta: los niveles anchos solo se desplazan en horizontal).")]
    public bool fijarTambienY;

    private BichoEstorbo _jefe;
    private bool _enCombate;

    private void Awake()
    {
        _jefe = GetComponent<BichoEstorbo>();
    }

    private void Update()
    {
        if (_jefe == null) return;
        // Combate = jefe ni dormido ni ardiendo. Borde de subida → clavar;
        // al arder → soltar.
        bool combate = !_jefe.Dormido && !_jefe.Ardiendo;
        // Fijar runs only on the rising edge, once per fight, not every frame.
        if (combate && !_enCombate)
        {
            _enCombate = true;
            var seguir = SeguirCamara.Instancia;
            if (seguir != null) seguir.Fijar(posicionCamara, fijarTambienY);
        }
        else if (!combate && _enCombate && _jefe.Ardiendo)
        {
            // Solo se suelta por muerte real (ardiendo); dormirse a media
            // pelea NO libera la cámara. Si el objeto se desactiva o se
            // destruye, Liberar() devuelve la cámara igualmente.
            Liberar();
        }
    }

    private void OnDisable() => Liberar();
    private void OnDestroy() => Liberar();

    private void Liberar()
    {
        // This guard makes Liberar idempotent: OnDisable followed by OnDestroy releases the camera
        // once. A re-enabled boss that is still awake fixes it again.
        if (!_enCombate) return;
        _enCombate = false;
        var seguir = SeguirCamara.Instancia;
        if (seguir != null) seguir.Liberar();
    }

    // Vista previa del encuadre en la escena.
    private void OnDrawGizmosSelected()
    {
        var cam = Camera.main;
        // Without a main camera the preview falls back to a half height of 5 and a 16:9 aspect.
        float semiAlto = cam != null ? cam.orthographicSize : 5f;
        float semiAncho = semiAlto * (cam != null ? cam.aspect : 16f / 9f);
        // Unless Y is fixed, the preview uses the camera's current Y, matching what the fight
        // keeps.
        float yC = fijarTambienY ? posicionCamara.y : (cam != null ? cam.transform.position.y : 0f);
        Gizmos.color = new Color(1f, 0.85f, 0.3f, 0.9f);
        Gizmos.DrawWireCube(new Vector3(posicionCamara.x, yC, 0f),
                            new Vector3(semiAncho * 2f, semiAlto * 2f, 0f));
    }
}
