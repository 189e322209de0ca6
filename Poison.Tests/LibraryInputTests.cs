/*
 * Checks how a DirectInputReader turns a SharpDX JoystickState into JoyStickInput under a
 * key-to-string mapping. In that mapping, "b" plus an index names a button, "h" plus a hat index,
 * a dot and a direction value names a hat direction, and "a" plus an index names an axis, with a
 * leading "+" or "-" for one half of it. Each test builds the mapping through Reader, sets fields
 * on a state, calls Read and compares r.Input. Calling Read again on the same reader shows how
 * each value changes from the previous read.
 */
using System;
using System.Collections.Generic;
using SharpDX.DirectInput;
using sollavex.Millefoglie;
using Xunit;
using K = sollavex.Millefoglie.JoyStickMappingKey;
using BS = sollavex.Millefoglie.ButtonState;

namespace Poison.Tests
{
    public class LibraryInputTests
    {
        /// <summary>
        /// Every JoyStickMappingKey starts mapped to null, so keys left out of entries stay
        /// unmapped; a key given twice keeps its last value.
        /// </summary>
        static DirectInputReader Reader(params (K key, string value)[] entries)
        {
            var map = new Dictionary<K, string>();
            foreach (K k in Enum.GetValues(typeof(K))) map[k] = null;
            foreach (var (k, v) in entries) map[k] = v;
            return new DirectInputReader(map);
        }

        [Fact]
        public void Buttons_PressThenHoldOrRelease()
        {
            var r = Reader((K.A, "b0"), (K.B, "b3"));
            var s = new JoystickState();
            s.Buttons[0] = s.Buttons[3] = true;
            r.Read(s);
            // X has no mapping, so it reads Free even though both mapped buttons are down.
            Assert.Equal((BS.Press, BS.Press, BS.Free), (r.Input.A, r.Input.B, r.Input.X));
            s.Buttons[3] = false;
            // On the second read, A is still down and becomes Hold, while B, now let go, becomes
            // Release.
            r.Read(s);
            Assert.Equal((BS.Hold, BS.Release), (r.Input.A, r.Input.B));
        }

        [Fact]
        public void HatDiagonalSetsTwoDirections_DPadOnButton()
        {
            var r = Reader((K.DpUp, "h0.1"), (K.DpRight, "h0.2"), (K.DpLeft, "h0.8"), (K.DpDown, "b5"));
            var s = new JoystickState();
            // 4500 is 45 degrees in DirectInput's hundredths of a degree, the diagonal between up
            // and right, so both of those hat entries press while left stays Free.
            s.PointOfViewControllers[0] = 4500;
            // DpDown maps to a button, so hat and button entries mix freely among the pad
            // directions.
            s.Buttons[5] = true;
            r.Read(s);
            Assert.Equal((BS.Press, BS.Press, BS.Free, BS.Press), (r.Input.DPadUp, r.Input.DPadRight, r.Input.DPadLeft, r.Input.DPadDown));
            // At 9000, straight right, up releases while right moves on to Hold.
            s.PointOfViewControllers[0] = 9000;
            s.Buttons[5] = false;
            r.Read(s);
            Assert.Equal((BS.Release, BS.Hold, BS.Free, BS.Release), (r.Input.DPadUp, r.Input.DPadRight, r.Input.DPadLeft, r.Input.DPadDown));
        }

        [Fact]
        public void Axes_WholeAndHalfAxesScaleAndClamp()
        {
            // Here a0, a1, a2 and a5 read X, Y, Z and RotationZ, and the sign prefix picks a half
            // axis.
            var r = Reader((K.LeftX, "a0"), (K.LeftTrigger, "+a2"), (K.RightTrigger, "-a5"), (K.RightX, "+a1"));
            var s = new JoystickState { X = -300, Z = 768, RotationZ = -768, Y = -1024 };
            r.Read(s);
            Assert.Equal((-300, 512, 512, -1024), (r.Input.LeftX, r.Input.LeftTrigger, r.Input.RightTrigger, r.Input.RightX));
        }

        [Fact]
        public void MalformedOrUnmappedEntries_ReadReleasedAndZero()
        {
            // Each entry is broken: an unknown prefix, a non-numeric index, a hat without a
            // direction, an unknown hat index, axis indices 9 and 7, an unknown letter, or a
            // non-numeric axis.
            var r = Reader((K.A, "x3"), (K.B, "bx"), (K.DpUp, "h0"), (K.DpDown, "hx.4"),
                (K.LeftX, "a9"), (K.LeftY, "+ax"), (K.RightX, "-a7"), (K.RightY, "q1"), (K.LeftTrigger, "ax"));
            // Every input is pushed to an extreme, so any entry that was actually read would show
            // up in Input.
            var s = new JoystickState { X = 900, Y = 900, Z = 900, RotationX = 900, RotationY = 900, RotationZ = 900 };
            Array.Fill(s.Buttons, true);
            // A hat at 0 points straight up.
            Array.Fill(s.PointOfViewControllers, 0);
            r.Read(s);
            Assert.Equal(default(JoyStickInput), r.Input);
        }
    }
}
