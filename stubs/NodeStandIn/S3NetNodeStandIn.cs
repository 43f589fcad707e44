// Stand-in for an LED network node (a device): the S3Net side. It describes itself on an info
// request, forwards DPB commands to the DPB devices it plays (capabilities, device info, colour
// management) and answers from the state it keeps: the devices' profiles, node and port
// parameters, an uploaded firmware. It uses the packet classes of ZensaTra.Network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using ZensaTra.DPB;
using ZensaTra.Network.RenteTia;
using ZensaTra.Network.RenteTia.Packets;
using ZensaTra.Network.RenteTia.Parameters;
using static ZensaTra.Network.RenteTia.RenteTia;

namespace NodeStandIn
{
    public class S3NetNodeStandIn : IDisposable
    {
        /// <summary>The DPB devices sit on this port; port 1 is a DMX port.</summary>
        public const byte DPB_PORT = 0;
        /// <summary>Read replies are cut into fragments of this size.</summary>
        private const int FRAGMENT_SIZE = 32;
        private const ushort COMMAND_GET_CAPABILITIES = 0x14, COMMAND_GET_INFO = 0x18;
        private const uint REPLY_COMMAND_FLAG = 0x4000;
        private const uint ALL_DEVICES = 0xFFFFFFFF;

        public class Device
        {
            public DPBCapabilities Capabilities { get; set; }
            public byte[] ColorProfile { get; set; } = new DPBColorManagementParameters().GetBytes();
            public string ProductString => "Stand-in " + Capabilities.LedType + " device";
            /// <summary>The DPB commands the device has received.</summary>
            public uint ReceivedCommands { get; set; }
        }

        private readonly UdpClient _socket;
        private readonly Thread _thread;
        private volatile bool _running = true;
        private readonly DateTime _started = DateTime.Now;
        private readonly Dictionary<NodeParameterIDs, object> _nodeParameters = new Dictionary<NodeParameterIDs, object>();
        private readonly Dictionary<(byte, PortParameterIDs), object> _portParameters = new Dictionary<(byte, PortParameterIDs), object>();
        private readonly Dictionary<(uint, uint, uint), List<byte[]>> _slices = new Dictionary<(uint, uint, uint), List<byte[]>>();
        private MemoryStream _firmware;
        /// <summary>How many universes the DPB port outputs, from its start universe on.</summary>
        private readonly int _dpbUniverseCount;

        public IPAddress IP { get; }
        public Device[] Devices { get; }
        /// <summary>The firmware last uploaded and checked.</summary>
        public byte[] Firmware { get; private set; }
        public int SyncCount { get; private set; }

        /// <param name="deviceTypes">one entry a device, "RGB", "RGBW", ...; "-old" after it: firmware without colour management</param>
        /// <param name="universes">the universes the node outputs: the DMX port the last, the DPB port the others (0,1 unless given)</param>
        public S3NetNodeStandIn(IPAddress ip, string[] deviceTypes, int[] universes = null)
        {
            universes = universes ?? new[] { 0, 1 };
            _dpbUniverseCount = Math.Max(1, universes.Length - 1);
            IP = ip;
            Devices = deviceTypes.Select(CreateDevice).ToArray();
            _nodeParameters[NodeParameterIDs.LongName] = "Node stand-in";
            _nodeParameters[NodeParameterIDs.ShortName] = "StandIn";
            _nodeParameters[NodeParameterIDs.DeviceVersion] = new NodeFirmwareVersion(1, 2, 3);
            _nodeParameters[NodeParameterIDs.OperationMode] = (byte)NodeOperationModes.QuickNet;
            _nodeParameters[NodeParameterIDs.IPAddress] = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
            _nodeParameters[NodeParameterIDs.SubnetMask] = (byte)8;
            _nodeParameters[NodeParameterIDs.Serial] = 4711u;
            _nodeParameters[NodeParameterIDs.ManualRGBValues] = 0u;
            // A real node measures its CPU temperature; here it stays at this value unless a
            // client writes the parameter.
            _nodeParameters[NodeParameterIDs.CPUTemperature] = 41f;
            foreach (byte port in new byte[] { DPB_PORT, 1 })
            {
                _portParameters[(port, PortParameterIDs.ArtNetUniverse)] = (ushort)(port == DPB_PORT ? universes.First() : universes.Last());
                _portParameters[(port, PortParameterIDs.sACNUniverse)] = (ushort)(port + 1);
                _portParameters[(port, PortParameterIDs.StartChannel)] = (ushort)1;
                _portParameters[(port, PortParameterIDs.CombineMode)] = (byte)0;
                _portParameters[(port, PortParameterIDs.PowerActive)] = (byte)1;
                _portParameters[(port, PortParameterIDs.OutputVoltage)] = 24f;
            }
            _portParameters[(DPB_PORT, PortParameterIDs.DevicesFound)] = (byte)Devices.Length;
            _portParameters[(DPB_PORT, PortParameterIDs.DevicesPatched)] = (byte)Devices.Length;
            _socket = new UdpClient(new IPEndPoint(ip, RenteTia.UDP_PORT));
            _socket.Client.ReceiveTimeout = 200;
            _thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "S3Net stand-in" };
            _thread.Start();
        }

