using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// Mapa de botones del pad con la disposición Nintendo:
///
///   · A = botón Este, B = botón Sur, X = botón Norte, Y = botón Oeste.
///   · Aceptar = A, Cancelar = B.
///
/// Uso: BotonesMando.A(pad), BotonesMando.B(pad), BotonesMando.X(pad),
///      BotonesMando.Y(pad), BotonesMando.Aceptar(pad), BotonesMando.Cancelar(pad)
/// </summary>
public static class BotonesMando
{
    /// <summary>Botón A: Este.</summary>
    public static ButtonControl A(Gamepad pad) => pad.buttonEast;

    /// <summary>Botón B: Sur.</summary>
    public static ButtonControl B(Gamepad pad) => pad.buttonSouth;

    /// <summary>Botón X: Norte.</summary>
    public static ButtonControl X(Gamepad pad) => pad.buttonNorth;

    /// <summary>Botón Y: Oeste.</summary>
    public static ButtonControl Y(Gamepad pad) => pad.buttonWest;

    /// <summary>
    /// Accept and cancel follow A and B, so remapping those buttons also moves confirmation and
    /// cancellation.
    /// </summary>
    public static ButtonControl Aceptar(Gamepad pad) => A(pad);
    public static ButtonControl Cancelar(Gamepad pad) => B(pad);
}
