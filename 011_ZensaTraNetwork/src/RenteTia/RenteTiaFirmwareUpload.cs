/*
 * Uploads a firmware file to a device over UDP in three steps: prepare, chunked data, then check.
 * A worker thread sends each command and waits on an auto-reset event. A receiver thread reads
 * replies on the same socket, judges each one against the shared volatile _state, records any
 * problem in _replyError and sets the event. WaitForReply turns that into Success, Error or
 * Timeout. Progress and completion go out through the Progressed and Finished events, raised on
 * the worker thread or, for check progress, on the receiver thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZensaTra.Network.RenteTia.Packets;
using static ZensaTra.Network.RenteTia.RenteTia;

namespace ZensaTra.Network.RenteTia
{
	public class RenteTiaFirmwareUpload
	{
		#region uploader states 

		/// <summary>
		/// Outcome of one wait in WaitForReply: a reply with no recorded error, a reply with an
		/// error text, or no reply within the timeout.
		/// </summary>
		enum ReplyStatus
		{
			Success,
			Error,
			Timeout
		}


		/// <summary>
		/// Process advances these from Prepare to Upload to Check. The receiver moves Check to
		/// CheckFinished on the final OK reply, and Finish sets End to stop the receiver loop.
		/// </summary>
		enum UploadStates
		{
			Init,
			Start,
			Prepare,
			Upload,
			Check,
			CheckFinished,
			End
		}

		#endregion

		const int RETRIES_ENABLE_UPLOAD = 3;
		const int RETRIES_PREPARE = 3;
		const int RETRIES_CHECK = 5;
		/// <summary>
		/// Per-chunk wait for the device's data acknowledgment.
		/// </summary>
		const int CHUNCK_TIMEOUT = 3000; //[ms]
		const int CHECK_TIMEOUT = 2000; //[ms]
		/// <summary>
		/// Used instead of CHECK_TIMEOUT for each check request when the instance was built with
		/// oldFirmware set.
		/// </summary>
		const int CHECK_TIMEOUT_OLD = 20000; //[ms] old FW

		const int RETRIES_REBOOT = 3;

		/// <summary>
		/// Progress milestones: 0–5% for prepare, 5–50% for the data transfer scaled by bytes sent,
		/// 50–95% for the check, and 100% after the reset packets.
		/// </summary>
		const double PROGRESS_PREPARE = 5.0; //[%]
		const double PROGRESS_UPLOAD = 50.0; //[%]
		const double PROGRESS_CHECK = 95.0; //[%]



		/// <summary>
		/// Gets the error message if an error occurred, otherwise an empty string.
		/// </summary>
		/// <value>The error message(s).</value>
		public string ErrorMessage
		{
			// Joins the worker's step error and the receiver's reply error with a newline; if only
			// the reply error is set, the result starts with that newline.
			get
			{
				string err = "";
				if (! string.IsNullOrEmpty(_error))
				{
					err = _error;
				}
				if (!string.IsNullOrEmpty(_replyError))
				{
					err += "\n" + _replyError;
				}
				return err;
			}
		}
			


		/// <summary>
		/// Volatile because the worker thread writes it in Process and Finish, while ReceiverLoop
		/// reads it and sets CheckFinished on the receiver thread.
		/// </summary>
		volatile UploadStates _state;

		string _error;
		/// <summary>
		/// Set by ReceiverLoop before it signals _evReply; a non-empty value makes WaitForReply
		/// return Error.
		/// </summary>
		string _replyError = string.Empty;
		bool _oldFirmware = false;

		/// <summary>
		/// The worker thread sends on this socket and the receiver thread receives on it. When
		/// Finish closes it, the blocking Receive throws, which ends ReceiverLoop.
		/// </summary>
		UdpClient _udpSender;
		IPEndPoint _remoteIPE;

		Thread _thReceiver;
		Thread _thWorker;

		/// <summary>
		/// Auto-reset, so each Set releases one WaitOne. A reply arriving while no one waits stays
		/// signalled for the next wait.
		/// </summary>
		AutoResetEvent _evReply;

		BinaryReader _reader;

		public event EventHandler<ProgressEventArgs> Progressed;
		public event EventHandler<FinishedEventArgs> Finished;


		/// <summary>
		/// Initializes a new instance of the <see cref="RenteTiaFirmwareUpload"/> class.
		/// </summary>
		/// <param name="localIP">Local IP.</param>
		/// <param name="psuIP">Psu IP.</param>
		/// <param name="fileName">File name.</param>
		/// <param name="oldFirmware">If set to <c>true</c>, progress is calculated for old Firmware</param>
		public RenteTiaFirmwareUpload(IPAddress localIP, IPAddress psuIP, string fileName, bool oldFirmware)
		{
			this._state = UploadStates.Init;
			this._oldFirmware = oldFirmware;

			// Checked before any stream or socket is opened, so a missing file leaves nothing to
			// close.
			if (!File.Exists(fileName)) throw new ArgumentException("file not found: " + fileName);

			// prepare stream and uploader
			_reader = new BinaryReader(File.OpenRead(fileName));

			// Port 0 lets the OS pick a free local port on the given interface.
			_udpSender = new UdpClient(new IPEndPoint(localIP, 0));

			_remoteIPE = new IPEndPoint(psuIP, 17740);
		}

		/// <summary>
		/// Creates _evReply, which WaitForReply and ReceiverLoop both use, so neither thread may
		/// start before it exists; subscribe to the events before calling.
		/// </summary>
		public void Start()
		{
			this._state = UploadStates.Start;
			_evReply = new AutoResetEvent(false);

			// start receiver thread
			_thReceiver = new Thread(this.ReceiverLoop);
			_thReceiver.Name = "S3Net Firmware Upload Rcv";
			_thReceiver.Start();

			// start worker thread
			_thWorker = new Thread(this.Process);
			_thWorker.Name = "S3Net Firmware Uploader Worker";
			_thWorker.Start();
		}


		/// <summary>
		/// Runs on the worker thread. Each failure path calls ReportError, which records the text
		/// and calls Finish(false), so Finish runs at whichever step stops the sequence.
		/// </summary>
		void Process()
		{
			_state = UploadStates.Prepare;

			ReportProgress("enabling update mode", 1); //[%]

			S3NetPacket pkt = new S3NetPacket(OpCodes.SetOpmode);
			int retry = 0;
			ReplyStatus nextAction = ReplyStatus.Timeout;

			// 1st Step: send Prepare command
			pkt = new S3NetPacket(OpCodes.FirmwarePrepareUpload);
			retry = 0; nextAction = ReplyStatus.Timeout;
			// retry++ compares before incrementing, so the prepare command goes out at most
			// RETRIES_PREPARE times. The loop stops at the first reply of either kind, and
			// progress rises by 5/3% per attempt.
			while (nextAction==ReplyStatus.Timeout && (retry++ < RETRIES_PREPARE))
			{
				_udpSender.Send(pkt.PacketBytes, pkt.PacketBytes.Length, _remoteIPE);
				nextAction = WaitForReply(500);
				ReportProgress("Preparing upload", retry * PROGRESS_PREPARE / RETRIES_PREPARE);
			}

			if (nextAction == ReplyStatus.Error)
			{
				ReportError("Preparing firmware upload failed");

			}
			else if (nextAction == ReplyStatus.Timeout)
			{
				ReportError("Preparing firmware upload timed out with " + RETRIES_PREPARE.ToString() + " retries. Is Upload enabled on PSU?");
			}
			else
			{
				// 2nd step: actual upload	
				ReportProgress("Uploading Firmware", PROGRESS_PREPARE);
				_state = UploadStates.Upload;

				// Chunk size per data packet; the last read may return fewer bytes, and readBytes
				// tells the packet how many to carry.
				byte[] buffer = new byte[1056];
				int readBytes = 0;
				int sentBytes = 0;
				double prog, lastProg = 0;
				long fsize = _reader.BaseStream.Length;
				nextAction = ReplyStatus.Success;

				// send block after block
				while ((nextAction == ReplyStatus.Success) && (readBytes = _reader.Read(buffer, 0, buffer.Length)) > 0)
				{
					pkt = new S3NetPacket(OpCodes.FirmwareData, buffer, readBytes);

					_udpSender.Send(pkt.PacketBytes, pkt.PacketBytes.Length, _remoteIPE);
					nextAction = WaitForReply(CHUNCK_TIMEOUT);

					sentBytes += readBytes;
					// Maps bytes sent onto 5–50%; e.g. 52,800 of 105,600 bytes gives 0.5 * 45 + 5
					// = 27.5%.
					prog = sentBytes * (PROGRESS_UPLOAD - PROGRESS_PREPARE) / (double)fsize + PROGRESS_PREPARE;

					// Throttles the event to steps of at least one percentage point.
					if ((prog - lastProg)>=1.0)
					{
						ReportProgress("Uploading Firmware", prog);
						lastProg = prog;
					}
				}

				if (nextAction == ReplyStatus.Error)
				{
					ReportError("Upload of firmware failed.");
				}
				else if (nextAction == ReplyStatus.Timeout)
				{
					ReportError("Timeout while uploading firmware.");

				}
				else
				{
					// 3rd step: let the PSU check the uploaded FW
					ReportProgress("Checking Firmware", PROGRESS_UPLOAD);
					_state = UploadStates.Check;

					pkt = new S3NetPacket(OpCodes.FirmwareCheck);
					retry = 0;

					int tout = _oldFirmware ? CHECK_TIMEOUT_OLD : CHECK_TIMEOUT;

					// Sends the check command up to RETRIES_CHECK times, stopping at any reply;
					// progress reads 50, 59, 68, 77, 86% over five attempts, since retry is
					// reported before ++retry.
					do
					{
						_udpSender.Send(pkt.PacketBytes, pkt.PacketBytes.Length, _remoteIPE);
						nextAction = WaitForReply(tout);
						ReportProgress("Checking firmware", retry * (PROGRESS_CHECK - PROGRESS_UPLOAD) / RETRIES_CHECK + PROGRESS_UPLOAD);
					}
					while (nextAction == ReplyStatus.Timeout && (++retry < RETRIES_CHECK));

					// Progress replies keep signalling Success while _state stays Check. The loop
					// ends when the receiver sets CheckFinished on the OK reply, on an error
					// reply, or after CHECK_TIMEOUT with no reply.
					while ((nextAction == ReplyStatus.Success) && (_state == UploadStates.Check))
					{
						nextAction = WaitForReply(CHECK_TIMEOUT);
					}

					if (nextAction == ReplyStatus.Error)
					{
						ReportError("Firmware Check failed.");
					}
					else if (nextAction == ReplyStatus.Timeout)
					{
						ReportError("Timeout during firmware check.");
					}
					else
					{
						ReportProgress("Finished. Sending reboot ...", PROGRESS_CHECK);
						// Check was OK, reboot PSU
						pkt = new S3NetPacket(OpCodes.Reset);
						// Reset is sent RETRIES_REBOOT times without waiting for any reply.
						for (int i = 0; i < RETRIES_REBOOT; i++)
						{
							_udpSender.Send(pkt.PacketBytes, pkt.PacketBytes.Length, _remoteIPE);
						}

						this.ReportProgress("Done.", 100);

						Finish(true);
					}
				}
			}
		}
			

		/// <summary>
		/// Sets End first, so ReceiverLoop stops after its current Receive, then raises Finished
		/// and closes the file and the socket. Closing the socket unblocks Receive, and the
		/// receiver gets 2 s to exit before Abort.
		/// </summary>
		void Finish(bool successful)
		{
			this._state = UploadStates.End;

			// 4th step:  Notify completion
			NotifyFinished(successful);

			// close file
			if(_reader!=null)
			{
				try
				{
					_reader.Close();
				}
				finally
				{
					_reader = null;
				}
			}

			// close uploader
			try
			{
				_udpSender.Close();
			}
			finally
			{
				_udpSender = null;
			}

			// wait for receiver thread
			if(_thReceiver!=null)
			{
				bool thJoined = _thReceiver.Join(2000);

				if (!thJoined)
				{
					_thReceiver.Abort();
				}

				_thReceiver = null;
			}
		} 


		/// <summary>
		/// Blocks until the receiver signals or the timeout lapses; the result rests on
		/// _replyError, which the receiver writes before signalling.
		/// </summary>
		ReplyStatus WaitForReply(int timeout)
		{
			bool gotreply = _evReply.WaitOne(timeout);

			if (gotreply)
			{
				if(string.IsNullOrEmpty(_replyError))
					return ReplyStatus.Success;
				else
					return ReplyStatus.Error;
			}
			else
				return ReplyStatus.Timeout;
		}


		/// <summary>
		/// Runs until Finish sets End or the socket throws. Only non-empty datagrams from the
		/// device endpoint are parsed, and each one sets _evReply once, whatever the verdict.
		/// </summary>
		void ReceiverLoop()
		{
			bool socketClosed = false;

			while ((this._state!= UploadStates.End) && (!socketClosed))
			{
				IPEndPoint ipe = new IPEndPoint(IPAddress.Any, 0);

				byte[] rcvBytes;

				try
				{
					rcvBytes = _udpSender.Receive(ref ipe);
				}
				catch (SocketException)
				{
					rcvBytes = null;
					socketClosed = true;
				}


				// Datagrams from any other address or port are dropped and signal nothing.
				if( (rcvBytes!=null) && (rcvBytes.Length>0) && ipe.Equals(_remoteIPE))
				{
					S3NetReplyPacket replyPkt = S3NetPacket.Parse(rcvBytes) as S3NetReplyPacket;

					// find out if packet is OK
					if (replyPkt != null)
					{
						// The expected reply opcode is the current step's command opcode with
						// ReplyFlag set.
						switch (_state)
						{
						case UploadStates.Init:
						case UploadStates.Start:
							_replyError = "Unexpected packet received from PSU in state " + _state.ToString();
							break;
						case UploadStates.Prepare:
							if (replyPkt.OpCode != (OpCodes.FirmwarePrepareUpload | OpCodes.ReplyFlag))
							{
								_replyError = "Received packet with unexpected opcode " + replyPkt.OpCode.ToString();
							}
							else
							{
								if (replyPkt.ErrorCode != ErrorCodes.ReplyOK)
								{
									_replyError = "ReplyError from PSU : " + replyPkt.ErrorCode.ToString() + " (" + replyPkt.ErrorCodeRAW.ToString("x") + ")";
								}
							}
							break;
						case UploadStates.Upload:
							if (replyPkt.OpCode != (OpCodes.FirmwareData | OpCodes.ReplyFlag))
							{
								_replyError = "Received packet with unexpected opcode " + replyPkt.OpCode.ToString();
							}
							else
							{
								if (replyPkt.ErrorCode != ErrorCodes.ReplyOK)
								{
									_replyError = "ReplyError from PSU : " + replyPkt.ErrorCode.ToString() + " (" + replyPkt.ErrorCodeRAW.ToString("x") + ")";
								}
							}
							break;
						case UploadStates.Check:
							if (replyPkt.OpCode != (OpCodes.FirmwareCheck | OpCodes.ReplyFlag))
							{
								_replyError = "Received packet with unexpected opcode " + replyPkt.OpCode.ToString();
							}
							else
							{
								if (replyPkt.ErrorCode == ErrorCodes.ReplyProgress)
								{
									// The last payload byte is taken as the check percentage and
									// mapped onto 50–95%; e.g. 40 gives 45 * 0.4 + 50 = 68%.
									int percentage = replyPkt.Payload[replyPkt.Payload.Length - 1];
									this.ReportProgress("Checking Firmware", (PROGRESS_CHECK-PROGRESS_UPLOAD) * percentage / 100.0 + PROGRESS_UPLOAD);
								}
								else if (replyPkt.ErrorCode == ErrorCodes.ReplyOK)
								{
									// Leaving Check ends the wait loop in Process once this
									// reply's signal is consumed.
									_state = UploadStates.CheckFinished;
								}
								else
								{
									_replyError = "ReplyError from PSU : " + replyPkt.ErrorCode.ToString() + " (" + replyPkt.ErrorCodeRAW.ToString("x") + ")";
								}
							}
							break;
						case UploadStates.End:
							break;
						}
					}
					else
					{
						// not ok
						_replyError = "Received unknown packet from PSU";
					}

					// release reply event
					_evReply.Set();
				}
			}

		}


		void ReportProgress(string stepName, double percentage)
		{
			// Copying the delegate first means a handler removed on another thread between the
			// null check and the call cannot cause a null invocation.
			EventHandler<ProgressEventArgs> ev = this.Progressed;

			if (ev != null)
			{
				ev(this, new ProgressEventArgs(stepName, percentage));
			}
		}

		/// <summary>
		/// Fills _error before Finish raises Finished(false), so handlers can already read
		/// ErrorMessage.
		/// </summary>
		void ReportError(string errorMessage)
		{
			this._error = errorMessage;

			Finish(false);
		}

		void NotifyFinished(bool success)
		{
			EventHandler<FinishedEventArgs> ev = this.Finished;

			if (ev != null)
			{
				ev(this, new FinishedEventArgs(success));
			}
		}



		#region publicly exposed types

		/// <summary>
		/// Event arguments for the progress event
		/// </summary>
		public class ProgressEventArgs : EventArgs
		{
			/// <summary>
			/// The current progress in percent
			/// </summary>
			public double Progress { get; private set; }

			/// <summary>
			/// The name of the current upload step
			/// </summary>
			/// <value>The name of the step.</value>
			public string StepName { get; private set; }

			internal ProgressEventArgs(string stepName, double percentage)
			{
				this.Progress = percentage;
				this.StepName = stepName;
			}
		}


		/// <summary>
		/// Event arguments for the finished event
		/// </summary>
		public class FinishedEventArgs : EventArgs
		{
			public bool FinishedSuccessfully { get; private set; }
				
			internal FinishedEventArgs(bool successfull)
			{
				this.FinishedSuccessfully = successfull;
			}
		}
		#endregion
	}
		
}
