/*
 * Logs each save-button press, then saves through the shared FsSaveDataPlayerPrefs instance.
 */
using UnityEngine;

public class GuardaPartida : MonoBehaviour
{
    public void PulsarBotonGuardar()
    {
        Debug.Log("Ha pulsado el boton de guardar");
        FsSaveDataPlayerPrefs.instance.SavePlayerPrefs();
    }
}
