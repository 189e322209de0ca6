/*
 * Defines a device-neutral gamepad source and an implementation backed by the framework's GamePad
 * API. Update polls gamepad index 0 and turns each button into Down/Pressed bits by keeping one
 * held flag per button from the previous poll. It also scales sticks and triggers into integers
 * around AxisRange. The indexer hands out the latest snapshot, so Update has to run before that
 * snapshot is read each frame.
 */
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace sollavex.Millefoglie
{
    public abstract class JoystickManager
    {
        /// <summary>
        /// Integer scale for axes: full stick deflection reads 1024, and InputManager's 512
        /// threshold sits at half of it.
        /// </summary>
        internal const int AxisRange = 1024;


        /// <summary>
        /// Identifiers of the connected devices; InputManager reads only the first.
        /// </summary>
        public abstract IEnumerable<Guid> Guids { get; }

        public abstract JoyStickInput this[Guid guid] { get; }


        public abstract void GetDevices();

        public abstract void Update();
    }


    /*----------------XINPUT-----------------*/
    public class XInputManager : JoystickManager
    {
        /// <summary>
        /// Holds a single slot, so Guids reports exactly one device whether or not a pad is
        /// connected.
        /// </summary>
        private readonly Guid[] Keys;
        private JoyStickInput Input;


        public override IEnumerable<Guid> Guids => Keys;


        /// <summary>
        /// The guid is ignored: every key returns the same latest snapshot, copied out because
        /// JoyStickInput is a struct.
        /// </summary>
        public override JoyStickInput this[Guid guid] => Input;


        public XInputManager()
        {
            Keys = new Guid[1];
            Input = new JoyStickInput();
        }


        public override void GetDevices()
        {
        }


        public override void Update()
        {
            // Get status allData
            var stateData = GamePad.GetState(0, GamePadDeadZone.IndependentAxes);


            // Assignment of button information
            {
                Input.A = UpdateButtonState(ref PreviousA, stateData.Buttons.A);
                Input.B = UpdateButtonState(ref PreviousB, stateData.Buttons.B);
                Input.X = UpdateButtonState(ref PreviousX, stateData.Buttons.X);
                Input.Y = UpdateButtonState(ref PreviousY, stateData.Buttons.Y);
                Input.Back = UpdateButtonState(ref PreviousBack, stateData.Buttons.Back);
                Input.Guide = UpdateButtonState(ref PreviousGuide, stateData.Buttons.BigButton);
                Input.Start = UpdateButtonState(ref PreviousStart, stateData.Buttons.Start);

                Input.DPadUp = UpdateButtonState(ref PreviousDPadUp, stateData.DPad.Up);
                Input.DPadDown = UpdateButtonState(ref PreviousDPadDown, stateData.DPad.Down);
                Input.DPadLeft = UpdateButtonState(ref PreviousDPadLeft, stateData.DPad.Left);
                Input.DPadRight = UpdateButtonState(ref PreviousDPadRight, stateData.DPad.Right);

                Input.LeftStick = UpdateButtonState(ref PreviousLeftStick, stateData.Buttons.LeftStick);
                Input.RightStick = UpdateButtonState(ref PreviousRightStick, stateData.Buttons.RightStick);
                Input.LeftShoulder = UpdateButtonState(ref PreviousLeftShoulder, stateData.Buttons.LeftShoulder);
                Input.RightShoulder = UpdateButtonState(ref PreviousRightShoulder, stateData.Buttons.RightShoulder);
            }


            // Assignment of Axis information
            {
                // Stick values from -1 to 1 become -1024 to 1024, so a half tilt of 0.5 reads 512.
                Input.LeftX = (int)(stateData.ThumbSticks.Left.X * AxisRange);
                Input.LeftY = (int)(stateData.ThumbSticks.Left.Y * AxisRange);
                Input.RightX = (int)(stateData.ThumbSticks.Right.X * AxisRange);
                Input.RightY = (int)(stateData.ThumbSticks.Right.Y * AxisRange);
                // Triggers from 0 to 1 are stretched to -1..1 before scaling, so released reads
                // -1024, half-pressed reads 0 and full reads 1024.
                Input.LeftTrigger = (int)(((stateData.Triggers.Left * 2) - 1) * 1024);
                Input.RightTrigger = (int)(((stateData.Triggers.Right * 2) - 1) * 1024);
            }
        }


        /// <summary>
        /// Returns Pressed if the button was held at the previous poll and Down if it is held now.
        /// It then stores the current state through the ref, so the next poll compares against it.
        /// The result uses this project's ButtonState, not the framework enum of the same name.
        /// </summary>
        private ButtonState UpdateButtonState(ref bool previous, Microsoft.Xna.Framework.Input.ButtonState current)
        {
            var value = (previous ? ButtonState.Pressed : 0) | (current == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? ButtonState.Down : ButtonState.Free);
            previous = current == Microsoft.Xna.Framework.Input.ButtonState.Pressed;

            return value;
        }


        #region Parameter
        /// <summary>
        /// Held flags from the previous Update, one per button, read and rewritten by
        /// UpdateButtonState.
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
        #endregion
    }
}
