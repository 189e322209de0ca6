/*
 * Turns each polled DirectInput JoystickState into a JoyStickInput, following one controller's
 * mapping of keys to mapping strings. The constructor parses each string once into a reader
 * delegate: "bN" reads button N, "hN.D" reads point-of-view hat N, and "aN", "+aN" or "-aN" read
 * one of six axes. A missing or unparsable string gives a reader that returns false or 0. Read
 * runs every delegate against the state. For buttons it combines the current press with the press
 * remembered from the previous Read in the Previous fields, so Read should run exactly once per
 * poll.
 */
using Microsoft.Xna.Framework;
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;

namespace sollavex.Millefoglie
{

    /// <summary>
    /// Represents the direct input reader.
    /// </summary>
    class DirectInputReader
    {
        /// <summary>
        /// Read assigns a new object on each call, so a reference taken earlier keeps the old
        /// snapshot. Before the first Read this is a default JoyStickInput.
        /// </summary>
        internal JoyStickInput Input { get; private set; } = new JoyStickInput();

        /// <summary>
        /// Chosen once in the constructor and never reassigned. The lambdas read the Index fields
        /// through this instance when they run.
        /// </summary>
        Func<JoystickState, bool> ReadA;
        Func<JoystickState, bool> ReadB;
        Func<JoystickState, bool> ReadX;
        Func<JoystickState, bool> ReadY;
        Func<JoystickState, bool> ReadBack;
        Func<JoystickState, bool> ReadGuide;
        Func<JoystickState, bool> ReadStart;
        Func<JoystickState, bool> ReadDPadUp;
        Func<JoystickState, bool> ReadDPadDown;
        Func<JoystickState, bool> ReadDPadLeft;
        Func<JoystickState, bool> ReadDPadRight;
        Func<JoystickState, bool> ReadLeftStick;
        Func<JoystickState, bool> ReadRightStick;
        Func<JoystickState, bool> ReadLeftShoulder;
        Func<JoystickState, bool> ReadRightShoulder;
        Func<JoystickState, int> ReadLeftThumbX;
        Func<JoystickState, int> ReadLeftThumbY;
        Func<JoystickState, int> ReadLeftTrigger;
        Func<JoystickState, int> ReadRightThumbX;
        Func<JoystickState, int> ReadRightThumbY;
        Func<JoystickState, int> ReadRightTrigger;

        /// <summary>
        /// Positions in JoystickState.Buttons or PointOfViewControllers. They are -1 when a mapping
        /// is missing, null or has the wrong prefix. For the D-pad keys a failed hat check is
        /// followed by a button check, and that second check overwrites the index.
        /// </summary>
        int IndexA;
        int IndexB;
        int IndexX;
        int IndexY;
        int IndexBack;
        int IndexGuide;
        int IndexStart;
        int IndexDPadUp;
        int IndexDPadDown;
        int IndexDPadLeft;
        int IndexDPadRight;
        int DirectionDPadUp;
        int DirectionDPadDown;
        int DirectionDPadLeft;
        int DirectionDPadRight;
        int IndexLeftStick;
        int IndexRightStick;
        int IndexLeftShoulder;
        int IndexRightShoulder;

