using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using SharpDX;
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace sollavex.Millefoglie
{
    /// <summary>
    /// Per-device bundle: the SharpDX handle, its mapped reader, and a JoystickState reused between
    /// polls.
    /// </summary>
    class JoystickInfo
    {
        public Joystick Joystick;
        public DirectInputReader Reader;
        public JoystickState State;
    }

    /// <summary>
    /// Represents a service for interfacing with the joystick.
    /// </summary>
    public class DirectInputManager : JoystickManager, IDisposable
    {
        private DirectInput DirectInput;
        private Dictionary<Guid, JoystickInfo> Joysticks;
        private static Dictionary<uint, Dictionary<JoyStickMappingKey, string>> MappingList;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectInputManager"/> class.
        /// </summary>
        /// <param name="contentManager">The <see cref="MultiContentManager"/> used to load the resources.</param>
        public DirectInputManager(MultiContentManager contentManager)
        {
            DirectInput = new DirectInput();
            Joysticks = new Dictionary<Guid, JoystickInfo>();
            LoadMappings(contentManager);
            GetDevices();
        }

        public void Dispose()
        {
            foreach (var (guid, info) in Joysticks)
            {
                info.Joystick.Unacquire();
                info.Joystick.Dispose();
            }
            DirectInput.Dispose();
        }

        /// <summary>
        /// Gets all the unique IDs of the connected devices.
        /// </summary>
        public override IEnumerable<Guid> Guids => Joysticks.Keys;

        /// <inheritdoc/>
        public override JoyStickInput this[Guid guid] => Joysticks[guid].Reader.Input;

        /// <summary>
        /// Gets all the connected devices.
        /// </summary>
        public override void GetDevices()
        {
            try
            {
                // Devices that are already known are skipped, so this method can be called again
                // to pick up newly connected controllers. Installed but unplugged ones are not
                // listed.
                foreach (var deviceInstance in DirectInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
                {
                    if (!Joysticks.ContainsKey(deviceInstance.InstanceGuid))
                    {
                        Joystick joystick = null;
                        try
                        {
                            // A BufferSize of 128 sets the DirectInput event buffer for this device.
                            joystick = new Joystick(DirectInput, deviceInstance.InstanceGuid)
                            {
                                Properties = { BufferSize = 128 }
                            };
                            foreach (var deviceObject in joystick.GetObjects())
                            {
                                // Other type bits, such as force feedback, may stand beside the axis bits.
                                var flags = deviceObject.ObjectId.Flags & DeviceObjectTypeFlags.Axis;
                                switch (flags)
                                {
                                    case DeviceObjectTypeFlags.RelativeAxis:
                                    case DeviceObjectTypeFlags.AbsoluteAxis:
                                    case DeviceObjectTypeFlags.Axis:
                                        var properties = joystick.GetObjectPropertiesById(deviceObject.ObjectId);
                                        try
                                        {
                                            // Axes are rescaled to start at -1024. Devices that reject
                                            // the range change keep their default range.
                                            properties.Range = new InputRange(-1024, AxisRange);
                                        }
                                        catch { }
                                        break;
                                }
                            }
                            joystick.Acquire();
                            Joysticks[deviceInstance.InstanceGuid] = new JoystickInfo
                            {
                                Joystick = joystick,
                                Reader = new DirectInputReader(GetMapping(joystick)),
                                State = new JoystickState()
                            };
                        }
                        catch (Exception e)
                        {
                            // A device that fails to open is released and skipped, so the others
                            // are still registered; other faults still reach the caller.
                            joystick?.Dispose();
                            if (!(e is SharpDXException)) throw;
                        }
                    }
                }
            }
            catch (SharpDXException e) { }
        }

        /// <summary>
        /// Gets the button mapping of the specified <paramref name="joystick"/>.
        /// </summary>
        /// <param name="joystick">The <see cref="Joystick"/>.</param>
        /// <returns>A <see cref="Dictionary{TKey,TValue}"/> representing the button mappings of the specified <paramref name="joystick"/>.</returns>
        private static Dictionary<JoyStickMappingKey, string> GetMapping(Joystick joystick)
        {
            var vendorId = joystick.Properties.VendorId;
            var productId = joystick.Properties.ProductId;
            // The key puts the vendor in the high 16 bits and the product in the low 16 bits,
            // matching the id built in LoadMappings.
            var id = ((uint)vendorId << 16) | (uint)productId;
            if (!MappingList.TryGetValue(id, out var mapping))
            {
                // Devices that are not in the database fall back to this fixed entry, and a
                // KeyNotFoundException is thrown if the file lacks it.
                return MappingList[464387328];
            }
            return mapping;
        }

        /// <inheritdoc/>
        public override void Update()
        {
            foreach (var (guid, info) in Joysticks)
            {
                try
                {
                    info.Joystick.Poll();
                    // The State object is refilled in place, so no allocation happens per poll.
                    info.Joystick.GetCurrentState(ref info.State);
                    info.Reader.Read(info.State);
                }
                catch (SharpDXException e)
                {
                    // A device was "lost": forget it
                    Joysticks.Remove(guid);
                    info.Joystick.Unacquire();
                    info.Joystick.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads the mappings found in <c>gamecontrollerdb.txt</c>.
        /// </summary>
        /// <param name="contentManager">The <see cref="MultiContentManager"/> used to load the resources.</param>
        private static void LoadMappings(MultiContentManager contentManager)
        {
            MappingList = new Dictionary<uint, Dictionary<JoyStickMappingKey, string>>();
            foreach (var line in contentManager.ContentDirectories.ReadLines("gamecontrollerdb.txt"))
            {
                if (line.StartsWith("#") || line.Length == 0)
                    continue;
                var tokens = line.Split(',', StringSplitOptions.RemoveEmptyEntries);
                // Only lines whose first field is a 32-character GUID are used. The second field,
                // the name, is skipped by Skip(2).
                if (tokens[0].Length != 32)
                    continue;
                // Each remaining field is key:value. A field without a colon, or a duplicated key,
                // throws here.
                var coords = tokens.Skip(2).Select(x => x.Split(':', StringSplitOptions.RemoveEmptyEntries)).ToDictionary(x => x[0], x => x[1]);
                // A line with no platform field throws KeyNotFoundException.
                if (coords["platform"] != "Windows")
                    continue;
                coords.Remove("platform");
                // In the database GUID, the vendor and product are stored as little-endian hex, so
                // Reverse is applied before combining them into the same layout GetMapping uses.
                var vendor = uint.Parse(tokens[0].Substring(8, 4), NumberStyles.HexNumber).Reverse();
                var product = uint.Parse(tokens[0].Substring(16, 4), NumberStyles.HexNumber).Reverse();
                var id = vendor | product >> 16;
                var map = new Dictionary<JoyStickMappingKey, string>();
                // Every enum key is present in the map, with null where the line does not define
                // it, so later indexing by key never throws.
                foreach (JoyStickMappingKey item in Enum.GetValues(typeof(JoyStickMappingKey)))
                {
                    // Keys are matched by lowercased enum name, for example DpUp becomes dpup.
                    var key = item.ToString().ToLower();
                    coords.TryGetValue(key, out var button);
                    map[item] = button;
                }
                MappingList[id] = map;
            }
        }
    }
}
