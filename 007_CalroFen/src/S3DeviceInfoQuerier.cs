/*
 * Queries every DPB device behind an S3 node for its binary capabilities and then its binary info,
 * collects the fragmented replies, and builds S3DPBDevice objects from them. Start sends the first
 * query. After that, Next is driven by incoming packets and by a 2000 ms timeout, each under one
 * lock, and it sends queued StateQuery items one at a time. When the queue is empty, a new retry
 * round is built from CleanupAndCountMissingReplies: capabilities are asked for first by whole
 * port and then per device, and info is asked for per device. Once the info rounds are used up,
 * CreateDevices fills the ports, Finished is raised and the connection is closed.
 */
using System;
using System.Net;
using System.Linq;
using System.Timers;
using System.Text;
using System.Collections.Generic;

using CalroFen.model;
using ZensaTra.Network.RenteTia;
using ZensaTra.Network.RenteTia.Packets;
using VellaRia.Logging;

namespace CalroFen
{
	public class S3DeviceInfoQuerier
	{
		/// <summary>
		/// Command codes placed in each DPB write packet: the capabilities code during the
		/// capabilities phase, the info code otherwise.
		/// </summary>
		private const uint DPB_COMMAND_GET_INFO_BINXML = 0x18;
		private const uint DPB_COMMAND_GET_CAPABILITIES_BIN = 0x14;

		/// <summary>
		/// Used both as the timer interval and as the timeout value passed in every write packet.
		/// </summary>
		private const int COMM_TIMEOUT = 2000;
		private const int DEFAULT_MAX_PORT_RETRIES = 2;
		private const int DEFAULT_MAX_DEVICE_RETRIES = 3;

		private S3Node _node;
		private RenteTiaRXConnection _s3Conn;
		private Exception _exception;

		private StringBuilder _log;
		private ILogger _logger;

		/// <summary>
		/// These count retry rounds, not single sends. A port round sends one query per DPB port
		/// with missing devices, and a device round sends one query per missing device; a value of
		/// 0 skips that kind of round.
		/// </summary>
		private int _maxPortRetries = DEFAULT_MAX_PORT_RETRIES;
		private int _maxDeviceRetries = DEFAULT_MAX_DEVICE_RETRIES;

		/// <summary>
		/// Indexed by port number, then device number. Entries stay null for ports that are not DPB
		/// or have no devices, and a device slot stays null until its first fragment arrives.
		/// </summary>
		private ReplyAssembly[][] _fragmentedReplies;
		/// <summary>
		/// Filled once when the capabilities rounds end, so that the slots in _fragmentedReplies
		/// can be reused for the info replies.
		/// </summary>
		private byte[][][] _capabilitiesBuffer;
		/// <summary>
		/// Start, the timeout handler and the packet handler each call Next only while holding this
		/// lock.
		/// </summary>
		private readonly object _sync = new object();

		private uint[] _s3dpbPortNumbers;

		private LinkedList<StateQuery> _lQueries; 
		private StateQuery _currentQuery;
		private Timer _tTimeout;

		/// <summary>
		/// Set just before Finished is raised; volatile so that other threads polling HasFinished
		/// see the change.
		/// </summary>
		private volatile bool _finished = false;
		public bool HasFinished
		{
			get { return _finished; }
		}
		private bool _logging = false;

		/// <summary>
		/// True from StartQuery until the first write reply, which is taken as the acknowledgment
		/// of the sent command; any later write reply ends the current query.
		/// </summary>
		private bool _firstAnswer = false;
		private int _portRetries = 0;
		private int _deviceRetries = 0;

		/// <summary>
		/// Capabilities phases run before info phases; after the capabilities device rounds, the
		/// code moves straight to InfoByDevice.
		/// </summary>
		private enum QueryState
		{
			CapabilitiesByPort = 0,
			CapabilitiesByDevice,
			InfoByPort,
			InfoByDevice,
		}
		private QueryState _state = QueryState.CapabilitiesByPort;

		public int MaximumPortRetries
		{
			get { return _maxPortRetries; }
			set { _maxPortRetries = value; }
		}
		public int MaximumDeviceRetries
		{
			get { return _maxDeviceRetries; }
			set{ _maxDeviceRetries = value; }
		}
		public bool HasException
		{
			get{ return _exception != null; }
		}

		public Exception Exception
		{
			get { return _exception; }
		}

		public event EventHandler Finished;
		/// <summary>
		/// Raised while Next still holds the lock and before the connection is closed, so handlers
		/// run on whichever packet or timer thread finished the last round.
		/// </summary>
		private void NotifyFinished()
		{
			_finished = true;
			var copy = Finished;
			if (copy != null)
			{
				copy(this, new EventArgs());
			}
		}

		public bool IsLogging
		{
			get{ return _logging; }
			set{ _logging = value; }
		}

