// Stand-in for SharpDX.DirectInput and SharpDX.SharpDXException (DirectInputManager,
// DirectInputReader). SharpDX.DirectInput is not served here and the served SharpDX core can't
// construct its exception on Linux. This plain device API lists the game controllers attached to
// it: none, unless a test attaches a VirtualPad. Only the members the engine calls are here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpDX
{
    public class SharpDXException : Exception
    {
        public SharpDXException(string message) : base(message) { }
    }
}

namespace SharpDX.DirectInput
{
    public enum DeviceClass { GameControl = 4 }

    public enum DeviceEnumerationFlags { AttachedOnly = 1 }

    [Flags]
    public enum DeviceObjectTypeFlags
    {
        RelativeAxis = 1,
        AbsoluteAxis = 2,
        Axis = 3,
        ForceFeedbackActuator = 0x1000000,
    }

    /// <summary>A game controller a test attaches; its state is what Poll and GetCurrentState hand over.</summary>
    public class VirtualPad
    {
        public Guid InstanceGuid { get; } = Guid.NewGuid();
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public List<DeviceObjectTypeFlags> Objects { get; } = new List<DeviceObjectTypeFlags>();
        public JoystickState State { get; } = new JoystickState();
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
    }

    public class InputRange
    {
        /// <summary>
        /// Minimum and maximum are dropped here, unlike SharpDX, whose InputRange keeps them.
        /// </summary>
        public InputRange(int minimum, int maximum) { }
    }

    public class ObjectProperties
    {
        public InputRange Range { get; set; }
    }

    public struct DeviceObjectId
    {
        public DeviceObjectTypeFlags Flags { get; internal set; }
        public int InstanceNumber { get; internal set; }
    }

    public class DeviceObjectInstance
    {
        public DeviceObjectId ObjectId { get; internal set; }
    }

    public class JoystickState
    {
        public bool[] Buttons { get; } = new bool[128];
        public int[] PointOfViewControllers { get; } = new[] { -1, -1, -1, -1 };
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int RotationX { get; set; }
        public int RotationY { get; set; }
        public int RotationZ { get; set; }

        internal void CopyFrom(JoystickState other)
        {
            Array.Copy(other.Buttons, Buttons, Buttons.Length);
            Array.Copy(other.PointOfViewControllers, PointOfViewControllers, PointOfViewControllers.Length);
            X = other.X; Y = other.Y; Z = other.Z;
            RotationX = other.RotationX; RotationY = other.RotationY; RotationZ = other.RotationZ;
        }
    }

    public class DirectInput : IDisposable
    {
        private static readonly List<VirtualPad> Attached = new List<VirtualPad>();

        public static void Attach(VirtualPad pad)
        {
            lock (Attached) Attached.Add(pad);
        }

        public static void Detach(VirtualPad pad)
        {
            lock (Attached) Attached.Remove(pad);
        }

        internal static VirtualPad Find(Guid guid)
        {
            lock (Attached) return Attached.FirstOrDefault(p => p.InstanceGuid == guid);
        }

        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            // Both arguments are ignored, so every attached pad is listed. SharpDX, by contrast,
            // filters by device class and attachment.
            lock (Attached) return Attached.Select(p => new DeviceInstance { InstanceGuid = p.InstanceGuid }).ToList();
        }

        public void Dispose() { }
    }

    public class JoystickProperties
    {
        public int BufferSize { get; set; }
        public int VendorId { get; internal set; }
        public int ProductId { get; internal set; }
    }

    public class Joystick : IDisposable
    {
        private readonly Guid Guid;
        private readonly VirtualPad Pad;
        private readonly Dictionary<DeviceObjectId, ObjectProperties> ObjectProperties = new Dictionary<DeviceObjectId, ObjectProperties>();

        public JoystickProperties Properties { get; }

        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
            Guid = instanceGuid;
            Pad = DirectInput.Find(instanceGuid) ?? throw new SharpDXException("Device not found");
            Properties = new JoystickProperties { VendorId = Pad.VendorId, ProductId = Pad.ProductId };
        }

        public IList<DeviceObjectInstance> GetObjects()
        {
            return Pad.Objects.Select((f, i) => new DeviceObjectInstance { ObjectId = new DeviceObjectId { Flags = f, InstanceNumber = i } }).ToList();
        }

        public ObjectProperties GetObjectPropertiesById(DeviceObjectId id)
        {
            if (!ObjectProperties.TryGetValue(id, out var properties))
            {
                ObjectProperties[id] = properties = new ObjectProperties();
            }
            return properties;
        }

        /// <summary>
        /// Does nothing, unlike SharpDX, where Acquire obtains access to the device.
        /// </summary>
        public void Acquire() { }

        public void Unacquire() { }

        public void Poll()
        {
            // Only checks that the pad is still attached. SharpDX instead polls the hardware.
            if (DirectInput.Find(Guid) is null)
            {
                throw new SharpDXException("Input lost");
            }
        }

        public void GetCurrentState(ref JoystickState state)
        {
            state.CopyFrom(Pad.State);
        }

        public void Dispose() { }
    }
}