        private static Device CreateDevice(string type)
        {
            bool old = type.EndsWith("-old");
            var commands = DPBCapabilities.CommandFlags.Intensity | DPBCapabilities.CommandFlags.Raw | DPBCapabilities.CommandFlags.Latch;
            if (!old) commands |= DPBCapabilities.CommandFlags.ColorManagement;
            byte[] caps = new byte[DPBCapabilities.BYTE_LENGTH];
            // Every device reports the same fixed LED count and current, unlike real devices,
            // which report their own hardware.
            var capabilities = new DPBCapabilities(caps)
            {
                Version = DPBCapabilities.VERSION,
                LedType = (DPB.LEDTypes)Enum.Parse(typeof(DPB.LEDTypes), old ? type.Substring(0, type.Length - 4) : type, true),
                NumberOfLeds = 10,
                MaxCurrent = 350,
                SupportedCommands = commands,
                ReplyBufferSize = 64,
                BuildMajor = (byte)(old ? 1 : 2),
            };
            // ChannelCount is computed when the structure is read, so read it back once.
            return new Device { Capabilities = new DPBCapabilities(capabilities.GetAsBytes()) };
        }

        private void ReceiveLoop()
        {
            while (_running)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try { data = _socket.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                S3NetPacket packet = S3NetPacket.Parse(data);
                if (packet == null) continue;
                try { Handle(packet, data, from); }
                catch (Exception e) { Console.WriteLine("S3Net " + packet.OpCode + " from " + from + " failed: " + e.Message); }
            }
        }

        private void Send(S3NetPacket packet, IPEndPoint to) => _socket.Send(packet.PacketBytes, packet.PacketBytes.Length, to);