		public string Log
		{
			get { return _log.ToString(); }
		}

		/// <summary>
		/// Setting a non-null logger also turns on IsLogging, so lines are then kept in Log as
		/// well.
		/// </summary>
		public ILogger Logger
		{
			get { return _logger; }
			set
			{
				_logger = value;
				if (value != null) IsLogging = true;
			}
		}

		public S3Node Node
		{
			get { return _node; }
		}

		public S3DeviceInfoQuerier(S3Node node, IPAddress localIP)
		{
			_node = node;
			_s3Conn = new RenteTiaRXConnection(localIP, node.IP);
			_log = new StringBuilder();

			_lQueries = new LinkedList<StateQuery>();
			// The outer array has one slot per port of the node, so it is indexed directly by port
			// number.
			_fragmentedReplies = new ReplyAssembly[node.PortCount][];
			int l = 0;
			uint[] numbers = new uint[node.PortCount];
			foreach (var port in node.Ports.Where(
				p => p.PortMode == S3Port.S3PortMode.DPB &&
				p.DeviceCount > 0))
			{
				_fragmentedReplies[port.PortNumber] = new ReplyAssembly[port.DeviceCount];
				numbers[l++] = (uint)port.PortNumber;
			}

			_s3dpbPortNumbers = new uint[l];
			// Only the first l entries were filled. For example, if ports 1 and 3 of a four-port
			// node are DPB ports with devices, numbers is {1,3,0,0} and this keeps {1,3}.
			Array.Copy(numbers, _s3dpbPortNumbers, l);

			_s3Conn.PacketReceived += PacketReceivedHandler;

			_tTimeout = new Timer(COMM_TIMEOUT);
			// AutoReset keeps the timer firing every 2000 ms until Next stops it, so a query that
			// gets no reply still advances.
			_tTimeout.AutoReset = true;
			// The timeout and the reply handler run on different threads, so both move on under one
			// lock; a timeout that fires after Next has stopped the timer is stale and ignored.
			_tTimeout.Elapsed += (s, e) =>
			{
				lock (_sync)
				{
					if (_tTimeout.Enabled)
					{
						LogLine(LogLevel.Info, "-- Communication Timeout after " + COMM_TIMEOUT + "ms");
						Next ();
					}
				}
			};
		}

		public void Start()
		{
			LogLine(LogLevel.Trace, "Starting StateQuery of " + _node.IP.ToString());
			lock (_sync)
			{
				Next();
			}
		}

