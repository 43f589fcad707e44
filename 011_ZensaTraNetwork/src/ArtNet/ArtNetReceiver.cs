/*
 * Listens on the owner's interface address at UDP 6454 on a dedicated thread and routes Art-Net
 * packets. Poll replies with manufacturer code "LE" go to the owning ArtNet through AddNode, and
 * ArtDmx frames are sliced for each matching IDMXListener. The constructor only binds the socket;
 * Start launches the loop. Close stops the loop by closing the socket, which makes the blocking
 * Receive throw, then joins the thread and discards the listener list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZensaTra.Network.ArtNet
{
    public class ArtNetReceiver
    {
        Socket _soReceiver;
        Thread _thReceiver;
        ArtNet _anet;
        byte[] rcvBuffer;
        List<IDMXListener> _dmxListeners;

        /// <summary>
        /// Stop flag read by the receive loop: Start clears it and Close sets it.
        /// </summary>
        bool done = true;

        public ArtNetReceiver(ArtNet anet)
        {
            _anet = anet;
            _dmxListeners = new List<IDMXListener>();
            _soReceiver = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // A 200000-byte socket buffer holds bursts of datagrams while Parse runs on the single
            // thread.
            _soReceiver.ReceiveBufferSize = 200000;
            IPEndPoint _endPoint = new IPEndPoint(anet.InterfaceIP, ArtNetConstants.UDPPORT);
            _soReceiver.Bind(_endPoint);
            // 2048 bytes fits an ArtDmx frame, which is at most 18 + 512 = 530 bytes.
            rcvBuffer = new byte[2048];
        }

        public void Start()
        {
            done = false;
            _thReceiver = new Thread(new ThreadStart(Receive));
            _thReceiver.Name = "ArtNet receiver thread";
            _thReceiver.Start();
        }

        void Receive()
        {
            // Every exception is swallowed, including the one Close triggers, and the loop then
            // sees done and exits.
            while (!done)
            {
                try
                {
                    int count = _soReceiver.Receive(rcvBuffer);
                    if (count > 8)
                    {
                        Parse(rcvBuffer, count);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// parse incomming data here
        /// </summary>
        /// <param name="data"></param>
        void Parse(byte[] data, int length)
        {
            //check headerstring
            if (Encoding.ASCII.GetString(data, 0, 7) != "Art-Net") return;
            // Byte 9 is the high byte, so 0x00 0x50 at bytes 8-9 reads as 0x5000 (OPOUTPUT).
            UInt32 opcode = ArtNetConstants.getWord(data[9], data[8]);
            switch (opcode)
            {
                case ArtNetConstants.OPPOLLREPLY:
                    ArtNetNode anetNode = new ArtNetNode(data);
                    // Replies from other manufacturers are parsed but not registered.
                    if (anetNode.ManufacturerCode.Equals("LE"))
                    {
                        System.Diagnostics.Debug.WriteLine("received reply");
                        _anet.AddNode(anetNode);
                    }
                    break;
                case ArtNetConstants.OPOUTPUT:
                    // Only the universe's low byte at offset 14 is compared. The channel count at
                    // 16-17 is big-endian: 0x02 0x00 gives 512.
                    byte uni = data[14];
                    int chanCount = data[16]<<8 | data[17];
                    foreach (IDMXListener l in _dmxListeners)
                    {
                        if (l.Universe == uni)
                        {
                            // Only listeners whose whole slice lies inside the received channel
                            // count are updated; with 512 channels, start 500 and count 12 ends on
                            // the last channel and is updated.
                            if (l.StartChannel + l.ChannelCount <= chanCount)
                            {
                                byte[] chans = new byte[l.ChannelCount];
                                // StartChannel is a zero-based offset into the channel data, which
                                // begins at byte 18; start 10 with count 3 copies bytes 28-30.
                                Array.Copy(data, 18 + l.StartChannel, chans, 0, chans.Length);
                                // Runs on the receiver thread, with a new array for each listener.
                                l.DMXUpdate(chans);
                            }
                        }
                    }
                    break;
            }
        }

        public void Close()
        {
            done = true;
            if (_soReceiver != null)
            {
                try
                {
                    // Closing the socket must come before Join. Receive has no timeout, so Join
                    // could otherwise wait until another datagram arrived.
                    _soReceiver.Shutdown(SocketShutdown.Receive);
                    _soReceiver.Close();
                }
                finally
                {
                    _soReceiver = null;
                }
            }

            if (_thReceiver != null)
            {
                try
                {
                    _thReceiver.Join();
                }
                finally
                {
                    _thReceiver = null;
                }
            }
            _dmxListeners.Clear();
            _dmxListeners = null;
        }
        internal void AddDMXListener(IDMXListener listener)
        {
            _dmxListeners.Add(listener);
        }

        internal void RemoveDMXListener(IDMXListener listener)
        {
            _dmxListeners.Remove(listener);
        }
    }
}
