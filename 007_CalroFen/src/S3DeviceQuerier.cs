/*
 * Reads DPB capability records and per-device binary info from an S3Net node and turns them into
 * S3DPBDevice objects stored on the node's ports. Query blocks through two phases. First it sends
 * chunked capability requests over its own UdpClient; ReceiveCallback hands a usable reply back
 * through _lastReply and wakes Query through _mre. Second, it sends a get-info write command to
 * every device still marked missing, while PacketReceivedHandler, subscribed to the RenteTia
 * connection, steps _rxstate and collects read-reply fragments into _fragmentedReplies, signalling
 * _areReplyFinished. CheckReplies refreshes _missing after each round, then CreateDevices builds
 * the devices and Finished is raised.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VellaRia.Logging;
using CalroFen.model;
using ZensaTra.DPB;
using ZensaTra.Network;
using ZensaTra.Network.RenteTia;
using ZensaTra.Network.RenteTia.Packets;

namespace CalroFen
{
    /// <summary>
    /// reads DPB capabilities and S3DPBDevices from S3Net node
    /// </summary>
    public class S3DeviceQuerier
    {
        /// <summary>
        /// Each capability chunk is sent at most 4 times: the do-while sends once per attempt value
        /// 0, 1, 2 and 3, because ++attempts &lt; 4 fails when attempts reaches 4.
        /// </summary>
        private const int RETRIES_CAPABILITIES = 4;
        /// <summary>
        /// Number of full binary-info rounds. The loop runs with attempts 1 through 5 and does not
        /// stop early; later rounds only contact devices still missing.
        /// </summary>
        private const int RETRIES_BINARY_INFO = 5;
        /// <summary>
        /// Millisecond wait for each capability reply; TIMEOUT_BINARY_INFO is the wait for each
        /// device's binary-info reply.
        /// </summary>
        private const int TIMEOUT_CAPABILITIES = 100;
        private const int TIMEOUT_BINARY_INFO = 300;
        /// <summary>
        /// Largest device count in one capability request. For example, a port with 40 devices is
        /// queried at offset 0 for 17 devices, at 17 for 17, and at 34 for 6.
        /// </summary>
        private const int CAPABILITIES_PER_QUERY = 17;
        /// <summary>
        /// DPB command sent in each binary-info write packet.
        /// </summary>
        private const uint DPB_COMMAND_GET_INFO_BINXML = 0x18;
        private const uint DPB_COMMAND_GET_CAPABILITIES_BIN = 0x14;
        //S3Net-Connection
        private S3Node _node;
        

        //UDP - variables for getting the DPB-Capabilities
        private RenteTiaRXConnection _s3Conn;
        /// <summary>
        /// UdpClient bound to an ephemeral local port, with the node endpoint on UDP 17740.
        /// Capability traffic goes through this client and ReceiveCallback, not through _s3Conn.
        /// </summary>
        private UdpState _capState;
        /// <summary>
        /// Reset before each capability send. ReceiveCallback sets it after every completed
        /// receive, even when no usable reply was stored.
        /// </summary>
        private ManualResetEvent _mre;
        /// <summary>
        /// Written on the receive-callback thread and read by Query, which clears it before each
        /// attempt. Null after a wake means there is no usable reply.
        /// </summary>
        public volatile S3NetDPBCapabilitiesReplyPacket _lastReply;

        //Sonstiges
        private QueryState _state = QueryState.Starting;

        //devices
        private S3Port[] _dpbPorts;
        /// <summary>
        /// Indexed [port number][device]. Inner arrays exist only for queried DPB ports; the others
        /// stay null, which PacketReceivedHandler checks before indexing.
        /// </summary>
        private ReplyAssembly[][] _fragmentedReplies;
        /// <summary>
        /// Same indexing as _fragmentedReplies. An entry stays null when no accepted reply covered
        /// that device.
        /// </summary>
        private DPBCapabilities[][] _capabilities;
        /// <summary>
        /// Binary-info receive state. Query sets WaitForWriteReply before each request. The handler
        /// moves from there to RXReplies on an OK ack, to Finished on the last fragment, or to
        /// Error; in Error every packet is ignored until the next request.
        /// </summary>
        private RXState _rxstate = RXState.Idle;
        /// <summary>
        /// Set when the last fragment arrives or when the node reports an error, so Query can stop
        /// waiting before TIMEOUT_BINARY_INFO.
        /// </summary>
        private AutoResetEvent _areReplyFinished;


        /// <summary>
        /// True while a device has no completed binary-info assembly. It is recomputed by
        /// CheckReplies after each round.
        /// </summary>
        private bool[][] _missing;

        public ILogger Logger { get; set; }
        public event EventHandler Finished;

        private void NotifyFinished()
        {
            Finished?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// creates new S3DeviceQuerier. Uses given localIP for network communication and for finding S3Devices.
        /// </summary>
        /// <param name="node">S3Node to read DPB capabilities and S3DPBDevices from</param>
        /// <param name="localIP">local IP address to use for communication with S3Node</param>
        public S3DeviceQuerier(S3Node node, IPAddress localIP)
        {
            _node = node;
            // Create UdpClients and RXConnections/States for packets
            _s3Conn = new RenteTiaRXConnection(localIP, node.IP);

            // The remote port 17740 matches the port S3NetReliableCommandConnection uses for the
            // node.
            _capState = new UdpState()
            {
                Udp = new UdpClient(new IPEndPoint(localIP, 0)),
                RemoteIPE = new IPEndPoint(node.IP, 17740)
            };
            _mre = new ManualResetEvent(false);
            _areReplyFinished = new AutoResetEvent(false);

            // Only DPB-mode ports with at least one device are queried. The outer arrays below are
            // sized by PortCount and indexed by PortNumber, so each such PortNumber must be below
            // PortCount or indexing throws.
            _dpbPorts = node.Ports.Where(p => p.PortMode == S3Port.S3PortMode.DPB && p.DeviceCount > 0).ToArray();
            _fragmentedReplies = new ReplyAssembly[node.PortCount][];
            _capabilities = new DPBCapabilities[node.PortCount][];
            _missing = new bool[node.PortCount][];

            foreach (var p in _dpbPorts)
            {
                _fragmentedReplies[p.PortNumber] = new ReplyAssembly[p.DeviceCount];
                _capabilities[p.PortNumber] = new DPBCapabilities[p.DeviceCount];
                _missing[p.PortNumber] = new bool[p.DeviceCount];
                // Every device starts as missing, so the first binary-info round asks each one.
                for (int i = 0; i < _missing[p.PortNumber].Length; i++)
                    _missing[p.PortNumber][i] = true;
            }
            // Subscribed after all arrays exist, because the handler indexes them as soon as
            // packets arrive.
            _s3Conn.PacketReceived += PacketReceivedHandler;

        }

        /// <summary>
        /// performs DPBCapabilities query and DPBDevice querying/creation. Blocks until everything is finished.
        /// </summary>
        public void Query()
        {
            LogLine(LogLevel.Info, "Starting DeviceQuery on " + _node.IP.ToString());
            // gather DPBCapabilities
            int attempts = 0;
            _state = QueryState.Capabilities;
            attempts = 0;
            //query capabilities for each dpb port
            foreach (var port in _dpbPorts)
            {
                // c counts devices still to query on this port; o is the device offset of the
                // current chunk.
                int c = port.DeviceCount;
                int o = 0;
                // query capabilities for all devices on port
                while (c > 0)
                {
                    bool success = false;
                    // each chunk gets the full number of attempts
                    attempts = 0;
                    int numDev = c > CAPABILITIES_PER_QUERY ? CAPABILITIES_PER_QUERY : c;
                    S3NetDPBCapabilitiesPacket packet = new S3NetDPBCapabilitiesPacket((uint)port.PortNumber, (uint)o, (uint)numDev);
                    do
                    {
                        // Clearing the reply and the event before each attempt keeps a late reply
                        // from an earlier attempt from being taken for this one.
                        _lastReply = null;
                        _mre.Reset();
                        try
                        {
                            // Each attempt issues a new BeginReceive; ReceiveCallback completes it
                            // and sets _mre.
                            IAsyncResult ar = _capState.Udp.BeginReceive(new AsyncCallback(ReceiveCallback), _capState);
                            LogLine(LogLevel.Trace, "Requesting Capabilities " + port.PortNumber.ToString() + "|" + o.ToString() + "-" + (o + numDev).ToString());
                            _capState.Udp.Send(packet.PacketBytes, packet.PacketBytes.Length, _capState.RemoteIPE);
                            //wait for udpreceive to return
                            bool signaled = _mre.WaitOne(TIMEOUT_CAPABILITIES);
                            if (signaled)
                            {
                                if (_lastReply != null)
                                {
                                    S3NetDPBCapabilitiesReplyPacket rep = _lastReply;
                                    //Check if replypacket fits request.
                                    if (rep.Port == port.PortNumber && rep.Device == o)
                                    {
                                        //assign capabilities (no matter if all caps were returned, we need cab of the rest in binary info queries
                                        int _n = rep.Capabilities.Length;
                                        // A reply is used only if its port and first device match
                                        // the request. Copying stops at the port's device count,
                                        // so surplus entries are dropped. Partial results are kept
                                        // for the binary-info phase.
                                        for (int i = 0; i < _n && i + o < _capabilities[port.PortNumber].Length; i++)
                                        {
                                            _capabilities[port.PortNumber][i + o] = rep.Capabilities[i];
                                        }

                                        // The chunk counts as done only with NoError and exactly
                                        // numDev entries. For example, a ParameterError reply
                                        // carrying 10 of 17 entries stores devices o to o+9, but
                                        // the chunk is retried.
                                        if (rep.ErrorCode == RenteTia.ErrorCodes.NoError && rep.Capabilities.Length == numDev)
                                        {
                                            LogLine(LogLevel.Trace, "S3NetCapabiltiesReply - received all OK");
                                            success = true;
                                        }
                                    }
                                    else
                                    {
                                        LogLine(LogLevel.Warn, "S3NetCapabiltiesReply does not match request.");
                                    }
                                }
                                else
                                {
                                    LogLine(LogLevel.Warn, "RX was signaled but reply packet is null.");
                                }
                            }
                            else
                            {
                                LogLine(LogLevel.Warn, "Timeout waiting for S3NetS3DPBReadReplyPacket");
                            }
                        }
                        catch (Exception e)
                        {
                            LogLine(LogLevel.Error, "Exception during S3Net communication with node. " + e.Message);
                        }
                    } while (!success && ++attempts < RETRIES_CAPABILITIES);
                    //increase  o - whether successful or not (we can try to get bin info, even if capabilities are not complete
                    o += numDev;
                    // The offset advances even after all attempts fail. Devices left without
                    // capabilities are still asked for binary info, but CreateDevices skips them.
                    c -= numDev;
                }
            }

            // gather DPBInfo for DevGroups per port
            // send command to all devices without BinInfo & resend until complete or max attempts reached
            _state = QueryState.BinaryInfo;
            attempts = 0;
            // Each round sends one request per missing device, one at a time, then lets
            // CheckReplies decide which devices are still missing.
            while (++attempts <= RETRIES_BINARY_INFO)
            {
                foreach (var port in _dpbPorts)
                {
                    for (int d = 0; d < port.DeviceCount; d++)
                    {
                        if (_missing[port.PortNumber][d])
                        {
                            LogLine(LogLevel.Trace, "InfoByDevice - " + port.PortNumber.ToString() + "|" + d.ToString() + " - attempt " + attempts.ToString());
                            // Reset the event and the state before sending, so an ack that arrives
                            // quickly is accepted by the handler and cannot leave a stale signal
                            // behind.
                            _areReplyFinished.Reset();
                            _rxstate = RXState.WaitForWriteReply;
                            S3NetDPBWritePacket p = new S3NetDPBWritePacket((uint)port.PortNumber, (uint)d, DPB_COMMAND_GET_INFO_BINXML, 270, null);
                            _s3Conn.SendData(p);
                            // A timeout is only logged. Whatever fragments arrived stay in the
                            // assembly until CheckReplies judges them.
                            bool timeout = !_areReplyFinished.WaitOne(TIMEOUT_BINARY_INFO);
                            if (timeout)
                            {
                                LogLine(LogLevel.Warn, "InfoByDevice - " + port.PortNumber.ToString() + "|" + d.ToString() + " - timed out after " + TIMEOUT_BINARY_INFO + "ms");
                            }
                        }
                    }
                }
                // CheckReplies discards incomplete assemblies, so the next round rebuilds them
                // from new fragments.
                CheckReplies();
            }
            // Runs after all rounds whether or not every device completed; gaps are logged per
            // device.
            CreateDevices();
            _state = QueryState.Finished;
            NotifyFinished();
        }

        /// <summary>
        /// cancels query and closes internal connection objects
        /// </summary>
        public void Close()
        {
            // The fields are nulled in finally blocks even if Close throws, and the ?. checks let
            // Close be called again.
            try { _s3Conn?.Close(); } finally { _s3Conn = null; }
            //closing conn doesn't kill our asyncreceive callback. we have to do that here
            try { _capState.Udp?.Close(); } finally { _capState.Udp = null; }
        }

        /// <summary>
        /// iterates fragmentedInfoReplies - searches for uncompleted incomings
        /// </summary>
        private void CheckReplies()
        {
            LogLine(LogLevel.Trace, "checking replies:");
            foreach (var port in _dpbPorts)
            {
                // Walks only the queried DPB ports, whose inner arrays are known to exist.
                for (uint d = 0; d < _fragmentedReplies[port.PortNumber].Length; d++)
                {
                    ReplyAssembly frag = _fragmentedReplies[port.PortNumber][d];
                    if (frag == null)
                    {
                        LogLine(LogLevel.Trace, "  " + port.PortNumber.ToString() + "|" + d.ToString() + ": null");
                    }
                    else if (!frag.LockCompleted())
                    {
                        //delete because uncompleted
                        LogLine(LogLevel.Trace, "  " + port.PortNumber.ToString() + "|" + d.ToString() + ": uncompleted/error -> dropping");
                        // Disposing and nulling an incomplete assembly makes the handler start a
                        // fresh one for the next round's fragments.
                        frag.Dispose();
                        _fragmentedReplies[port.PortNumber][d] = null;
                    }
                    // A device counts as missing exactly when no completed assembly remains in its
                    // slot.
                    _missing[port.PortNumber][d] = (_fragmentedReplies[port.PortNumber][d] == null);
                }
            }
        }

        private void CreateDevices()
        {
            //DPBDevices erstellen und einfügen
            foreach (var port in _dpbPorts)
            {
                // d doubles as the device address passed to S3DPBDevice.Create and as the index
                // into DPBProperties.Devices.
                for (byte d = 0; d < port.DeviceCount; d++)
                {
                    ReplyAssembly frag = _fragmentedReplies[port.PortNumber][d];
                    // A device is built only when it has both a completed reply and a capability
                    // record.
                    if (frag != null && frag.LockCompleted() && _capabilities[port.PortNumber][d] != null)
                    {
                        // create S3DPBDevice
                        S3DPBDevice dpbdev =  S3DPBDevice.Create(port, d , _capabilities[port.PortNumber][d], _fragmentedReplies[port.PortNumber][d].Reply);
                        if (dpbdev != null)
                        {
                            LogLine(LogLevel.Trace, "Created device " + port.PortNumber.ToString() + "|" + d.ToString() + ": " + dpbdev.ProductType);
                            // add/save dpbdevice
                            if (port.DPBProperties != null)
                            {
                                // Replaces any device already stored at that index.
                                port.DPBProperties.Devices[d] = dpbdev;
                            }
                            else
                            {
                                LogLine(LogLevel.Error, "could not save device to DPB-Port " + port.PortNumber.ToString() + " b/c DPBProperties is null!");
                            }
                        }
                        else
                        {
                            LogLine(LogLevel.Warn, "creating device " + port.PortNumber.ToString() + "|" + d.ToString() + " failed.");
                        }
                    }
                    else
                    {
                        LogLine(LogLevel.Warn, "could not create device " + port.PortNumber.ToString() + "|" + d.ToString() + " due to missing information");
                    }
                }
            }
        }

        private void LogLine(LogLevel l, string line)
        {
            // Does nothing when no Logger is set.
            Logger?.AddEntry(l, "[S3DeviceQuerier] " + line);
        }

        /// <summary>
        /// Callback for capabilities requests
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            // UdpState is a struct, so this is a boxed copy. It holds the same client and endpoint
            // references as _capState.
            UdpState state = (UdpState)ar.AsyncState;
            byte[] buffer = null;
            IPEndPoint ipeRemote = state.RemoteIPE;
            try
            {
                // EndReceive throws when the client was closed or the receive failed. That case is
                // logged and falls through to signal _mre.
                buffer = state.Udp.EndReceive(ar, ref ipeRemote);
            }
            catch (Exception e)
            {
                LogLine(LogLevel.Error, "S3CapabiltiesReply - Exception during EndReceive. " + e.Message);
                buffer = null;
            }
            // parse reply
            if (buffer != null)
            {
                S3NetPacket packet = S3NetPacket.Parse(buffer);
                // Any other packet type clears _lastReply, so Query treats the wake as having no
                // reply.
                if (packet != null && packet is S3NetDPBCapabilitiesReplyPacket)
                {
                    // if it was a S3NetCapabilitiesReply -> asssign to last reply and signal
                    S3NetDPBCapabilitiesReplyPacket cr = (S3NetDPBCapabilitiesReplyPacket)packet;
                    // NoError replies are always stored. ParameterError replies are stored only if
                    // they carry at least one capability. Other errors store nothing, leaving the
                    // null that Query set.
                    if (cr.ErrorCode == RenteTia.ErrorCodes.NoError)
                    {
                        LogLine(LogLevel.Trace, "S3CapabilitiesReply - received full answer");
                        _lastReply = cr;
                    }
                    else if (cr.ErrorCode == RenteTia.ErrorCodes.ParameterError)
                    {
                        LogLine(LogLevel.Trace, "S3CapabilitiesReply - Parameter Error");
                        if (cr.Capabilities != null && cr.Capabilities.Length > 0)
                        {
                            _lastReply = cr;
                        }
                    }
                    else
                    {
                        LogLine(LogLevel.Warn, "S3CapabiltiesReply - Error:" + cr.ErrorCodeRAW.ToString());
                    }
                }
                else _lastReply = null; // ignore any other packets
            }
            // Set on every path so Query wakes at once instead of waiting out the timeout, then
            // decides whether to retry from _lastReply.
            _mre.Set();
        }

        private void PacketReceivedHandler(object sender, S3NetPacketReceivedEventArgs eArgs)
        {
            S3NetPacket packet = eArgs.S3NetPacket; ;
            // Error state => ignore anything
            if (_rxstate == RXState.Error)
            {
                LogLine(LogLevel.Trace, "rx error state - ignoring packet");
                return;
            }
            // Write/DPB Command Reply received
            if (packet is S3NetDPBWriteReplyPacket)
            {
                S3NetDPBWriteReplyPacket p = (S3NetDPBWriteReplyPacket)packet;
                // wanted = waiting for reply
                if (_rxstate == RXState.WaitForWriteReply)
                {
                    if (p.ErrorCode == RenteTia.ErrorCodes.NoError)
                    {
                        LogLine(LogLevel.Trace, "node acked write reply - changing to RXReplies");
                        // An OK ack opens the state for read replies that carry the binary info.
                        _rxstate = RXState.RXReplies;
                    }
                    else
                    {
                        LogLine(LogLevel.Warn, "node replied with error " + p.ErrorCode.ToString());
                        _rxstate = RXState.Error;
                        // Waking Query on a node error ends the wait for this device. The device
                        // stays missing and is retried next round.
                        _areReplyFinished.Set();
                    }
                }
                else
                {
                    LogLine(LogLevel.Warn, "unexpected write reply in state " + _rxstate.ToString() + ". Going to idle state");
                    // Any write reply outside WaitForWriteReply moves to Error, so read replies
                    // that follow are dropped until the next request.
                    _rxstate = RXState.Error;
                }
            }
            // Read Data Reply received
            else if (packet is S3NetDPBReadReplyPacket)
            {
                S3NetDPBReadReplyPacket p = (S3NetDPBReadReplyPacket)packet;
                // Fragments are filed by the port and device in the packet itself, not by the
                // device last requested.
                if (_rxstate == RXState.RXReplies)
                {
                    uint device = p.Device;
                    uint port = p.Port;
                    LogLine(LogLevel.Trace, "received read reply from " + port + "|" + device + " - fragment " + p.FragmentIndex + "/" + p.NumFragments);
                    if (p.ErrorCode == RenteTia.ErrorCodes.NoError || p.ErrorCode == RenteTia.ErrorCodes.LastFragment)
                    {
                        //ignore replies from non-existant ports/devices
                        if (port < _fragmentedReplies.Length && _fragmentedReplies[port] != null && device < _fragmentedReplies[port].Length)
                        {
                            //first fragment - create new Fragmented
                            if (_fragmentedReplies[port][device] == null)
                                _fragmentedReplies[port][device] = new ReplyAssembly();
                            _fragmentedReplies[port][device].AddFragment(p);
                            // A LastFragment code ends reception. Finished then rejects any
                            // further read replies for this request.
                            if (p.ErrorCode == RenteTia.ErrorCodes.LastFragment)
                            {
                                LogLine(LogLevel.Trace, "received last packet - RX finished");
                                _rxstate = RXState.Finished;
                                _areReplyFinished.Set();
                            }
                        }
                        else
                        {
                            LogLine(LogLevel.Info, "ignoring read reply from out of range device " + p.Port.ToString() + "|" + p.Device.ToString());
                        }
                    }
                    else
                    {
                        LogLine(LogLevel.Warn, "node replied with error " + p.ErrorCode.ToString());
                        _rxstate = RXState.Error;
                        _areReplyFinished.Set();
                    }
                }
                else
                {
                    LogLine(LogLevel.Warn, "unexpected read reply in state " + _rxstate.ToString());
                }
            }
            else
            {
                LogLine(LogLevel.Info, "received unknown packet - ignored");
            }
        }

        /// <summary>
        /// Passed to BeginReceive as the async state, pairing the capability client with the node
        /// endpoint.
        /// </summary>
        public struct UdpState
        {
            public UdpClient Udp;
            public IPEndPoint RemoteIPE;
        }

        private enum QueryState
        {
            Starting,
            Capabilities,
            BinaryInfo,
            Finished
        }

        /// <summary>
        /// Idle is only the initial value. Each request restarts the sequence WaitForWriteReply,
        /// then RXReplies, then Finished, with Error possible from the first two.
        /// </summary>
        private enum RXState
        {
            Idle,
            WaitForWriteReply,
            RXReplies,
            Finished,
            Error
        }
    }
}
