/*
 * Checks the CalroFen discovery model and the S3Node and S3Port parsing against the
 * S3NetNodeStandIn. The tests cover finding the node, filling its DPB device list, a reliable
 * command round trip, and building and refreshing a node from XML and from setting bytes. FindNode
 * is the shared setup: it returns a CalroFen that already holds the node, with a nonzero device
 * count on port 0.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using CalroFen;
using CalroFen.model;
using NodeStandIn;
using Xunit;
using ZensaTra.DPB;
using ZensaTra.Network;
using ZensaTra.Network.RenteTia.Parameters;
using static ZensaTra.Tests.ArtNetTests;

namespace ZensaTra.Tests
{
    [Collection("network")]
    public class CalroFenTests
    {
        /// <summary>A CalroFen on 127.0.0.1 that has found the stand-in node and its DPB devices' count.</summary>
        internal static CalroFen.CalroFen FindNode(out List<S3Node> found, bool autoRefresh)
        {
            // Discovery goes directly to the node's address on port 17740, through the loopback
            // interface.
            var calroFen = new CalroFen.CalroFen { BroadcastEndpoint = new IPEndPoint(NODE, 17740), NetworkInterface = new NetIF("lo", LOCAL) };
            var nodes = new List<S3Node>();
            calroFen.NewNodeFound += (s, node) => nodes.Add(node);
            if (autoRefresh)
                calroFen.AutoRefresh = true;
            else
                calroFen.Refresh(new[] { NODE });
            // The result of WaitFor is ignored. Callers assert on found afterwards, so a timeout
            // shows up there as an empty list or a zero count.
            WaitFor(() => nodes.Count > 0 && nodes[0].Ports[0].DeviceCount > 0);
            found = nodes;
            return calroFen;
        }

        [Fact]
        public void AutoRefreshFindsTheNodeAndItsDeviceCount()
        {
            using (StartNodeStandIn())
            {
                var calroFen = FindNode(out List<S3Node> found, true);
                // Leaves time for further automatic refreshes, so Assert.Single also checks that
                // the same node is not reported twice.
                Thread.Sleep(600);
                calroFen.Close();
                S3Node node = Assert.Single(found);
                Assert.Equal(NODE, node.IP);
                Assert.Equal(S3Port.S3PortMode.DPB, node.Ports[0].PortMode);
                Assert.Equal(3, node.Ports[0].DeviceCount);
                Assert.Equal(S3Port.S3PortMode.DMX512, node.Ports[1].PortMode);
                // Nodes must hold the same instance that NewNodeFound handed out.
                Assert.Same(node, calroFen.Nodes.Values.Single());
            }
        }

        private static S3NetNodeStandIn StartNodeStandIn() => S3NetTests.StartNode();

        private static void AssertDevices(S3Node node)
        {
            S3DPBDevice[] devices = node.Ports[0].DPBProperties.Devices;
            // The null-conditional keeps an undiscovered (null) device from throwing, so it shows
            // up as a mismatch instead.
            Assert.Equal(new[] { "Stand-in RGB device", "Stand-in RGBW device", "Stand-in RGB device" }, devices.Select(d => d?.ProductType));
            Assert.Equal(DPB.DPB.LEDTypes.RGBW, devices[1].Capabilities.LedType);
            // The third device lacks the ColorManagement command flag. ColorManagementToolTests
            // expects that device to keep its old profile.
            Assert.Equal(0, (int)(devices[2].Capabilities.SupportedCommands & DPBCapabilities.CommandFlags.ColorManagement));
        }

        [Fact]
        public void DiscoverDevicesFillsThePortsDevices()
        {
            using (StartNodeStandIn())
            {
                var calroFen = FindNode(out List<S3Node> found, false);
                try
                {
                    bool finished = false;
                    calroFen.Finished += (s, e) => finished = true;
                    calroFen.DiscoverDevicesAsync(null);
                    // This is checked right after the call, so the test expects Finished to be
                    // raised before DiscoverDevicesAsync returns.
                    Assert.True(finished);
                    AssertDevices(found[0]);

                    // Refreshing the port from XML with the same count must clear every device
                    // entry to null, so the second discovery has to fill them again.
                    found[0].Ports[0].DPBProperties.Refresh(System.Xml.Linq.XElement.Parse("<Port><DPBInfo DeviceCount=\"3\" UniverseCount=\"1\" Speed=\"1 MBit\" /></Port>"));
                    Assert.All(found[0].Ports[0].DPBProperties.Devices, Assert.Null);
                    calroFen.DiscoverDevicesSingular(found.ToArray(), false);
                    AssertDevices(found[0]);
                }
                finally { calroFen.Close(); }
            }
        }

        [Fact]
        public void ReliableCommandConnectionSendsSlicedCommandAndReadsReply()
        {
            using (StartNodeStandIn())
            {
                var conn = new S3NetReliableCommandConnection(LOCAL, NODE);
                try
                {
                    byte[] profile = DPBColorManagementParameters.PROFILE_SRGB.GetBytes();
                    // The reply data is a color-management result whose CRC must equal the CRC of
                    // the profile bytes that were sent.
                    CommandResponse set = conn.SendCommand(0, 1, DPBCommand.OpCodes.SetColorManagement, profile, 16);
                    Assert.True(set.Success);
                    DPBColorManagementResult result = DPBColorManagementResult.Create(set.Data);
                    Assert.Equal(DPBCRC.GetCRC(profile), result.CRC);

                    CommandResponse get = conn.SendCommand(0, 1, DPBCommand.OpCodes.GetColorManagement, null, 16);
                    Assert.True(get.Success);
                    Assert.Equal(profile, get.Data);

                    // With 2 instead of 1 as the second argument, the command must fail.
                    Assert.False(conn.SendCommand(0, 2, DPBCommand.OpCodes.GetColorManagement, null, 16).Success);
                }
                finally { conn.Close(); }
            }
        }

        [Fact]
        public void NodeModelFromXmlAndParameters()
        {
            const string XML = "<S3Node Type=\"Pixel-Gate Mini\" ShortName=\"PG\" Mac=\"02:00:7F:00:00:02\" Opmode=\"Manual RGB\" FirmwareVersion=\"2.10.4\">" +
                "<Port Number=\"0\" Mode=\"DMX512\" StartUniverse=\"3\" /><Port Number=\"2\" Mode=\"S3DPB\" StartUniverse=\"4\" /></S3Node>";
            S3Node node = S3Node.CreateFromXML(NODE, XML);
            // Ports are numbered 0 and 2, so PortCount is the highest number plus one (3), and the
            // gap at 1 stays null.
            Assert.Equal(3, node.PortCount);
            Assert.Null(node.Ports[1]);
            Assert.Equal(S3Port.S3PortMode.DPB, node.Ports[2].PortMode);
            // A DPB port without a DPBInfo child has a device count of 0.
            Assert.Equal(0, node.Ports[2].DeviceCount);
            Assert.Equal("Manual RGB", node.OpMode.Description);
            // The comparison is numeric per part: 2.10.4 is newer than 2.9.9, although as text it
            // would sort first.
            Assert.True(node.FirmwareVersion.CompareTo(new FirmwareVersion(2, 9, 9)) > 0);
            Assert.True(node.HasElectricalProperties);

            // After this Refresh, the unknown opmode and the unparsable firmware text must fall
            // back to UNKNOWN. The added DPBInfo raises port 2's device count to 5.
            node.Refresh(NODE, XML.Replace("Manual RGB", "Warp Drive").Replace("2.10.4", "v2").Replace("StartUniverse=\"4\" />", "StartUniverse=\"4\"><DPBInfo DeviceCount=\"5\" UniverseCount=\"2\" Speed=\"3 MBit\" /></Port>"));
            Assert.Equal("UNKNOWN", node.OpMode.Description);
            Assert.Equal(FirmwareVersion.UNKNOWN, node.FirmwareVersion);
            Assert.Equal(5, node.Ports[2].DeviceCount);
            // A node element with only a Type attribute yields null rather than a node.
            Assert.Null(S3Node.CreateFromXML(NODE, "<S3Node Type=\"x\" />"));

            node.Refresh(new List<NodeSettingResponse>(NodeSettingResponse.GetSettingsFromBytes(new byte[] { 1, 0, 0x03, 0x60, 2, 0, (byte)'H', (byte)'A' })));
            Assert.Equal("HA", node.LongName);
        }
    }
}
