using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

/// <summary>
/// Activa o desactiva el postprocesado (bloom, viñeta, ajustes de color, profundidad de campo...)
/// de la cámara principal según el ajuste guardado `Ajustes.postProcesado`. Arranca con
/// [RuntimeInitializeOnLoadMethod] (sin escena) y se reaplica en cada carga de escena.
/// </summary>
public static class PostProceso
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Arrancar()
    {
        // Removing the handler before adding it keeps exactly one subscription, so a repeated
        // Arrancar never makes Aplicar run twice per scene load.
        SceneManager.sceneLoaded -= AlCargar;
        SceneManager.sceneLoaded += AlCargar;
        Aplicar();
    }

    static void AlCargar(Scene escena, LoadSceneMode modo) => Aplicar();

    public static void Aplicar()
    {
        Camera cam = Camera.main;
        // A scene without a main camera is skipped here; the next scene load tries again.
        if (cam == null) return;
        var datos = cam.GetComponent<UniversalAdditionalCameraData>();
        if (datos != null) datos.renderPostProcessing = SistemaGuardado.Ajustes.postProcesado;
    }
}
