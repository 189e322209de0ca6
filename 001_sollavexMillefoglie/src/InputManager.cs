/*
 * Merges keyboard and gamepad input into one ButtonState per query, built from two snapshots of
 * each device. OnUpdate must run once per frame before any GetState call: it moves the current
 * snapshots into the old ones and reads fresh ones, and every GetState overload compares the pair.
 * In the result, Down means held in the current snapshot and Pressed means held in the previous
 * one. Keyboard and joystick bits are ORed together, so either device can trigger the same action.
 */
using Microsoft.Xna.Framework.Input;
using System.Linq;

namespace sollavex.Millefoglie
{
    /// <summary>
    /// Snapshot of one gamepad. Because it is a struct it is copied on assignment, which keeps
    /// InputManager's old snapshot independent of the new one. With XInputManager, sticks and
    /// triggers range from -1024 to 1024.
    /// </summary>
    public struct JoyStickInput
    {
        public ButtonState A { get; internal set; }
        public ButtonState B { get; internal set; }
        public ButtonState X { get; internal set; }
        public ButtonState Y { get; internal set; }
        public ButtonState Back { get; internal set; }
        public ButtonState Guide { get; internal set; }
        public ButtonState Start { get; internal set; }
        public ButtonState DPadUp { get; internal set; }
        public ButtonState DPadDown { get; internal set; }
        public ButtonState DPadLeft { get; internal set; }
        public ButtonState DPadRight { get; internal set; }
        public ButtonState LeftStick { get; internal set; }
        public ButtonState RightStick { get; internal set; }
        public ButtonState LeftShoulder { get; internal set; }
        public ButtonState RightShoulder { get; internal set; }

        public int LeftX { get; internal set; }
        public int LeftY { get; internal set; }
        public int LeftTrigger { get; internal set; }
        public int RightX { get; internal set; }
        public int RightY { get; internal set; }
        public int RightTrigger { get; internal set; }
    }


    public class InputManager
    {
        private JoystickManager Joystick;
        private KeyboardState KeyboardState;
        private KeyboardState KeyboardStateOld;
        private JoyStickInput JoystickState;
        private JoyStickInput JoystickStateOld;


        public InputManager(JoystickManager joystick = null)
        {
            Joystick = joystick ?? new XInputManager();
        }


        public void OnUpdate()
        {
            KeyboardStateOld = KeyboardState;
            KeyboardState = Microsoft.Xna.Framework.Input.Keyboard.GetState();
            // A device lost in Update is forgotten there; with no device the joystick snapshots are
            // left as they are, so they keep their last values.
            Joystick.Update();
            if (Joystick.Guids.Count() > 0)
            {
                JoystickStateOld = JoystickState;
                // Only the first listed device is read. XInputManager always lists exactly one
                // entry, so with it this branch runs on every update.
                JoystickState = Joystick[Joystick.Guids.First()];
            }
        }


        public ButtonState GetState(Keys key)
        {
            var present = KeyboardState.IsKeyDown(key);
            var previous =KeyboardStateOld.IsKeyDown(key);

            // Example: a key held now and last frame gives Down | Pressed, a key just pressed
            // gives Down alone, a key just released gives Pressed alone, and an idle key gives 0.
            return (present ? ButtonState.Down : 0) | (previous ? ButtonState.Pressed : 0);
        }


        public ButtonState GetState(Keys key, JoystickButton button)
        {
            var prePresent = KeyboardState.IsKeyDown(key);
            var prePrevious = KeyboardStateOld.IsKeyDown(key);
            // The joystick value already carries its own Down and Pressed bits from the manager's
            // per-button tracking, so it is ORed in unchanged.
            var joy = GetJoystickButton(button);
            
            return (prePresent ? ButtonState.Down : 0) | (prePrevious ? ButtonState.Pressed : 0) | joy;
        }


        public ButtonState GetState(Keys key, JoystickAxis axis, int sign = 1)
        {
            var preKey = KeyboardState.IsKeyDown(key);
            var previousKey = KeyboardStateOld.IsKeyDown(key);
            // An axis counts as held beyond 512, half of the 1024 range. The sign argument flips
            // the test to the negative direction, so LeftX of -700 with sign -1 becomes 700 and
            // counts as held.
            var presentJoy = GetJoystickAxis(JoystickState, axis) * sign > 512;
            var previousJoy = GetJoystickAxis(JoystickStateOld, axis) * sign > 512;

            return (preKey ? ButtonState.Down : 0) | (previousKey ? ButtonState.Pressed : 0) | (presentJoy ? ButtonState.Down : 0) | (previousJoy ? ButtonState.Pressed : 0);
        }


        private ButtonState GetJoystickButton(JoystickButton button) => button switch
            {
                JoystickButton.A => JoystickState.A,
                JoystickButton.B => JoystickState.B,
                JoystickButton.X => JoystickState.X,
                JoystickButton.Y => JoystickState.Y,
                JoystickButton.Back => JoystickState.Back,
                JoystickButton.Guide => JoystickState.Guide,
                JoystickButton.Start => JoystickState.Start,
                JoystickButton.LeftStick => JoystickState.LeftStick,
                JoystickButton.RightStick => JoystickState.RightStick,
                JoystickButton.LeftShoulder => JoystickState.LeftShoulder,
                JoystickButton.RightShoulder => JoystickState.RightShoulder,
                JoystickButton.DpadUp => JoystickState.DPadUp,
                JoystickButton.DpadLeft => JoystickState.DPadLeft,
                JoystickButton.DpadDown => JoystickState.DPadDown,
                JoystickButton.DpadRight => JoystickState.DPadRight,
                _ => ButtonState.Free
            };


        private int GetJoystickAxis(JoyStickInput input, JoystickAxis axis) => axis switch
            {
                JoystickAxis.LeftX => input.LeftX,
                JoystickAxis.LeftY => input.LeftY,
                JoystickAxis.RightX => input.RightX,
                JoystickAxis.RightY => input.RightY,
                JoystickAxis.LeftTrigger => (input.LeftTrigger / 2) + 512,
                JoystickAxis.RightTrigger => (input.RightTrigger / 2) + 512,
                _ => 0,
            };
    }
}