		/// <summary>
		/// Advances the state machine: it sends the next queued query, or, when the queue is empty,
		/// builds the next retry round or moves to the next phase. It recurses after each rebuild,
		/// so a round with nothing missing is used up at once. With the defaults and every reply
		/// complete, the capabilities phase runs through its remaining rounds without sending
		/// anything.
		/// </summary>
		private void Next()
		{
			_tTimeout.Stop();
			if (_state == QueryState.CapabilitiesByPort)
			{
				if (_lQueries.Count == 0)
				{
					if (_portRetries < _maxPortRetries)
					{
						_portRetries++;
						List<uint>[] lists = CleanupAndCountMissingReplies();
						LogLine(LogLevel.Trace, "Port based capabilities query round " + _portRetries);
						foreach (var num in _s3dpbPortNumbers)
						{
							int pn = (int)num;
							if (lists[pn].Count > 0)
							{
								_lQueries.AddLast(
									new StateQuery(
										(uint)pn, 
										StateQuery.StateQueryCommand.Capabilites));
							}
						}
						Next();
					}
					else
					{
						_state = QueryState.CapabilitiesByDevice;
						Next();
					}
				}
				else
				{
					_currentQuery = _lQueries.First.Value;
					_lQueries.RemoveFirst();
					StartQuery();
				}
			}
			else if (_state == QueryState.CapabilitiesByDevice)
			{
				if (_lQueries.Count == 0)
				{
					if (_deviceRetries < _maxDeviceRetries)
					{
						_deviceRetries++;
						var lists = CleanupAndCountMissingReplies();
						LogLine(LogLevel.Trace, "Device based capabilities query round " + _deviceRetries);
						foreach (uint num in _s3dpbPortNumbers)
						{
							int pn = (int)num;
							foreach (uint device in lists[pn])
							{
								_lQueries.AddLast(
									new StateQuery(
										(uint)pn, device, 
										StateQuery.StateQueryCommand.Capabilites));
							}
						}
						Next();
					}
					else
					{
						// Completed capabilities replies are copied out and every slot is cleared.
						// The info phase therefore starts with all devices counted as missing, and
						// its first round queries each device.
						_capabilitiesBuffer = new byte[_node.PortCount][][];
						foreach (var port in _node.Ports.Where(
							p => p.PortMode == S3Port.S3PortMode.DPB &&
							p.DeviceCount > 0))
						{
							_capabilitiesBuffer[port.PortNumber] = new byte[port.DeviceCount][];
							for (int j = 0; j < _fragmentedReplies[port.PortNumber].Length; j++)
							{
								var rep = _fragmentedReplies[port.PortNumber][j];
								if (rep != null && rep.LockCompleted())
								{
									_capabilitiesBuffer[port.PortNumber][j] = rep.Reply;
								}
								_fragmentedReplies[port.PortNumber][j] = null;
							}
						}

						_state = QueryState.InfoByDevice;

						// The retry counters are shared by all phases, so they start again from
						// zero for the info rounds.
						_portRetries = 0;
						_deviceRetries = 0;

						Next();
					}
				}
				else
				{
					_currentQuery = _lQueries.First.Value;
					_lQueries.RemoveFirst();
					StartQuery();
				}
			}
			else if (_state == QueryState.InfoByPort)
			{
				if (_lQueries.Count == 0)
				{
					if (_portRetries < _maxPortRetries)
					{
						_portRetries++;
						var lists = CleanupAndCountMissingReplies();
						LogLine(LogLevel.Trace, "Port based binary info query round " + _portRetries);
						foreach (var num in _s3dpbPortNumbers)
						{
							int pn = (int)num;
							if (lists[pn].Count > 0)
							{
								_lQueries.AddLast(
									new StateQuery(
										(uint)pn, 
										StateQuery.StateQueryCommand.Info));
							}
						}
						Next();
					}
					else
					{
						_state = QueryState.InfoByDevice;
						Next();
					}
				}
				else
				{
					_currentQuery = _lQueries.First.Value;
					_lQueries.RemoveFirst();
					StartQuery();
				}
			}
			else if (_state == QueryState.InfoByDevice)
			{
				if (_lQueries.Count == 0)
				{
					if (_deviceRetries < _maxDeviceRetries)
					{
						_deviceRetries++;
						var lists = CleanupAndCountMissingReplies();
						LogLine(LogLevel.Trace, "Device based binary info query round " + _deviceRetries);
						foreach (uint num in _s3dpbPortNumbers)
						{
							int pn = (int)num;
							foreach (uint device in lists[pn])
							{
								_lQueries.AddLast(
									new StateQuery(
										(uint)pn, device,
										StateQuery.StateQueryCommand.Info));
							}
						}
						Next();
					}
					else
					{
						// Devices are created before Finished is raised, so handlers see the
						// filled ports.
						LogLine(LogLevel.Trace, "finished querying, processing replies");
						CreateDevices();
						LogLine(LogLevel.Trace, "created devices, notifying finished");
						NotifyFinished();
						LogLine(LogLevel.Trace, "closed connection");
						_s3Conn.Close();
					}
				}
				else
				{
					_currentQuery = _lQueries.First.Value;
					_lQueries.RemoveFirst();
					StartQuery();
				}
			}
		}

		/// <summary>
		/// Returns, for each port number, the device numbers without a completed reply. Ports that
		/// are not DPB, or have no devices, get an empty list, so callers can index the result with
		/// any port number below PortCount.
		/// </summary>
		private List<uint>[] CleanupAndCountMissingReplies()
		{
			// create an array of uint-lists and iniialize it with empty lists
			var missingPerPort = new List<uint>[_node.PortCount];
			for (int i = 0; i < missingPerPort.Length; i++)
			{
				missingPerPort[i] = new List<uint>();
			}

			// fill the lists with the missing device numbers
			LogLine(LogLevel.Trace, "missing replies:");
			foreach (var port in _node.Ports.Where(
				p => p.PortMode == S3Port.S3PortMode.DPB && p.DeviceCount > 0))
			{
				uint device = 0;
				for (; device < _fragmentedReplies[port.PortNumber].Length; device++)
				{
					var fr = _fragmentedReplies[port.PortNumber][device];
					if (fr == null)
					{
						LogLine(LogLevel.Trace, "  " + port.PortNumber + "-" + device + ": null");
						missingPerPort[port.PortNumber].Add(device);
					}
					else if (!fr.LockCompleted())
					{
						LogLine(LogLevel.Trace,"  " + port.PortNumber + "-" + device + ": uncompleted/error");
						// An incomplete or failed reply is discarded, so the retry starts a new
						// ReplyAssembly instead of adding fragments to a partial one.
						_fragmentedReplies[port.PortNumber][device] = null;
						missingPerPort[port.PortNumber].Add(device);
					}
				}
			}
			return missingPerPort;
		}