        private void Handle(S3NetPacket packet, byte[] data, IPEndPoint from)
        {
            switch (packet.OpCode)
            {
                case OpCodes.InfoRequest:
                    Send(new S3NetNodeReplyPacket(NodeXml()), from);
                    Console.WriteLine("S3Net info request from " + from + ": replied");
                    break;
                case OpCodes.Sync:
                    SyncCount++;
                    Console.WriteLine("S3Net sync from " + from.Address);
                    break;
                case OpCodes.S3DPBWrite:
                    var write = new S3NetDPBWritePacket(data);
                    HandleCommand(write.Port, write.Device, write.DPBCommand, write.Data ?? new byte[0], from);
                    break;
                case OpCodes.S3DPBWriteEx:
                    HandleSlice(new S3NetDPBWriteExPacket(data), from);
                    break;
                case OpCodes.S3DPBCapabilities:
                    var request = new S3NetDPBCapabilitiesPacket(data);
                    bool known = request.Port == DPB_PORT && request.Device + request.Count <= Devices.Length;
                    DPBCapabilities[] caps = request.Port == DPB_PORT
                        ? Devices.Skip((int)request.Device).Take((int)request.Count).Select(d => d.Capabilities).ToArray()
                        : new DPBCapabilities[0];
                    Send(new S3NetDPBCapabilitiesReplyPacket(request.Port, request.Device, known ? ErrorCodes.ReplyOK : ErrorCodes.ParameterError, caps), from);
                    break;
                case OpCodes.NodeParameters:
                    Send(new S3NetPacket(OpCodes.NodeParameters | OpCodes.ReplyFlag, NodeParameters(packet.Payload)), from);
                    break;
                case OpCodes.PortParameters:
                    Send(new S3NetPacket(OpCodes.PortParameters | OpCodes.ReplyFlag, PortParameters(packet.Payload)), from);
                    break;
                case OpCodes.FirmwarePrepareUpload:
                    _firmware = new MemoryStream();
                    Send(new S3NetReplyPacket(packet.OpCode | OpCodes.ReplyFlag, ErrorCodes.ReplyOK), from);
                    break;
                case OpCodes.FirmwareData:
                    byte[] chunk = packet.Payload;
                    _firmware?.Write(chunk, 0, chunk.Length);
                    Send(new S3NetReplyPacket(packet.OpCode | OpCodes.ReplyFlag, _firmware != null ? ErrorCodes.ReplyOK : ErrorCodes.ParameterError), from);
                    break;
                case OpCodes.FirmwareCheck:
                    // Any non-empty upload counts as valid and is only kept in Firmware; unlike a
                    // node's firmware check, its bytes are neither verified nor installed.
                    bool valid = _firmware != null && _firmware.Length > 0;
                    if (valid)
                    {
                        Send(new S3NetReplyPacket(packet.OpCode | OpCodes.ReplyFlag, ErrorCodes.ReplyProgress, 50), from);
                        Firmware = _firmware.ToArray();
                    }
                    Send(new S3NetReplyPacket(packet.OpCode | OpCodes.ReplyFlag, valid ? ErrorCodes.ReplyOK : ErrorCodes.ParameterError), from);
                    Console.WriteLine("S3Net firmware check: " + (valid ? Firmware.Length + " bytes" : "no firmware"));
                    break;
                case OpCodes.Reset:
                    Console.WriteLine("S3Net reset from " + from.Address);
                    break;
            }
        }

        /// <summary>
        /// A slice of a sliced command: acknowledged; a slice that is not the last gets a read
        /// reply without fragments, the last one the command's reply.
        /// </summary>
        private void HandleSlice(S3NetDPBWriteExPacket slice, IPEndPoint from)
        {
            var key = (slice.Port, slice.Device, slice.DPBCommand);
            if (slice.FragmentIndex == 0) _slices[key] = new List<byte[]>();
            if (!_slices.TryGetValue(key, out List<byte[]> slices) || slices.Count != slice.FragmentIndex)
            {
                Send(new S3NetDPBWriteReplyPacket(slice.Port, slice.Device, slice.DPBCommand, ErrorCodes.ParameterError), from);
                return;
            }
            slices.Add(slice.Data ?? new byte[0]);
            if (slices.Count < slice.NumFragments)
            {
                Send(new S3NetDPBWriteReplyPacket(slice.Port, slice.Device, slice.DPBCommand, ErrorCodes.ReplyOK), from);
                Send(new S3NetDPBReadReplyPacket(slice.Port, slice.Device, slice.DPBCommand | REPLY_COMMAND_FLAG, ErrorCodes.ReplyOK, new byte[0]), from);
                return;
            }
            _slices.Remove(key);
            HandleCommand(slice.Port, slice.Device, slice.DPBCommand, slices.SelectMany(s => s).ToArray(), from);
        }