        /// <summary>
        /// The pressed state seen by the previous Read, updated by UpdateButtonState. They start
        /// false, so a button already held at the first Read reports only the current bit.
        /// </summary>
        bool PreviousA;
        bool PreviousB;
        bool PreviousX;
        bool PreviousY;
        bool PreviousBack;
        bool PreviousGuide;
        bool PreviousStart;
        bool PreviousDPadUp;
        bool PreviousDPadDown;
        bool PreviousDPadLeft;
        bool PreviousDPadRight;
        bool PreviousLeftStick;
        bool PreviousRightStick;
        bool PreviousLeftShoulder;
        bool PreviousRightShoulder;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectInputReader"/> class.
        /// </summary>
        /// <param name="mappings">The mapped buttons.</param>
        internal DirectInputReader(Dictionary<JoyStickMappingKey, string> mappings)
        {
            // One shared fallback for every unmapped or unparsable button, so those always read as
            // not pressed.
            Func<JoystickState, bool> func = _ => false;
            ReadA = ValidateButton(mappings, JoyStickMappingKey.A, out IndexA) ? (s) => s.Buttons[IndexA] : func;
            ReadB = ValidateButton(mappings, JoyStickMappingKey.B, out IndexB) ? (s) => s.Buttons[IndexB] : func;
            ReadX = ValidateButton(mappings, JoyStickMappingKey.X, out IndexX) ? (s) => s.Buttons[IndexX] : func;
            ReadY = ValidateButton(mappings, JoyStickMappingKey.Y, out IndexY) ? (s) => s.Buttons[IndexY] : func;
            ReadBack = ValidateButton(mappings, JoyStickMappingKey.Back, out IndexBack) ? (s) => s.Buttons[IndexBack] : func;
            ReadGuide = ValidateButton(mappings, JoyStickMappingKey.Guide, out IndexGuide) ? (s) => s.Buttons[IndexGuide] : func;
            ReadStart = ValidateButton(mappings, JoyStickMappingKey.Start, out IndexStart) ? (s) => s.Buttons[IndexStart] : func;
            // The hat form is tried first. DirectInput reports hat angles in hundredths of a
            // degree clockwise from up, so 31500, 0 and 4500 count as up, diagonals included. If
            // the mapping is not "hN.D" it is tried again as "bN".
            ReadDPadUp = ValidateHat(mappings, JoyStickMappingKey.DpUp, out IndexDPadUp, out DirectionDPadUp) ? s =>
                {
                    var value = s.PointOfViewControllers[IndexDPadUp];
                    return value == 31500 || value == 0 || value == 4500;
                }
                : ValidateButton(mappings, JoyStickMappingKey.DpUp, out IndexDPadUp) ? (s) => s.Buttons[IndexDPadUp] : func;
            // Down accepts 135°, 180° and 225°, so a down-left or down-right diagonal sets both of
            // its directions.
            ReadDPadDown = ValidateHat(mappings, JoyStickMappingKey.DpDown, out IndexDPadDown, out DirectionDPadDown) ? s =>
             {
                 var value = s.PointOfViewControllers[IndexDPadDown];
                 return value == 13500 || value == 18000 || value == 22500;
             }
                : ValidateButton(mappings, JoyStickMappingKey.DpDown, out IndexDPadDown) ? (s) => s.Buttons[IndexDPadDown] : func;
            // Left accepts 225°, 270° and 315°.
            ReadDPadLeft = ValidateHat(mappings, JoyStickMappingKey.DpLeft, out IndexDPadLeft, out DirectionDPadLeft) ? s =>
            {
                var value = s.PointOfViewControllers[IndexDPadLeft];
                return value == 22500 || value == 27000 || value == 31500;
            }
                : ValidateButton(mappings, JoyStickMappingKey.DpLeft, out IndexDPadLeft) ? (s) => s.Buttons[IndexDPadLeft] : func;
            // Right accepts 45°, 90° and 135°.
            ReadDPadRight = ValidateHat(mappings, JoyStickMappingKey.DpRight, out IndexDPadRight, out DirectionDPadRight) ? s =>
            {
                var value = s.PointOfViewControllers[IndexDPadRight];
                return value == 4500 || value == 9000 || value == 13500;
            }
                : ValidateButton(mappings, JoyStickMappingKey.DpRight, out IndexDPadRight) ? (s) => s.Buttons[IndexDPadRight] : func;
            ReadLeftStick = ValidateButton(mappings, JoyStickMappingKey.LeftStick, out IndexLeftStick) ? (s) => s.Buttons[IndexLeftStick] : func;
            ReadRightStick = ValidateButton(mappings, JoyStickMappingKey.RightStick, out IndexRightStick) ? (s) => s.Buttons[IndexRightStick] : func;
            ReadLeftShoulder = ValidateButton(mappings, JoyStickMappingKey.LeftShoulder, out IndexLeftShoulder) ? (s) => s.Buttons[IndexLeftShoulder] : func;
            ReadRightShoulder = ValidateButton(mappings, JoyStickMappingKey.RightShoulder, out IndexRightShoulder) ? (s) => s.Buttons[IndexRightShoulder] : func;
            // These use the indexer, so the key must be present or a KeyNotFoundException is
            // thrown. LoadMappings stores every enum key, with null when the line has none, and
            // CreateTriggerReader turns null into 0.
            ReadLeftThumbX = CreateTriggerReader(mappings[JoyStickMappingKey.LeftX]);
            ReadLeftThumbY = CreateTriggerReader(mappings[JoyStickMappingKey.LeftY]);
            ReadLeftTrigger = CreateTriggerReader(mappings[JoyStickMappingKey.LeftTrigger]);
            ReadRightThumbX = CreateTriggerReader(mappings[JoyStickMappingKey.RightX]);
            ReadRightThumbY = CreateTriggerReader(mappings[JoyStickMappingKey.RightY]);
            ReadRightTrigger = CreateTriggerReader(mappings[JoyStickMappingKey.RightTrigger]);
        }