		/// <summary>
		/// Only devices whose info reply completed get an object; other Devices entries are left
		/// unchanged.
		/// </summary>
		private void CreateDevices()
		{
			// create devices from all regular replies
			foreach (var port in _node.Ports.Where(
				p => p.PortMode == S3Port.S3PortMode.DPB && p.DeviceCount > 0))
			{
				for (int i = 0; i < _fragmentedReplies[port.PortNumber].Length; i++)
				{
					var fr = _fragmentedReplies[port.PortNumber][i];
					if (fr != null && fr.LockCompleted())
					{
						// The capabilities entry is null when that device's capabilities reply
						// never completed.
						var dpbDevice = S3DPBDevice.Create(port, (byte)i, 
							_capabilitiesBuffer[port.PortNumber][i], fr.Reply);
						port.DPBProperties.Devices[i] = dpbDevice;
					}
				}
			}
		}

		private void StartQuery()
		{
			_firstAnswer = true;
			_tTimeout.Start();
			LogLine(LogLevel.Trace,"starting " + _currentQuery.ToString());

			// A port query uses uint.MaxValue as the device number instead of a single device.
			S3NetDPBWritePacket testPacket = new S3NetDPBWritePacket(_currentQuery.Port,
				_currentQuery.QueryType == StateQuery.StateQueryType.QueryPort ? uint.MaxValue : 
				_currentQuery.Device,
				_currentQuery.QueryCommand == StateQuery.StateQueryCommand.Capabilites ? 
				DPB_COMMAND_GET_CAPABILITIES_BIN : DPB_COMMAND_GET_INFO_BINXML,
				COMM_TIMEOUT, null);

			_s3Conn.SendData(testPacket);
		}

		private void PacketReceivedHandler(object sender, S3NetPacketReceivedEventArgs eArgs)
		{
			lock (_sync)
			{
				// Setting Interval on a running System.Timers.Timer restarts its countdown, so the
				// timeout measures 2000 ms of silence since the last packet rather than the length
				// of the whole query.
				_tTimeout.Interval = COMM_TIMEOUT;

				S3NetPacket packet = eArgs.S3NetPacket;
				S3NetDPBWriteReplyPacket wr = packet as S3NetDPBWriteReplyPacket;
				if (wr != null)
				{
					// An error in the acknowledgment ends the query at once; an acknowledgment
					// without an error just waits for read replies.
					if (_firstAnswer)
					{
						_firstAnswer = false;
						if (wr.ErrorCode != 0)
						{
							LogLine(LogLevel.Error, "start of query failed. ErrorCode = " + wr.ErrorCode);
							Next();
						}
					}
					else
					{ 
						LogLine(LogLevel.Error, "unexpected write reply -> cancelling Query " + 
	                        _currentQuery.Port);
						Next();
					}
					return;
				}

				S3NetDPBReadReplyPacket rd = packet as S3NetDPBReadReplyPacket;
				if (rd != null)
				{
	                LogLine(LogLevel.Trace, "rcvd replypacket from device "
						+ rd.Device + " - fragment " + rd.FragmentIndex + "/"
						+ rd.NumFragments);

					// NoError and MoreNotSet are both accepted as data. Any other code, or a port
					// or device outside the arrays, ends the current query.
					if ((rd.ErrorCode == RenteTia.ErrorCodes.NoError || 
						rd.ErrorCode == RenteTia.ErrorCodes.MoreNotSet)
						&& rd.Port < _fragmentedReplies.Length && _fragmentedReplies[rd.Port] != null
						&& rd.Device < _fragmentedReplies[rd.Port].Length)
					{
						byte[] data = rd.Data;

						// Fragments are stored by the port and the device number in the packet. The
						// checks above keep a port or device outside the node's range from indexing
						// past the arrays.
						if (_fragmentedReplies[rd.Port][rd.Device] == null)
						{
							_fragmentedReplies[rd.Port][rd.Device] = new ReplyAssembly();
						}
						_fragmentedReplies[rd.Port][rd.Device].AddFragment(rd);

	                    // MoreNotSet marks the last fragment of a reply, which moves on to the
	                    // next query.
	                    if (rd.ErrorCode == RenteTia.ErrorCodes.MoreNotSet)
	                    {
	                        LogLine(LogLevel.Trace, " --> received last packet: triggering next query");
	                        Next();
	                    }
	                }
					else
					{
						LogLine(LogLevel.Error, " --> packet has error " + rd.ErrorCode);
						LogLine(LogLevel.Error, " --> cancelling this query");
						Next ();
					}
					return;
				}
			}
		}

		/// <summary>
		/// Appends to the internal buffer only while IsLogging is true, but always passes the line
		/// to Logger, with a prefix, when a logger is set.
		/// </summary>
		private void LogLine(LogLevel l, string line)
		{
			if (_logging)
			{
				_log.AppendLine(line);
			}
			Logger?.AddEntry(l, "[InfoQuerier] " + line);
		}
	}
}
