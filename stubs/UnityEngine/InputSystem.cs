// Stand-in for the Unity Input System package (UnityEngine.InputSystem): devices and controls as
// plain state that the host sets between frames; no real devices are read.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>Host side: what every control of the stand-in does at the end of a frame and on reset.</summary>
    internal interface IHostControl
    {
        /// <summary>The current state becomes the state "at the end of the previous frame".</summary>
        void EndFrame();
        /// <summary>Released, at rest, nothing held over from before.</summary>
        void Release();
    }

    /// <summary>A control that reads as a value of type <typeparamref name="TValue"/>.</summary>
    public abstract class InputControl<TValue> : IHostControl where TValue : struct
    {
        internal InputControl() { }

        /// <summary>The control's current value.</summary>
        public TValue ReadValue() => CurrentValue();

        internal abstract TValue CurrentValue();
        internal abstract void EndFrame();
        internal abstract void Release();
        void IHostControl.EndFrame() => EndFrame();
        void IHostControl.Release() => Release();
    }

    /// <summary>A pointing device: a position on screen and its movement this frame.</summary>
    public class Pointer
    {
        internal readonly List<IHostControl> hostControls = new List<IHostControl>();

        internal Pointer()
        {
            position = Add(new Vector2Control());
            delta = Add(new DeltaControl());
        }

        /// <summary>Position on screen, in pixels. Host side: set it with <c>position.SetValue</c>.</summary>
        public Vector2Control position { get; }
        /// <summary>Movement during this frame, in pixels; back to zero after each frame.</summary>
        public DeltaControl delta { get; }

        internal T Add<T>(T control) where T : IHostControl
        {
            hostControls.Add(control);
            return control;
        }
    }

    /// <summary>The keyboard; always present in the stand-in.</summary>
    public class Keyboard
    {
        static readonly Keyboard s_Current = new Keyboard();

        readonly List<IHostControl> hostControls = new List<IHostControl>();
        readonly Dictionary<string, KeyControl> byName = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);

        internal Keyboard()
        {
            aKey = Key("a");
            bKey = Key("b");
            dKey = Key("d");
            eKey = Key("e");
            fKey = Key("f");
            qKey = Key("q");
            rKey = Key("r");
            sKey = Key("s");
            wKey = Key("w");
            upArrowKey = Key("upArrow");
            downArrowKey = Key("downArrow");
            leftArrowKey = Key("leftArrow");
            rightArrowKey = Key("rightArrow");
            enterKey = Key("enter");
            escapeKey = Key("escape");
            spaceKey = Key("space");
            tabKey = Key("tab");
            f3Key = Key("f3");
            f9Key = Key("f9");
            leftAltKey = Key("leftAlt");
            leftCtrlKey = Key("leftCtrl");
            leftShiftKey = Key("leftShift");
        }

        KeyControl Key(string name)
        {
            var key = new KeyControl();
            byName[name] = key;
            hostControls.Add(key);
            return key;
        }

        /// <summary>The keyboard (never null in the stand-in).</summary>
        public static Keyboard current => s_Current;

        public KeyControl aKey { get; }
        public KeyControl bKey { get; }
        public KeyControl dKey { get; }
        public KeyControl eKey { get; }
        public KeyControl fKey { get; }
        public KeyControl qKey { get; }
        public KeyControl rKey { get; }
        public KeyControl sKey { get; }
        public KeyControl wKey { get; }
        public KeyControl upArrowKey { get; }
        public KeyControl downArrowKey { get; }
        public KeyControl leftArrowKey { get; }
        public KeyControl rightArrowKey { get; }
        public KeyControl enterKey { get; }
        public KeyControl escapeKey { get; }
        public KeyControl spaceKey { get; }
        public KeyControl tabKey { get; }
        public KeyControl f3Key { get; }
        public KeyControl f9Key { get; }
        public KeyControl leftAltKey { get; }
        public KeyControl leftCtrlKey { get; }
        public KeyControl leftShiftKey { get; }

        /// <summary>
        /// Host side: the key whose property is <paramref name="name"/> + "Key" ("downArrow" gives
        /// <see cref="downArrowKey"/>, "enter", "escape", "space", "f3", "tab", "a"...; case ignored),
        /// or null for a name the keyboard does not have.
        /// </summary>
        public KeyControl GetKeyByName(string name)
        {
            if (name == null) return null;
            return byName.TryGetValue(name.Trim(), out var key) ? key : null;
        }

        internal IEnumerable<IHostControl> Controls => hostControls;
    }

    /// <summary>The mouse; always present in the stand-in.</summary>
    public class Mouse : Pointer
    {
        static readonly Mouse s_Current = new Mouse();

        internal Mouse()
        {
            leftButton = Add(new ButtonControl());
            rightButton = Add(new ButtonControl());
        }

        /// <summary>The mouse (never null in the stand-in).</summary>
        public static Mouse current => s_Current;

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
    }

    /// <summary>A touch screen; the stand-in has none, so <see cref="current"/> is always null.</summary>
    public class Touchscreen : Pointer
    {
        internal Touchscreen()
        {
            primaryTouch = new TouchControl();
        }

        /// <summary>Always null: no touch screen in the stand-in.</summary>
        public static Touchscreen current => null;

        public TouchControl primaryTouch { get; }
    }

    /// <summary>A gamepad. None until the host connects one (<see cref="InputSystemHost.ConnectGamepad"/>).</summary>
    public class Gamepad
    {
        static Gamepad s_Current;

        readonly List<IHostControl> hostControls = new List<IHostControl>();

        internal Gamepad()
        {
            buttonSouth = Add(new ButtonControl());
            buttonEast = Add(new ButtonControl());
            buttonWest = Add(new ButtonControl());
            buttonNorth = Add(new ButtonControl());
            leftShoulder = Add(new ButtonControl());
            rightShoulder = Add(new ButtonControl());
            leftTrigger = Add(new ButtonControl());
            rightTrigger = Add(new ButtonControl());
            startButton = Add(new ButtonControl());
            selectButton = Add(new ButtonControl());
            dpad = Add(new DpadControl());
            hostControls.Add(dpad.up);
            hostControls.Add(dpad.down);
            hostControls.Add(dpad.left);
            hostControls.Add(dpad.right);
            leftStick = Add(new StickControl());
            rightStick = Add(new StickControl());
        }

        T Add<T>(T control) where T : IHostControl
        {
            hostControls.Add(control);
            return control;
        }

        /// <summary>The connected gamepad, or null when the host has connected none.</summary>
        public static Gamepad current => s_Current;

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        /// <summary>Analogue trigger: <c>ReadValue()</c> gives 0..1; pressed from 0.5.</summary>
        public ButtonControl leftTrigger { get; }
        /// <summary>Analogue trigger: <c>ReadValue()</c> gives 0..1; pressed from 0.5.</summary>
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public DpadControl dpad { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }

        /// <summary>Host side: the low-frequency (left) rumble motor speed last set, 0..1.</summary>
        public float LowFrequencyMotor { get; private set; }
        /// <summary>Host side: the high-frequency (right) rumble motor speed last set, 0..1.</summary>
        public float HighFrequencyMotor { get; private set; }

        /// <summary>Sets the rumble motors' speeds (kept as state; nothing rumbles).</summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            LowFrequencyMotor = Mathf01(lowFrequency);
            HighFrequencyMotor = Mathf01(highFrequency);
        }

        /// <summary>Stops the rumble: both motors back to 0.</summary>
        public void ResetHaptics()
        {
            LowFrequencyMotor = 0f;
            HighFrequencyMotor = 0f;
        }

        static float Mathf01(float v) => v < 0f ? 0f : (v > 1f ? 1f : v);

        internal IEnumerable<IHostControl> Controls => hostControls;

        internal static void SetCurrent(Gamepad pad) => s_Current = pad;
    }

    /// <summary>
    /// Host side: connects and disconnects the gamepad, and the hooks the engine loop calls.
    /// Device state itself is set on the controls (<see cref="ButtonControl.SetPressed"/>,
    /// <see cref="ButtonControl.SetValue"/>, <see cref="Vector2Control.SetValue"/>).
    /// </summary>
    public static class InputSystemHost
    {
        /// <summary>Host side: connects a gamepad (all released, motors still) and makes it
        /// <see cref="Gamepad.current"/>; if one is connected already, returns that one.</summary>
        public static Gamepad ConnectGamepad()
        {
            if (Gamepad.current == null) Gamepad.SetCurrent(new Gamepad());
            return Gamepad.current;
        }

        /// <summary>Host side: disconnects the gamepad; <see cref="Gamepad.current"/> is null again.</summary>
        public static void DisconnectGamepad() => Gamepad.SetCurrent(null);

        /// <summary>After each frame: each control's current state becomes its previous state
        /// (so <c>wasPressedThisFrame</c> means pressed now and not at the end of the previous
        /// frame); mouse movement (<c>delta</c>) goes back to zero.</summary>
        internal static void EndFrame()
        {
            foreach (var c in AllControls()) c.EndFrame();
        }

        /// <summary>Everything released, the gamepad disconnected, the mouse at (0, 0).</summary>
        internal static void Reset()
        {
            foreach (var c in AllControls()) c.Release();
            var pad = Gamepad.current;
            if (pad != null) pad.ResetHaptics();
            DisconnectGamepad();
        }

        static IEnumerable<IHostControl> AllControls()
        {
            foreach (var c in Keyboard.current.Controls) yield return c;
            foreach (var c in Mouse.current.hostControls) yield return c;
            var pad = Gamepad.current;
            if (pad != null)
                foreach (var c in pad.Controls) yield return c;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// A button: pressed when its value (0..1) is at least 0.5. Plain buttons are 0 or 1;
    /// triggers take any value in between.
    /// </summary>
    public class ButtonControl : InputControl<float>
    {
        const float PressPoint = 0.5f;

        float value;
        bool pressedAtEndOfLastFrame;

        internal ButtonControl() { }

        /// <summary>Held down now.</summary>
        public bool isPressed => value >= PressPoint;

        /// <summary>Held down now and not at the end of the previous frame.</summary>
        public bool wasPressedThisFrame => isPressed && !pressedAtEndOfLastFrame;

        /// <summary>Not held now, but held at the end of the previous frame.</summary>
        public bool wasReleasedThisFrame => !isPressed && pressedAtEndOfLastFrame;

        /// <summary>Host side: presses (value 1) or releases (value 0) the button.</summary>
        public void SetPressed(bool pressed) => value = pressed ? 1f : 0f;

        /// <summary>Host side: sets an analogue value (triggers), clamped to 0..1.</summary>
        public void SetValue(float newValue) => value = newValue < 0f ? 0f : (newValue > 1f ? 1f : newValue);

        internal override float CurrentValue() => value;

        internal override void EndFrame() => pressedAtEndOfLastFrame = isPressed;

        internal override void Release()
        {
            value = 0f;
            pressedAtEndOfLastFrame = false;
        }
    }

    /// <summary>A keyboard key.</summary>
    public class KeyControl : ButtonControl
    {
        internal KeyControl() { }
    }

    /// <summary>A two-axis control (positions, sticks, movement).</summary>
    public class Vector2Control : InputControl<Vector2>
    {
        Vector2 value;

        internal Vector2Control() { }

        /// <summary>Host side: sets the value (stick deflection, mouse position, movement).</summary>
        public void SetValue(Vector2 newValue) => Assign(newValue);

        internal virtual void Assign(Vector2 newValue) => value = newValue;

        internal override Vector2 CurrentValue() => value;

        internal override void EndFrame() { }

        internal override void Release() => value = new Vector2(0f, 0f);
    }

    /// <summary>A thumbstick: x and y in -1..1 (given as the host sets them).</summary>
    public class StickControl : Vector2Control
    {
        internal StickControl() { }
    }

    /// <summary>Movement during a frame; back to zero after each frame.</summary>
    public class DeltaControl : Vector2Control
    {
        internal DeltaControl() { }

        internal override void EndFrame() => Release();
    }

    /// <summary>A directional pad: four buttons; read as a Vector2 (right - left, up - down).</summary>
    public class DpadControl : Vector2Control
    {
        internal DpadControl()
        {
            up = new ButtonControl();
            down = new ButtonControl();
            left = new ButtonControl();
            right = new ButtonControl();
        }

        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        /// <summary>Host side via <see cref="Vector2Control.SetValue"/>: presses the directions
        /// whose component is at least 0.5 in size.</summary>
        internal override void Assign(Vector2 v)
        {
            right.SetPressed(v.x >= 0.5f);
            left.SetPressed(v.x <= -0.5f);
            up.SetPressed(v.y >= 0.5f);
            down.SetPressed(v.y <= -0.5f);
        }

        internal override Vector2 CurrentValue() =>
            new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue());

        internal override void Release() { }
    }

    /// <summary>A touch: whether it is down and where.</summary>
    public class TouchControl
    {
        internal TouchControl()
        {
            press = new TouchPressControl();
            position = new Vector2Control();
        }

        public TouchPressControl press { get; }
        public Vector2Control position { get; }
    }

    /// <summary>Whether a touch is down.</summary>
    public class TouchPressControl : ButtonControl
    {
        internal TouchPressControl() { }
    }
}