        /// <summary>
        /// Accepts "b" followed by an integer: "b3" gives index 3 and true. When the number fails
        /// to parse, int.TryParse sets index to 0 and returns false, and the caller then uses the
        /// fallback reader.
        /// </summary>
        private bool ValidateButton(Dictionary<JoyStickMappingKey, string> mappings, JoyStickMappingKey inputType, out int index)
        {
            if (!mappings.TryGetValue(inputType, out var value) || value == null || !value.StartsWith('b'))
            {
                index = -1;
                return false;
            }
            return int.TryParse(value[1..], out index);
        }

        /// <summary>
        /// "h0.4" is cut to "0.4" and split on the dot, giving index 0 and dir 4. Any other count
        /// of parts is rejected.
        /// </summary>
        private bool ValidateHat(Dictionary<JoyStickMappingKey, string> mappings, JoyStickMappingKey inputType, out int index, out int dir)
        {
            if (!mappings.TryGetValue(inputType, out var value) || value == null || !value.StartsWith('h'))
            {
                index = -1;
                dir = -1;
                return false;
            }
            var items = value[1..].Split('.');
            if (items.Length != 2)
            {
                index = -1;
                dir = -1;
                return false;
            }
            // The non-short-circuit & makes both TryParse calls run, so both out parameters are
            // definitely assigned whatever the first result is.
            return int.TryParse(items[0], out index) & int.TryParse(items[1], out dir);
        }


        /// <summary>
        /// Axis numbers 0–5 select X, Y, Z, RotationX, RotationY and RotationZ. Any other number, a
        /// null or unknown prefix, or an unparsable number reads as 0. Checking 'a' first is
        /// harmless because "+a" and "-a" do not start with 'a'.
        /// </summary>
        private Func<JoystickState, int> CreateTriggerReader(string mapping)
        {
            if (mapping == null)
            {
                return _ => 0;
            }
            else if (mapping.StartsWith('a'))
            {
                if (!int.TryParse(mapping[1..], out var axis))
                {
                    return _ => 0;
                }
                // A full axis passes the raw value through, in the range DirectInputManager set on
                // the device.
                return axis switch
                {
                    0 => s => s.X,
                    1 => s => s.Y,
                    2 => s => s.Z,
                    3 => s => s.RotationX,
                    4 => s => s.RotationY,
                    5 => s => s.RotationZ,
                    _ => _ => 0
                };
            }
            else if (mapping.StartsWith("+a"))
            {
                if (!int.TryParse(mapping[2..], out var axis))
                {
                    return _ => 0;
                }
                // A positive half-axis is stretched to the full range. A raw 0 gives -1024, 512
                // gives 0 and 1024 gives 1024. Negative raw values clamp to -1024, so -300 gives
                // -1624, which becomes -1024.
                return axis switch
                {
                    0 => s => MathHelper.Clamp(2 * s.X - 1024, -1024, 1024),
                    1 => s => MathHelper.Clamp(2 * s.Y - 1024, -1024, 1024),
                    2 => s => MathHelper.Clamp(2 * s.Z - 1024, -1024, 1024),
                    3 => s => MathHelper.Clamp(2 * s.RotationX - 1024, -1024, 1024),
                    4 => s => MathHelper.Clamp(2 * s.RotationY - 1024, -1024, 1024),
                    5 => s => MathHelper.Clamp(2 * s.RotationZ - 1024, -1024, 1024),
                    _ => _ => 0
                };
            }
            else if (mapping.StartsWith("-a"))
            {
                if (!int.TryParse(mapping[2..], out var axis))
                {
                    return _ => 0;
                }
                // A negative half-axis is mirrored and stretched. A raw 0 gives -1024, -512 gives
                // 0 and -1024 gives 1024. Positive raw values, such as 200 giving -1424, clamp to
                // -1024.
                return axis switch
                {
                    0 => s => MathHelper.Clamp(-2 * s.X - 1024, -1024, 1024),
                    1 => s => MathHelper.Clamp(-2 * s.Y - 1024, -1024, 1024),
                    2 => s => MathHelper.Clamp(-2 * s.Z - 1024, -1024, 1024),
                    3 => s => MathHelper.Clamp(-2 * s.RotationX - 1024, -1024, 1024),
                    4 => s => MathHelper.Clamp(-2 * s.RotationY - 1024, -1024, 1024),
                    5 => s => MathHelper.Clamp(-2 * s.RotationZ - 1024, -1024, 1024),
                    _ => _ => 0
                };
            }
            else return _ => 0;
        }

