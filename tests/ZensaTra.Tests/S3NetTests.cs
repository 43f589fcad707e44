/*
 * Checks the RenteTia protocol classes against an in-process S3NetNodeStandIn node reached at the
 * addresses LOCAL and NODE from ArtNetTests. It covers blocking and broadcast device queries,
 * reliable sliced sends, node and port parameters read synchronously and asynchronously, firmware
 * upload, the endpoint's info request and sync broadcast, and packet parsing with fragment
 * assembly. The class sits in the network collection, so xUnit does not run it alongside the other
 * classes of that collection, which use the same addresses and ports. Each test starts its own
 * node and disposes it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using NodeStandIn;
using Xunit;
using ZensaTra.DPB;
using ZensaTra.Network.RenteTia;
using ZensaTra.Network.RenteTia.Packets;
using ZensaTra.Network.RenteTia.Parameters;
using static ZensaTra.Tests.ArtNetTests;

namespace ZensaTra.Tests
{
    [Collection("network")]
    public class S3NetTests
    {
        /// <summary>
        /// Command ids sent in DPB write packets: the first reads a device's info block, parsed
        /// with DPBInfoByteParser, and the second reads its capabilities, parsed with
        /// DPBCapabilities.
        /// </summary>
        private const uint GET_INFO = 0x18, GET_CAPABILITIES = 0x14;

        /// <summary>
        /// The broadcast test expects three devices from these names, the second one RGBW.
        /// </summary>
        internal static S3NetNodeStandIn StartNode() => new S3NetNodeStandIn(NODE, new[] { "RGB", "RGBW", "RGB-old" });

        [Fact]
        public void QueryReadsTheDeviceInfo()
        {
            // asked while no node answers, the query times out; asked again, it forgets that error
            var query = new RenteTiaQuery(LOCAL, NODE, new S3NetDPBWritePacket(S3NetNodeStandIn.DPB_PORT, 1, GET_INFO, 200)) { Timeout = 300 };
            Assert.Null(query.QueryBlocking());
            Assert.True(query.HasError);
            query.Timeout = 2000;
            using (StartNode())
            {
                byte[] info = query.QueryBlocking();
                // Closing right after the reply frees the query's socket before the node is
                // disposed.
                query.Close();
                Assert.False(query.HasError, query.ErrorString);
                Assert.Equal("Stand-in RGBW device", DPBInfoByteParser.GetInfoAsString(info, DPBInfoByteParser.InfoIDs.ProductString));
                // Only the second query reached the node, so the device counts one received
                // packet.
                Assert.Equal(1u, DPBInfoByteParser.GetInfoAsUint32(info, (ushort)DPBInfoByteParser.InfoIDs.StatReceivedPackets));

                // Device 7 does not exist on the node, so the write fails and the error text
                // starts with the ParameterError code.
                var missing = new RenteTiaQuery(LOCAL, NODE, new S3NetDPBWritePacket(S3NetNodeStandIn.DPB_PORT, 7, GET_INFO, 200)) { Timeout = 2000 };
                Assert.Null(missing.QueryBlocking());
                missing.Close();
                Assert.StartsWith("Write error: ParameterError", missing.ErrorString);
            }
        }

        [Fact]
        public void BroadcastQueryCollectsOneReplyPerDevice()
        {
            using (StartNode())
            {
                // Device 0xFFFFFFFF addresses all devices; the query gathers one reply from each,
                // expected in device order 0, 1, 2.
                var query = new RenteTiaBroadcastQuery(LOCAL, NODE, new S3NetDPBWritePacket(S3NetNodeStandIn.DPB_PORT, 0xFFFFFFFF, GET_CAPABILITIES, 200));
                var finished = new ManualResetEventSlim();
                query.FinishedQuery += (s, e) => finished.Set();
                // QueryAsync returns at once and FinishedQuery is raised later, so the test waits
                // on an event for up to 3 s.
                query.QueryAsync();
                Assert.True(finished.Wait(3000));
                List<S3NetReply> replies = query.Replies;
                query.Close();
                Assert.False(query.HasError, query.ErrorString);
                Assert.Equal(new byte[] { 0, 1, 2 }, replies.Select(r => r.Device));
                Assert.Equal(DPB.DPB.LEDTypes.RGBW, new DPBCapabilities(replies[1].Reply).LedType);
            }
        }

        [Fact]
        public void ReliableConnectionSendsSlicedData()
        {
            using (S3NetNodeStandIn node = StartNode())
            {
                byte[] profile = DPBColorManagementParameters.PROFILE_7X4_CW.GetBytes();
                var conn = new RenteTiaReliableConnection(LOCAL, NODE);
                try
                {
                    // The profile must reach device 0 whole, and the last reply must carry
                    // ReplyOKLast; device 2 of the node answers the same data with a failure,
                    // giving ReplyFailed.
                    Assert.Equal(RenteTiaReliableConnection.SendStatus.Succeeded,
                        conn.SendData(S3NetNodeStandIn.DPB_PORT, 0, (ushort)DPBCommand.OpCodes.SetColorManagement, profile, 16, 200));
                    Assert.Equal(profile, node.Devices[0].ColorProfile);
                    Assert.Equal(RenteTia.ErrorCodes.ReplyOKLast, conn.LastReadReplyPacket.ErrorCode);
                    Assert.Equal(RenteTiaReliableConnection.SendStatus.ReplyFailed,
                        conn.SendData(S3NetNodeStandIn.DPB_PORT, 2, (ushort)DPBCommand.OpCodes.SetColorManagement, profile, 16, 200));
                }
                finally { conn.Close(); }
            }
        }

        [Fact]
        public void ParametersSetThenGetAreTypedByTheirId()
        {
            using (StartNode())
            {
                var conn = new RenteTiaParameterConnection(LOCAL, NODE);
                try
                {
                    conn.SetNodeParameters(new List<NodeSetting> { new NodeSetting(NodeParameterIDs.LongName, "Hall A"), new NodeSetting(NodeParameterIDs.ArtNetTimeout, (ushort)300) });
                    // Values come back typed by parameter id: a string, a ushort, a uint, a float,
                    // a version printing as 1.2.3, and a Mac with no value.
                    IList<NodeSettingResponse> node = conn.GetNodeParameters(new[] { NodeParameterIDs.LongName, NodeParameterIDs.ArtNetTimeout, NodeParameterIDs.Serial, NodeParameterIDs.CPUTemperature, NodeParameterIDs.DeviceVersion, NodeParameterIDs.Mac });
                    Assert.Equal("Hall A", node[0].Value);
                    Assert.Equal((ushort)300, node[1].Value);
                    Assert.IsType<uint>(node[2].Value);
                    Assert.IsType<float>(node[3].Value);
                    Assert.Equal("1.2.3", node[4].Value.ToString());
                    Assert.False(node[5].HasValue);

                    var universe = new PortParameterAddress(1, PortParameterIDs.ArtNetUniverse);
                    // Port 1's Art-Net universe is set to 9 and read back; responses keep the
                    // order asked, so First is the universe.
                    conn.SetPortParameters(new[] { new PortSetting(universe, (ushort)9) });
                    PortSetting port = conn.GetPortParameters(new[] { universe, new PortParameterAddress(0, PortParameterIDs.DevicesFound) }).First();
                    Assert.Equal((ushort)9, port.Value);

                    Assert.NotNull(conn.GetAllNodeParameters());
                    // With the remote address moved to one where no node answers, the same call
                    // returns null rather than throwing.
                    conn.RemoteIP = IPAddress.Parse("127.0.0.3");
                    Assert.Null(conn.GetAllNodeParameters());
                }
                finally { conn.Close(); }
            }
        }

        [Fact]
        public void AsyncParameterConnectionReadsPortParameters()
        {
            // a request that a silent node never answers fails instead of waiting for ever
            using (var silentNode = new System.Net.Sockets.UdpClient(new IPEndPoint(NODE, 17740)))
            {
                // The bare UdpClient on port 17740 takes the request but never answers; the task
                // must fault within 5 s, and Wait rethrows its error wrapped in an
                // AggregateException.
                var unanswered = new S3NetParameterAsyncConnection(LOCAL, NODE);
                Assert.Throws<AggregateException>(() => unanswered.GetNodeParametersAllAsync().Wait(5000));
                unanswered.Close();
            }
            using (StartNode())
            {
                var conn = new S3NetParameterAsyncConnection(LOCAL, NODE);
                try
                {

                    // Result blocks until the reply arrives; the port's device count is a byte, 3
                    // for this node.
                    List<PortSettingResponse> ports = conn.GetPortParametersAsync(new List<PortParameterAddress> { new PortParameterAddress(0, PortParameterIDs.DevicesFound) }).Result;
                    Assert.Equal((byte)3, ports.Single().Value);
                    Assert.Contains(conn.GetNodeParametersAllAsync().Result, s => s.ParameterID == NodeParameterIDs.ShortName && (string)s.Value == "StandIn");
                }
                finally { conn.Close(); }
            }
        }

        [Fact]
        public void FirmwareUploadEndsWithSuccess()
        {
            string file = Path.GetTempFileName();
            // 3000 bytes counting from 0 to 255 over and over, so any lost or reordered slice
            // changes the data compared below.
            byte[] firmware = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, firmware);
            try
            {
                using (S3NetNodeStandIn node = StartNode())
                {
                    var upload = new RenteTiaFirmwareUpload(LOCAL, NODE, file, false);
                    bool? success = null;
                    var progress = new List<double>();
                    var finished = new ManualResetEventSlim();
                    upload.Progressed += (s, e) => progress.Add(e.Progress);
                    // Finished reports success and signals the wait; the node must then hold
                    // exactly the file's bytes, and the last progress value must be 100.
                    upload.Finished += (s, e) => { success = e.FinishedSuccessfully; finished.Set(); };
                    upload.Start();
                    Assert.True(finished.Wait(5000));
                    Assert.True(success, upload.ErrorMessage);
                    Assert.Equal(firmware, node.Firmware);
                    Assert.Equal(100, progress.Last());
                }
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void EndpointFindsTheNodeAndSendsSync()
        {
            using (S3NetNodeStandIn node = StartNode())
            {
                // Pointing the broadcast endpoint at NODE makes broadcasts reach the node
                // directly.
                var s3net = new RenteTia(LOCAL, true, false) { BroadcastEndpoint = new IPEndPoint(NODE, RenteTia.UDP_PORT) };
                var replies = new List<S3NetPacketReceivedEventArgs>();
                var replied = new ManualResetEventSlim();
                s3net.PacketReceivedEvent += (s, e) => { replies.Add(e); replied.Set(); };
                try
                {
                    // The node's reply comes through PacketReceivedEvent as a node reply packet
                    // whose XML info lists three devices.
                    s3net.SendInfoRequest(NODE);
                    Assert.True(replied.Wait(2000));
                    Assert.Equal(NODE, replies[0].RemoteIP);
                    var reply = Assert.IsType<S3NetNodeReplyPacket>(replies[0].S3NetPacket);
                    Assert.Contains("<DPBInfo DeviceCount=\"3\"", reply.XMLInfo);

                    s3net.BroadcastSync();
                    // WaitFor from ArtNetTests waits for the node to count one sync.
                    Assert.True(WaitFor(() => node.SyncCount == 1));
                }
                finally { s3net.Close(); }
            }
        }

        [Fact]
        public void PacketRules()
        {
            // Forty zero bytes and a three-byte buffer both parse to null.
            Assert.Null(S3NetPacket.Parse(new byte[40]));
            Assert.Null(S3NetPacket.Parse(new byte[] { 1, 2, 3 }));

            var writeReply = new S3NetDPBWriteReplyPacket(1, 2, 0x18, RenteTia.ErrorCodes.ReplyOK);
            // A reply's opcode is the request's opcode ORed with ReplyFlag, and parsing its bytes
            // gives back the typed reply with its device number.
            Assert.Equal(OpCodes.S3DPBWrite | OpCodes.ReplyFlag, writeReply.OpCode);
            var parsed = Assert.IsType<S3NetDPBWriteReplyPacket>(S3NetPacket.Parse(writeReply.PacketBytes));
            Assert.Equal(2u, parsed.Device);
            // A firmware data packet parses as the plain S3NetReplyPacket.
            Assert.IsType<S3NetReplyPacket>(S3NetPacket.Parse(new S3NetPacket(OpCodes.FirmwareData, new byte[] { 9 }).PacketBytes));

            var assembly = new ReplyAssembly();
            // Fragments arrive out of order, 2, 0, 1. The assembly stays incomplete until all
            // three are in, then joins them by index: fragment i holds 10i and 10i+1, giving 0, 1,
            // 10, 11, 20, 21.
            foreach (ushort i in new ushort[] { 2, 0, 1 })
            {
                Assert.Equal(ReplyAssembly.ReplyState.Incomplete, assembly.State);
                assembly.AddFragment(new S3NetDPBReadReplyPacket(0, 0, 0x4018, RenteTia.ErrorCodes.ReplyOK, new[] { (byte)(10 * i), (byte)(10 * i + 1) }) { NumFragments = 3, FragmentIndex = i });
            }
            Assert.Equal(ReplyAssembly.ReplyState.Complete, assembly.State);
            Assert.Equal(new byte[] { 0, 1, 10, 11, 20, 21 }, assembly.Reply);
        }
    }
}