        private void HandleCommand(uint port, uint device, uint command, byte[] data, IPEndPoint from)
        {
            bool all = device == ALL_DEVICES;
            bool known = port == DPB_PORT && (all || device < Devices.Length);
            Send(new S3NetDPBWriteReplyPacket(port, device, command, known ? ErrorCodes.ReplyOK : ErrorCodes.ParameterError), from);
            if (!known) return;
            var replies = new List<(uint device, byte[] reply)>();
            for (uint d = all ? 0 : device; d < (all ? Devices.Length : device + 1); d++)
            {
                byte[] reply = Execute(Devices[d], (ushort)(command & DPBCommand.OPCODE_MASK), data);
                Console.WriteLine($"DPB command 0x{command:X4} to {port}|{d}: " + (reply == null ? "refused" : reply.Length + " bytes reply"));
                // to a broadcast, a device that refuses the command does not answer
                if (reply != null || !all) replies.Add((d, reply));
            }
            // the node marks the last packet of all its replies with ReplyOKLast
            for (int i = 0; i < replies.Count; i++)
                SendReadReply(port, replies[i].device, command | REPLY_COMMAND_FLAG, replies[i].reply, i == replies.Count - 1, from);
        }

        /// <summary>The device's answer to a DPB command, or null where it refuses it.</summary>
        private static byte[] Execute(Device device, ushort command, byte[] data)
        {
            device.ReceivedCommands++;
            switch (command)
            {
                case COMMAND_GET_CAPABILITIES:
                    return device.Capabilities.GetAsBytes();
                case COMMAND_GET_INFO:
                    return InfoRecord((ushort)DPBInfoByteParser.InfoIDs.ProductString, Encoding.ASCII.GetBytes(device.ProductString))
                        .Concat(InfoRecord((ushort)DPBInfoByteParser.InfoIDs.BuildDateString, Encoding.ASCII.GetBytes("2026-12-13")))
                        .Concat(InfoRecord((ushort)DPBInfoByteParser.InfoIDs.StatReceivedPackets, BitConverter.GetBytes(device.ReceivedCommands)))
                        .ToArray();
                case (ushort)DPBCommand.OpCodes.SetColorManagement:
                    if ((device.Capabilities.SupportedCommands & DPBCapabilities.CommandFlags.ColorManagement) == 0) return null;
                    DPBColorManagementParameters profile = DPBColorManagementParameters.CreateFromBytes(data);
                    if (profile == null) return null;
                    device.ColorProfile = data;
                    return ColorManagementResult(device, profile, data);
                case (ushort)DPBCommand.OpCodes.GetColorManagement:
                    if ((device.Capabilities.SupportedCommands & DPBCapabilities.CommandFlags.ColorManagement) == 0) return null;
                    return device.ColorProfile;
                default:
                    return null;
            }
        }

        private static IEnumerable<byte> InfoRecord(ushort id, byte[] value)
        {
            return BitConverter.GetBytes(id).Concat(new[] { (byte)value.Length }).Concat(value);
        }

        /// <summary>
        /// A version 2 result: the profile's CRC, and the LEDs' intensity scaled to the target.
        /// </summary>
        private static byte[] ColorManagementResult(Device device, DPBColorManagementParameters profile, byte[] profileBytes)
        {
            byte[] result = new byte[2 + 24 + 2];
            BitConverter.GetBytes(DPBColorManagementResultV2.VERSION).CopyTo(result, 0);
            BitConverter.GetBytes((short)0).CopyTo(result, 2);
            BitConverter.GetBytes(DPBCRC.GetCRC(profileBytes)).CopyTo(result, 4);
            ushort scale = profile.MaximumIntensity ? (ushort)100 : Math.Min(profile.TargetIntensity, (ushort)100);
            BitConverter.GetBytes(scale).CopyTo(result, 8);
            BitConverter.GetBytes(scale).CopyTo(result, 10);
            BitConverter.GetBytes(device.Capabilities.NumberOfLeds).CopyTo(result, 12);
            return result;
        }

