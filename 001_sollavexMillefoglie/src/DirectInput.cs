/*
 * Joystick enums: one combined mapping-key list covering buttons and axes, plus separate public
 * button and axis enums. The first fifteen mapping keys match JoystickButton values in order. The
 * aliases Button1, Button2 and Button6 equal B, X and Start, and Horizontal and PositiveX both
 * equal LeftX.
 */
namespace sollavex.Millefoglie
{
    internal enum JoyStickMappingKey
    {
        A,
        B,
        X,
        Y,
        Back,
        Guide,
        Start,
        LeftStick,
        RightStick,
        LeftShoulder,
        RightShoulder,
        DpUp,
        DpDown,
        DpLeft,
        DpRight,
        /// <summary>
        /// Axis entries start at 15, so each one equals the matching JoystickAxis value plus 15.
        /// </summary>
        LeftX,
        LeftY,
        RightX,
        RightY,
        LeftTrigger,
        RightTrigger
    }

    public enum JoystickButton
    {
        A,
        B,
        X,
        Y,
        Back,
        Guide,
        Start,
        LeftStick,
        RightStick,
        LeftShoulder,
        RightShoulder,
        DpadUp,
        DpadDown,
        DpadLeft,
        DpadRight,
        Button1 = B,
        Button2 = X,
        Button6 = Start
    }

    public enum JoystickAxis
    {
        LeftX,
        LeftY,
        RightX,
        RightY,
        LeftTrigger,
        RightTrigger,
        Horizontal = LeftX,
        PositiveX = LeftX
    }
}
