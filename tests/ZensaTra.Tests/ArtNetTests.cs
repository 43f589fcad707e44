/*
 * Drives the ArtNet class against an ArtNetNodeStandIn over loopback. Discovery fills
 * DetectedAddresses per universe, SendArtDMX reaches only a universe that a node reported, and
 * incoming DMX is cut into per-listener slices. WaitFor is the polling helper that the other
 * network test classes also import.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using NodeStandIn;
using Xunit;
using ZensaTra.Network;
using ZensaTra.Network.ArtNet;

namespace ZensaTra.Tests
{
    /// <summary>
    /// Test classes in the same xUnit collection run one after another, so the classes that share
    /// the loopback addresses and ports never use them at the same time.
    /// </summary>
    [Collection("network")]
    public class ArtNetTests
    {
        internal static readonly IPAddress LOCAL = IPAddress.Parse("127.0.0.1");
        internal static readonly IPAddress NODE = IPAddress.Parse("127.0.0.2");

        /// <summary>
        /// Polls the condition every 20 ms and returns true as soon as it holds. It returns false
        /// once waited passes timeoutMs. With 3000 the last check comes at 3020 ms, so a caller can
        /// wait slightly longer than the timeout.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int timeoutMs = 3000)
        {
            for (int waited = 0; !condition(); waited += 20)
            {
                if (waited > timeoutMs) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        [Fact]
        public void OutputFindsTheNodeAndSendsItsUniverse()
        {
            using (var node = new ArtNetNodeStandIn(NODE, new[] { 3, 4 }))
            {
                var received = new ConcurrentQueue<ArtDMXPacket>();
                node.DmxReceived += received.Enqueue;
                // Discovery is sent straight to the node's address on port 6454 instead of to a
                // broadcast.
                var anet = new ArtNet(LOCAL, true) { BroadcastEndpoint = new IPEndPoint(NODE, 6454) };
                try
                {
                    Assert.True(WaitFor(() => anet.DetectedAddresses[4] != null));
                    Assert.Equal(NODE, anet.DetectedAddresses[3].Address);
                    Assert.Null(anet.DetectedAddresses[0]);

                    // The test expects the first array element to be left out, so the node sees
                    // 10, 20, 30. Universe 0 has no detected node, so that send must not arrive.
                    anet.SendArtDMX(4u, new byte[] { 0, 10, 20, 30 });
                    anet.SendArtDMX(0u, new byte[] { 0, 1 });
                    Assert.True(WaitFor(() => received.Count > 0));
                    // Gives a wrongly sent second packet time to arrive before Assert.Single
                    // checks the count.
                    Thread.Sleep(100);
                    ArtDMXPacket packet = Assert.Single(received);
                    Assert.Equal(4, packet.Universe);
                    Assert.Equal(new byte[] { 10, 20, 30 }, packet.Data);
                }
                finally { anet.Close(); }
            }
        }

        private class Listener : IDMXListener
        {
            public int Universe { get; set; }
            public int StartChannel { get; set; }
            public int ChannelCount { get; set; }
            public ConcurrentQueue<byte[]> Updates { get; } = new ConcurrentQueue<byte[]>();
            public void DMXUpdate(byte[] channels) => Updates.Enqueue(channels);
        }

        [Fact]
        public void InputHandsEachListenerItsSlice()
        {
            using (var console = new ArtNetNodeStandIn(NODE, new[] { 0 }))
            {
                var anet = new ArtNet(LOCAL, false);
                var first = new Listener { Universe = 1, StartChannel = 0, ChannelCount = 2 };
                var last = new Listener { Universe = 1, StartChannel = 3, ChannelCount = 3 };
                var other = new Listener { Universe = 2, StartChannel = 0, ChannelCount = 2 };
                try
                {
                    anet.AddDMXListener(first);
                    anet.AddDMXListener(last);
                    anet.AddDMXListener(other);
                    // Only universe 1 listeners should hear this. first takes channels 0–1 (1, 2)
                    // and last takes channels 3–5 (4, 5, 6), so channel 0 is the first data byte
                    // here.
                    console.SendDmx(LOCAL, 1, new byte[] { 1, 2, 3, 4, 5, 6 });
                    Assert.True(WaitFor(() => first.Updates.Count > 0 && last.Updates.Count > 0));
                    Assert.Equal(new byte[] { 1, 2 }, first.Updates.Single());
                    Assert.Equal(new byte[] { 4, 5, 6 }, last.Updates.Single());
                    Assert.Empty(other.Updates);
                }
                finally { anet.Close(); }
            }
        }

        [Fact]
        public void InterfaceListHoldsLoopback()
        {
            Assert.Contains(NetIF.GetInterfaces(), nif => nif.IP.Equals(LOCAL));
        }
    }
}
