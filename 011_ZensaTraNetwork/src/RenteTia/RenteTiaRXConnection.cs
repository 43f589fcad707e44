/*
 * Owns one UDP socket, bound to the local address on a system-chosen port, that both sends packets
 * to the remote host on port 17740 and receives on a dedicated thread. A datagram is kept only
 * when it comes from exactly that remote endpoint and parses into a packet. Kept packets are then
 * raised through PacketReceived on the receive thread. Close clears the running flag, closes the
 * socket to unblock the pending receive, and aborts the thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZensaTra.Network.RenteTia.Packets;

namespace ZensaTra.Network.RenteTia
{
    /// <summary>
    /// Represents a udp pair based receiver.
    /// </summary>
    public class RenteTiaRXConnection
    {
        private UdpClient _udpSender;
        private IPEndPoint _remoteIPE;
        private Thread _thReceiver;
        private volatile bool _running;

        /// <summary>
        /// A plain delegate field, not an event; its handlers are called on the receive thread.
        /// </summary>
        public EventHandler<S3NetPacketReceivedEventArgs> PacketReceived;

        public RenteTiaRXConnection(IPAddress localIP, IPAddress remoteIP)
        {
            // Port 0 lets the system pick the local port; because the same socket sends and
            // receives, replies addressed back to that port reach ReceiverLoop.
            _udpSender = new UdpClient(new IPEndPoint(localIP, 0));
            _remoteIPE = new IPEndPoint(remoteIP, 17740);
            _running = true;

            // The thread starts in the constructor, before any packet is sent; it is not marked as
            // a background thread, so it keeps the process alive until Close ends it.
            _thReceiver = new Thread(new ThreadStart(ReceiverLoop));
            _thReceiver.Start();

        }

        public void SendData(S3NetDPBWritePacket pkt)
        {
            _udpSender.Send(pkt.PacketBytes, pkt.PacketBytes.Length, _remoteIPE);
        }        

        public void SendData(S3NetDPBWriteExPacket pkt)
        {
            _udpSender.Send(pkt.PacketBytes, pkt.PacketBytes.Length, _remoteIPE);
        }

        public void SendData(S3NetDPBReadPacket pkt)
        {
            _udpSender.Send(pkt.PacketBytes, pkt.PacketBytes.Length, _remoteIPE);
        }

        public void ReceiverLoop()
        {
            bool closeConnection = false;

            while (_running && !closeConnection)
            {
                byte[] bData;
                IPEndPoint receiveE = new IPEndPoint(IPAddress.Any, 0);

                try
                {
                    // Blocks until a datagram arrives; closing the socket makes this throw a
                    // SocketException, which ends the loop. A socket that Close has already
                    // disposed or cleared ends it too.
                    bData = _udpSender?.Receive(ref receiveE);
                }
                catch(SocketException)
                {
                    bData = null;
                    closeConnection = true;
                }
                catch(ObjectDisposedException)
                {
                    bData = null;
                    closeConnection = true;
                }

                // The sender must match both the address and the port of _remoteIPE; empty
                // datagrams and datagrams from other endpoints are dropped.
                if (bData != null && bData.Length > 0 && receiveE.Equals(_remoteIPE))
                {
                    // parse packet
                    S3NetPacket pkt = S3NetPacket.Parse(bData);
                    // Datagrams that Parse cannot turn into a packet are dropped without notice.
                    if (pkt != null)
                        NotifyPacketReceived(receiveE.Address, pkt);
                }
            }
        }

        public void Close()
        {
            _running = false;
            if(_udpSender != null)
            {
                // Closing the socket first interrupts a Receive that is blocked, and _udpSender is
                // cleared even if Close throws.
                try { _udpSender.Close(); }
                finally { _udpSender = null; }
            }

            // Abort then ends the receive thread if it has not already left its loop.
            try { _thReceiver.Abort(); }
            finally { _thReceiver = null; }
        }

        private void NotifyPacketReceived(IPAddress remoteIP, S3NetPacket pkt)
        {
            EventHandler<S3NetPacketReceivedEventArgs> handler = PacketReceived;
            if (handler != null)
            {
                handler(this, new S3NetPacketReceivedEventArgs(remoteIP, pkt));
            }
        }
    }

    /// <summary>
    /// Event Argument for a S3NetPacket received event
    /// </summary>
    public class S3NetPacketReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the remote IPAddress of the packet sender.
        /// </summary>
        public IPAddress RemoteIP { get; private set; }
        /// <summary>
        /// Gets the packet which was received.
        /// </summary>
        /// <remarks>May be null.</remarks>
        public S3NetPacket S3NetPacket { get; private set; }

        /// <summary>
        /// Internal, so only code in this assembly builds these arguments.
        /// </summary>
        internal S3NetPacketReceivedEventArgs(IPAddress remoteIP, S3NetPacket receivedPacket)
        {
            this.RemoteIP = remoteIP;
            this.S3NetPacket = receivedPacket;
        }
    }
}