        private void SendReadReply(uint port, uint device, uint command, byte[] reply, bool last, IPEndPoint from)
        {
            if (reply == null)
            {
                Send(new S3NetDPBReadReplyPacket(port, device, command, ErrorCodes.ParameterError, new byte[0]) { NumFragments = 1 }, from);
                return;
            }
            ushort count = (ushort)Math.Max(1, (reply.Length + FRAGMENT_SIZE - 1) / FRAGMENT_SIZE);
            for (ushort i = 0; i < count; i++)
            {
                byte[] fragment = reply.Skip(i * FRAGMENT_SIZE).Take(FRAGMENT_SIZE).ToArray();
                Send(new S3NetDPBReadReplyPacket(port, device, command, last && i == count - 1 ? ErrorCodes.ReplyOKLast : ErrorCodes.ReplyOK, fragment)
                {
                    NumFragments = count,
                    FragmentIndex = i
                }, from);
            }
        }

        private byte[] NodeParameters(byte[] request)
        {
            _nodeParameters[NodeParameterIDs.Uptime] = (uint)(DateTime.Now - _started).TotalSeconds;
            List<NodeSettingResponse> asked = NodeSettingResponse.GetSettingsFromBytes(request);
            // Written values are stored as sent, without range checks, and change nothing else: a
            // new IPAddress leaves the socket bound to the constructor's address, unlike a real
            // node, which applies its settings.
            foreach (NodeSettingResponse setting in asked.Where(s => s.HasValue))
                _nodeParameters[setting.ParameterID] = setting.Value;
            IEnumerable<NodeParameterIDs> ids = request.Length == 0 ? _nodeParameters.Keys.ToList() : asked.Select(s => s.ParameterID);
            return Entries(ids.Select(id => new NodeSetting(id, _nodeParameters.TryGetValue(id, out object v) ? v : null).AsBytes));
        }

        private byte[] PortParameters(byte[] request)
        {
            List<PortSettingResponse> asked = PortSettingResponse.GetSettingsFromBytes(request);
            foreach (PortSettingResponse setting in asked.Where(s => s.HasValue))
                _portParameters[(setting.ParameterAddress.PortNumber, setting.ParameterAddress.ParameterID)] = setting.Value;
            return Entries(asked.Select(s =>
            {
                _portParameters.TryGetValue((s.ParameterAddress.PortNumber, s.ParameterAddress.ParameterID), out object v);
                return new PortSetting(s.ParameterAddress, v).AsBytes;
            }));
        }

        private static byte[] Entries(IEnumerable<byte[]> entries)
        {
            List<byte[]> list = entries.ToList();
            return BitConverter.GetBytes((ushort)list.Count).Concat(list.SelectMany(e => e)).ToArray();
        }

        /// <summary>The node's description, as the info request's reply carries it.</summary>
        private string NodeXml()
        {
            byte[] ip = IP.GetAddressBytes();
            string shortName = SecurityElement.Escape((string)_nodeParameters[NodeParameterIDs.ShortName]);
            string longName = SecurityElement.Escape((string)_nodeParameters[NodeParameterIDs.LongName]);
            return $"<S3Node Type=\"DPB Pixel-Router\" ShortName=\"{shortName}\" LongName=\"{longName}\"" +
                $" Mac=\"02:00:{ip[0]:X2}:{ip[1]:X2}:{ip[2]:X2}:{ip[3]:X2}\" Opmode=\"Quickpatch Network\" FirmwareVersion=\"{_nodeParameters[NodeParameterIDs.DeviceVersion]}\">" +
                $"<Port Number=\"{DPB_PORT}\" Mode=\"DPB\" StartUniverse=\"{_portParameters[(DPB_PORT, PortParameterIDs.ArtNetUniverse)]}\">" +
                $"<DPBInfo DeviceCount=\"{Devices.Length}\" UniverseCount=\"{_dpbUniverseCount}\" Speed=\"1 MBit\" /></Port>" +
                $"<Port Number=\"1\" Mode=\"DMX512\" StartUniverse=\"{_portParameters[((byte)1, PortParameterIDs.ArtNetUniverse)]}\" />" +
                "</S3Node>";
        }

        public void Dispose()
        {
            _running = false;
            _thread.Join();
            _socket.Close();
        }
    }
}
