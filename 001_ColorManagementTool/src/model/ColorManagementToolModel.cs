using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CalroFen;
using CalroFen.model;
using ColorManagementTool.helper;
using ColorManagementTool.Properties;
using VellaRia.Logging;
using ZensaTra.DPB;
using ZensaTra.Network;

namespace ColorManagementTool.model
{
    /// <summary>
    /// The tool's work on the network: keeps the S3 nodes of one interface current and sends
    /// colour profiles to their DPB devices.
    /// </summary>
    public class ColorManagementToolModel
    {
        public const string FILE_PROFILE_EXTENSION = ".s3cmp";
        public const string FILE_PROFILE_FILTER = "Color Management Profile (*.s3cmp)|*.s3cmp";
        /// <summary>The library profiles ("Load Default"), beside the program.</summary>
        public static readonly string LIBRARY_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles");

        /// <summary>Nodes answer discovery within this time.</summary>
        private const int DISCOVERY_WAIT_MS = 1000;

        private readonly CalroFen.CalroFen _calroFen;
        private readonly SynchronizationContext _context;

        /// <summary>Progress of the running work, 0 to 100.</summary>
        public double WorkProgress { get; private set; }
        public string WorkDescription { get; private set; } = "";

        /// <summary>
        /// Raised on the thread that created the model (through its SynchronizationContext), or
        /// directly where it has none.
        /// </summary>
        public event EventHandler<FinishedWorkEventArgs> FinishedWork;

        /// <param name="networkInterface">the interface the nodes are on</param>
        /// <param name="broadcastEndpoint">where node discovery is broadcast; null for the S3Net broadcast</param>
        public ColorManagementToolModel(NetIF networkInterface, IPEndPoint broadcastEndpoint = null)
        {
            _context = SynchronizationContext.Current;
            _calroFen = new CalroFen.CalroFen { Logger = BindableFileLogger.Instance, BroadcastEndpoint = broadcastEndpoint };
            _calroFen.NetworkInterface = networkInterface;
            _calroFen.Progressed += (sender, eArgs) => Report(eArgs.Progress / 2, eArgs.Description);
            _calroFen.AutoRefresh = true;
        }

        /// <summary>
        /// The remembered folder of user profiles, else the user's documents.
        /// </summary>
        public static string GetUserProfileDirectory()
        {
            string dir = Settings.Default.LastUserProfileDirectory;
            return !string.IsNullOrEmpty(dir) && Directory.Exists(dir) ? dir : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// Sends the profile to every DPB device of the known nodes that supports colour
        /// management, in the background; FinishedWork brings the SetColorManagementStatistics.
        /// </summary>
        public void ApplyColorManagement(DPBColorManagementParameters parameters)
        {
            byte[] profile = parameters.GetBytes();
            Task.Run(() =>
            {
                var statistics = new SetColorManagementStatistics();
                // Auto refresh pauses for the apply, so no node reply renews the device arrays
                // between the discovery and the sending; it is put back afterwards.
                bool autoRefreshOld = _calroFen.AutoRefresh;
                _calroFen.AutoRefresh = false;
                try
                {
                    Report(0, "finding devices");
                    _calroFen.Refresh();
                    Thread.Sleep(DISCOVERY_WAIT_MS);
                    _calroFen.DiscoverDevicesAsync(null);

                    S3DPBDevice[] devices = _calroFen.NodesSnapshot()
                        .SelectMany(node => node.Ports.Where(port => port?.DPBProperties != null))
                        .SelectMany(port => port.DPBProperties.Devices.Where(device => device != null))
                        .Where(device => !new S3DPBDeviceViewModel(device).IsFirmwareTooOld)
                        .ToArray();
                    for (int i = 0; i < devices.Length; i++)
                    {
                        S3DPBDevice device = devices[i];
                        S3Node node = device.ParentPort.ParentNode;
                        Report(50 + 50.0 * i / devices.Length, $"sending profile to {node.IP} {device.ParentPort.PortNumber}|{device.TTL}");
                        var conn = new S3NetReliableCommandConnection(_calroFen.NetworkInterface.IP, node.IP) { Logger = BindableFileLogger.Instance };
                        try
                        {
                            CommandResponse response = conn.SendCommand((uint)device.ParentPort.PortNumber, device.TTL, DPBCommand.OpCodes.SetColorManagement, profile, DPB.DPB_MINIMUM_BUFFER_DATA_SIZE);
                            DPBColorManagementResult result = response.Success ? DPBColorManagementResult.Create(response.Data) : null;
                            statistics.Results.Add(new SetColorManagementStatistics.DeviceResult
                            {
                                Node = node.IP.ToString(),
                                Port = (uint)device.ParentPort.PortNumber,
                                Device = device.TTL,
                                ProductType = device.ProductType,
                                Success = result != null,
                                Result = result
                            });
                        }
                        finally { conn.Close(); }
                    }
                    Report(100, $"profile sent to {statistics.Succeeded} of {devices.Length} devices");
                }
                catch (Exception e)
                {
                    BindableFileLogger.Instance.AddEntry(LogLevel.Error, "applying the colour profile failed: " + e.Message);
                    Report(100, "failed: " + e.Message);
                }
                finally { _calroFen.AutoRefresh = autoRefreshOld; }
                RaiseFinishedWork(new FinishedWorkEventArgs(WorkNames.ApplyDevicesSetCM, statistics));
            });
        }

        private void Report(double progress, string description)
        {
            WorkProgress = progress;
            WorkDescription = description;
        }

        private void RaiseFinishedWork(FinishedWorkEventArgs eArgs)
        {
            if (_context != null)
                _context.Post(state => FinishedWork?.Invoke(this, eArgs), null);
            else
                FinishedWork?.Invoke(this, eArgs);
        }

        public void Close()
        {
            _calroFen.Close();
        }
    }
}
