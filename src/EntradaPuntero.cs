using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Puntero de UI unificado: clic de ratón en PC y toque en pantallas
/// táctiles.
/// </summary>
public static class EntradaPuntero
{
    public static bool PulsadoEsteFrame
    {
        get
        {
            // Primero ratón y luego táctil.
            var raton = Mouse.current;
            if (raton != null && raton.leftButton.wasPressedThisFrame) return true;
            var toque = Touchscreen.current;
            if (toque != null && toque.primaryTouch.press.wasPressedThisFrame) return true;
            return false;
        }
    }

    public static Vector2 Posicion
    {
        get
        {
            // Touch wins only while a finger is down, the reverse of the click order. Otherwise
            // the mouse is used, or zero when neither device exists.
            var toque = Touchscreen.current;
            if (toque != null && toque.primaryTouch.press.isPressed)
                return toque.primaryTouch.position.ReadValue();
            var raton = Mouse.current;
            if (raton != null) return raton.position.ReadValue();
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Índice del primer texto cuyo rectángulo (mitad de ancho y alto dadas,
    /// alrededor de su centro) contiene el puntero, o -1 si ninguno.
    /// </summary>
    public static int TextoBajoPuntero(Text[] textos, float mitadAncho = 260f, float mitadAlto = 42f)
    {
        Vector2 p = Posicion;
        for (int i = 0; i < textos.Length; i++)
        {
            if (textos[i] == null) continue;
            // A null camera matches a screen-space overlay canvas. The test box has a fixed size
            // around the text's local origin, not its real rectangle, and the first match in array
            // order wins.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    textos[i].rectTransform, p, null, out Vector2 lp)
                && Mathf.Abs(lp.x) < mitadAncho && Mathf.Abs(lp.y) < mitadAlto)
                return i;
        }
        return -1;
    }

    public static Vector2 PosicionMundo(Camera cam)
    {
        // Pantalla → mundo de la cámara: la profundidad es la distancia de
        // la cámara al plano Z = 0.
        Vector3 m = cam.ScreenToWorldPoint(
            new Vector3(Posicion.x, Posicion.y, -cam.transform.position.z));
        return new Vector2(m.x, m.y);
    }
}
