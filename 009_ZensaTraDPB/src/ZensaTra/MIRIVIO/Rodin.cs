using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZensaTra.MIRIVIO {
    /// <summary>
    /// class for handling the Rodin I/II
    /// </summary>
    public class Rodin {

        #region Constants

        /// <summary>
        /// Flags for transmit configuration
        /// </summary>
        [Flags]
        public enum CONFIG_FLAGS : byte {

            /// <summary>
            /// insert little delay between transmit telegrams
            /// </summary>
            Delay   = 0x01,

            /// <summary>
            /// do not free recieve buffer after transmit
            /// </summary>
            Block   = 0x02,

            /// <summary>
            /// start receive process after transmitting the frame
            /// </summary>
            RX      = 0x04,

            /// <summary>
            /// no retransmission of the last telegram, when receive failed
            /// </summary>
            NoReTX  = 0x08,

            /// <summary>
            /// if model of USART config is used, the interrupt for end of transmit
            /// </summary>
            TXIRQ   = 0x40,

        }

        /// <summary>
        /// Status codes
        /// </summary>
        public enum STATUS_FLAGS : byte {

            /// <summary>
            /// The low values are plain codes. The Rx values from 0x10 upward are single bits and
            /// may appear combined in one status byte.
            /// </summary>
            Ok          = 0,

            Timeout     = 1,

            TxStartFailed = 2,

            /// <summary>
            /// correct frame but the wrong universe
            /// </summary>
            UniverseWrong = 3,




            RxOldFrame  = 0x10,

            RxTimeout      = 0x20,

            RxNoBreak      = 0x40,


            RxFrameError      = 0x80,

        }

        #endregion



        #region default values

        /// <summary>
        /// default time for transmitting a frame (in seconds)
        /// </summary>
        private const float DEFAULT_TRANSMIT_TIME = 50e-3f;

        /// <summary>
        /// default length of the Break
        /// </summary>
        private const float DEFAULT_BREAK_LENGTH = 200e-06f;

        /// <summary>
        /// default length of the MAB
        /// </summary>
        private const float DEFAULT_MAB_LENGTH = 20e-06f;



        #endregion


        /// <summary>
        /// handle to use for interaction with the hardware
        /// </summary>
        private static IntPtr _rodinHandle;

        /// <summary>
        /// instances sharing the handle, and whether this one counts among them
        /// </summary>
        private static int _openCount;
        private static readonly object HANDLE_SYNC = new object();
        private bool _opened;



        #region API Calls to usbdmx.dll

        /// <summary>
        /// Signatures of the native usbdmx.dll entry points. The parameter types and their order
        /// must match the native exports exactly, because the marshaller does not check them.
        /// </summary>
        [DllImport("usbdmx.dll")]
        private static extern bool usbdmx_open(ushort device, ref IntPtr h);

        [DllImport("usbdmx.dll")]
        private static extern bool usbdmx_close(IntPtr h);


        [DllImport("usbdmx.dll")]
        private static extern bool usbdmx_tx(IntPtr handle, byte universe, ushort slots, byte[] buffer, byte config, float time, 
            float time_break, float time_mab, ref ushort ptimestamp, ref byte pstatus);



        [DllImport("usbdmx.dll")]
        private static extern bool usbdmx_rx(IntPtr handle, byte universe, ushort slots, byte[] buffer, 
            float timeout, float timeoutRX, ref ushort slotsReceived, ref ushort timestamp, ref byte status);




        [DllImport("usbdmx.dll")]
        private static extern bool usbdmx_version (IntPtr h, ref ushort version);




        [DllImport("usbdmx.dll")]
        private static extern bool usbdmx_config_usart(IntPtr h, byte universe, byte txsta, byte rcsta, byte spbrg, ushort time_slot);


        #endregion


        #region construction/destruction

        /// <summary>
        /// internal variable for saving last RX status
        /// </summary>
        private byte _lastReceiveStatus = (byte)0;

        /// <summary>
        /// constructor for rodin
        /// </summary>
        public Rodin() {
            // Opens device index 0 once and stores its handle in a static field, so every Rodin
            // instance in the process shares that one handle; the last instance closes it.
            lock (HANDLE_SYNC) {
                if (_openCount == 0 && !usbdmx_open( /* first device*/ 0, ref _rodinHandle)) {
                    throw new System.IO.IOException("Could not open the Rodin DMX interface");
                }
                _openCount++;
                _opened = true;
            }
        }

        /// <summary>
        /// destructor. closes handle to rodin
        /// </summary>
        ~Rodin() {
            // The shared static handle is closed only with the last instance that opened it.
            lock (HANDLE_SYNC) {
                if (_opened && --_openCount == 0) {
                    usbdmx_close(_rodinHandle);
                }
            }
        }

        #endregion



        #region transmit/receive methods


        /// <summary>
        /// use rodin to transmit data
        /// </summary>
        /// <param name="data">data to send</param>
        /// <returns>Transmit status: 0 = OK, other values failed</returns>
        public byte Transmit (byte[] data) {
            byte status = 0;
            ushort timestamp = 0;
            // Universe 0 is always used. Only the low 16 bits of the length are sent, so an array
            // of 65536 bytes gives a slot count of 0 while the whole array is still passed. The
            // flags are Block, NoReTX and TXIRQ without RX, so no receive cycle starts.
            // A failed call leaves status unwritten, so it is reported as a failed start.
            if (!usbdmx_tx(_rodinHandle, 0, (ushort)(data.Length & 0xffff),
                data, (byte)CONFIG_FLAGS.Block | (byte)CONFIG_FLAGS.NoReTX | (byte)CONFIG_FLAGS.TXIRQ, DEFAULT_TRANSMIT_TIME,
                DEFAULT_BREAK_LENGTH, DEFAULT_MAB_LENGTH, ref timestamp, ref status)) {
                return (byte)STATUS_FLAGS.TxStartFailed;
            }

            return status;
        }

        /// <summary>
        /// use rodin to transmit data and start a receive cycle
        /// </summary>
        /// <param name="data">data to send</param>
        /// <returns>Transmit status: 0 = OK, other values failed</returns>
        public byte TransmitAndStartReceive(byte[] data) {
            byte status = 0;
            ushort timestamp = 0;
            // Same transmit as Transmit, with RX added to the flags so the device starts receiving
            // right after the frame. Read the answer afterwards with Receive.
            if (!usbdmx_tx(_rodinHandle, 0, (ushort)(data.Length & 0xffff),
                data, (byte)CONFIG_FLAGS.Block | (byte)CONFIG_FLAGS.NoReTX | (byte)CONFIG_FLAGS.TXIRQ | (byte)CONFIG_FLAGS.RX, DEFAULT_TRANSMIT_TIME,
                DEFAULT_BREAK_LENGTH, DEFAULT_MAB_LENGTH, ref timestamp, ref status)) {
                return (byte)STATUS_FLAGS.TxStartFailed;
            }
            return status;
        }


        /// <summary>
        /// return last receive status
        /// </summary>
        public byte LastReceiveStatus {
            get {
                return _lastReceiveStatus; 
            }
        }


        /// <summary>
        /// use the rodin to receive data
        /// </summary>
        /// <param name="receiveBuffer">buffer to write received bytes into</param>
        /// <param name="receiveTimeout">timeout in seconds</param>
        /// <param name="slotTimeout">minimum time for receiving in seconds</param>
        /// <returns>number of bytes received</returns>
        public int Receive (byte[] receiveBuffer, float receiveTimeout, float slotTimeout) {
            byte status = 0;
            ushort timestamp = 0;
            ushort slotcount = 0;
            // The buffer length sets the maximum slot count. A buffer longer than 65535 bytes is
            // truncated by the ushort cast.
            usbdmx_rx(_rodinHandle, 0, (ushort)receiveBuffer.Length,
                receiveBuffer, receiveTimeout, slotTimeout, ref slotcount, ref timestamp, ref status);
            // The raw status byte is saved before it is interpreted, so callers can inspect Rx
            // flags through LastReceiveStatus even when 0 is returned.
            _lastReceiveStatus = status;
            // Only an exact Timeout status forces a result of 0. Any other status, including the
            // Rx error flags, still returns the reported slot count.
            if (status == (byte)STATUS_FLAGS.Timeout)
                return 0; // timeout 
            else
                return slotcount;
        }

        /// <summary>
        /// change uart speed to send/receive according to DMX552-1981
        /// </summary>
        /// <param name="txsta">the TXSTA register to use</param>
        /// <param name="rcsta">the RCSTA register to use</param>
        /// <param name="spbrg">the SPBRG register to use</param>
        /// <param name="timeSlot">new time slot value for Break-Slot-Time configuration (timeSlot is 40 by default)</param>
        public void ChangedSpeed(byte txsta, byte rcsta, byte spbrg, ushort timeSlot) {
            // Always configures universe 0. The register values are passed to the device
            // unchanged.
            usbdmx_config_usart(_rodinHandle, 0, txsta, rcsta, spbrg, timeSlot);

        }

        #endregion
    }
}
