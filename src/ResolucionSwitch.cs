/*
 * Registers a method that Unity runs once before the first scene loads; its body does nothing.
 */
using UnityEngine;

public static class ResolucionSwitch
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Inicializar() { }
}