        /// <summary>
        /// Reads the joying input and updates the <see cref="Input"/>.
        /// </summary>
        /// <param name="state">The <see cref="JoystickState"/></param>
        internal void Read(JoystickState state)
        {
            // Each button's value moves its Previous field forward. A second Read with the same
            // state therefore reports a held button even where the first Read reported a fresh
            // press.
            Input = new JoyStickInput
            {
                A = UpdateButtonState(ref PreviousA, ReadA(state)),
                B = UpdateButtonState(ref PreviousB, ReadB(state)),
                X = UpdateButtonState(ref PreviousX, ReadX(state)),
                Y = UpdateButtonState(ref PreviousY, ReadY(state)),
                Back = UpdateButtonState(ref PreviousBack, ReadBack(state)),
                Guide = UpdateButtonState(ref PreviousGuide, ReadGuide(state)),
                Start = UpdateButtonState(ref PreviousStart, ReadStart(state)),
                DPadUp = UpdateButtonState(ref PreviousDPadUp, ReadDPadUp(state)),
                DPadDown = UpdateButtonState(ref PreviousDPadDown, ReadDPadDown(state)),
                DPadLeft = UpdateButtonState(ref PreviousDPadLeft, ReadDPadLeft(state)),
                DPadRight = UpdateButtonState(ref PreviousDPadRight, ReadDPadRight(state)),
                LeftStick = UpdateButtonState(ref PreviousLeftStick, ReadLeftStick(state)),
                RightStick = UpdateButtonState(ref PreviousRightStick, ReadRightStick(state)),
                LeftShoulder = UpdateButtonState(ref PreviousLeftShoulder, ReadLeftShoulder(state)),
                RightShoulder = UpdateButtonState(ref PreviousRightShoulder, ReadRightShoulder(state)),
                LeftX = ReadLeftThumbX(state),
                LeftY = ReadLeftThumbY(state),
                LeftTrigger = ReadLeftTrigger(state),
                RightX = ReadRightThumbX(state),
                RightY = ReadRightThumbY(state),
                RightTrigger = ReadRightTrigger(state),
            };
        }

        /// <summary>
        /// Calculates and returns the new button state.
        /// </summary>
        /// <param name="previous">The previous state.</param>
        /// <param name="current">The current state.</param>
        /// <returns>The new <see cref="ButtonState"/>.</returns>
        private ButtonState UpdateButtonState(ref bool previous, bool current)
        {
            // Bit 16 is the previous press and bit 1 the current press. A fresh press gives 1, a
            // hold gives 17, a release gives 16 and idle gives 0. The cast yields the ButtonState
            // with that number.
            var state = ((previous ? 16 : 0) | (current ? 1 : 0));
            // This is written after the combination above, so the returned value still reflects
            // the old press, and the next call compares against this one.
            previous = current;
            return (ButtonState)state;
        }
    }
}
