/*
 * Tracks S3 nodes on one network interface and queries the devices behind them. The first
 * assignment to NetworkInterface creates an S3NetworkHelper and subscribes to its replies. Those
 * replies arrive on the network thread and fill Nodes, keyed by node ID, under a lock on the
 * dictionary. Refresh sends discovery requests, and AutoRefresh repeats them on a background
 * thread. The DiscoverDevices methods run one querier per node, either one at a time or up to 32
 * at once, and report through Progressed and Finished. Close stops the refresh thread before it
 * closes the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;

using CalroFen.model;
using ZensaTra.Network;
using ZensaTra.Network.RenteTia;
using ZensaTra.Network.RenteTia.Packets;
using VellaRia.Logging;

namespace CalroFen
{
    public class CalroFen
    {
        public delegate void NewNodeFoundHandler(object sender, S3Node node);
        public delegate void NodeRemovedHandler(object sender, S3Node node);
        /// <summary>
        /// Caps how many S3DeviceInfoQuerier instances DiscoverDevicesAsync keeps running at once;
        /// it is also the initial capacity of Nodes, which still grows past it.
        /// </summary>
        private const int NUMBER_OF_CONCURRENT_THREADS = 32;

        private S3NetworkHelper _netHelper;
        public Dictionary<ulong, S3Node> Nodes { get; }
        /// <summary>
        /// Until this is first set there is no helper: Refresh does nothing, SendCommand throws,
        /// and querying any node fails on NetworkInterface.IP.
        /// </summary>
        public NetIF NetworkInterface
        {
            get => _netHelper?.NetworkInterface;
            set
            {
                if(_netHelper == null)
                {
                    // Object initializers run after the constructor, so the helper first builds
                    // its connection without this endpoint; it stores the endpoint and reapplies
                    // it whenever the connection is rebuilt, as the assignment below does.
                    _netHelper = new S3NetworkHelper(value) { BroadcastEndpoint = _broadcastEndpoint };
                    _netHelper.S3NodeReplied += S3NodeRepliedHandler;
                }
                _netHelper.NetworkInterface = value;
            }
        }

        /// <summary>
        /// Held here so an endpoint set before any interface exists still reaches the helper when
        /// it is created.
        /// </summary>
        private IPEndPoint _broadcastEndpoint;
        /// <summary>
        /// Where node discovery is broadcast; the S3Net broadcast unless set.
        /// </summary>
        public IPEndPoint BroadcastEndpoint
        {
            get => _netHelper?.BroadcastEndpoint ?? _broadcastEndpoint;
            set
            {
                _broadcastEndpoint = value;
                if (_netHelper != null) _netHelper.BroadcastEndpoint = value;
            }
        }

        /// <summary>
        /// Replaced by a new list on each DiscoverDevices call, so it is null until the first call
        /// and afterwards holds only the latest call's logs.
        /// </summary>
        private List<string> _querierLogs;
        public List<string> QuerierLogs
        {
            get => _querierLogs;
        }

        private ILogger _logger;
        public ILogger Logger
        {
            get => _logger; set => _logger = value;
        }

        public event NewNodeFoundHandler NewNodeFound;

        protected virtual void RaiseNewNodeFoundEvent(S3Node node)
        {
            NewNodeFound?.Invoke(this, node);
        }

        public event NodeRemovedHandler NodeRemoved;

        protected virtual void RaiseNodeRemovedHandler(S3Node node)
        {
            NodeRemoved?.Invoke(this, node);
        }

        public event EventHandler<QueryProgressEventArgs> Progressed;
        private void NotifyProgress(double progress, string description)
        {
            // Stored before the event fires so handlers that read Progress or ProgressDescription
            // see the new values.
            Progress = progress;
            ProgressDescription = description;
            Progressed?.Invoke(this, new QueryProgressEventArgs(progress, description));
        }

        public event EventHandler Finished;

        private void NotifyFinished()
        {
            // Passes null rather than EventArgs.Empty, so handlers must not dereference the event
            // argument.
            Finished?.Invoke(this, null);
        }

        public double Progress { get; private set; }
        public string ProgressDescription { get; private set; }

        #region Refreshing
        /// <summary>
        /// Counts the fast initial cycles of RefreshTask; StopAutoRefresh resets it so every
        /// restart begins with the fast phase again.
        /// </summary>
        private uint _refreshCount = 0;
        /// <summary>
        /// Both intervals are milliseconds passed to WaitOne: ten cycles 500 ms apart take roughly
        /// five seconds, then one cycle runs every 5000 ms.
        /// </summary>
        private const int REFRESH_INTERVAL = 5000;
        private const int INITIAL_REFRESH_INTERVAL = 500;
        private const uint INITIAL_REFRESH_COUNT = 10;

        private bool _running = false;
        private Thread _thRefresh;
        /// <summary>
        /// Signalled by StopAutoRefresh to cut the current wait short; being auto-reset, a signal
        /// given while the thread is inside Refresh stays set and ends the next wait at once.
        /// </summary>
        private AutoResetEvent _areRefreshCycle;

        private bool _isAutoRefreshing = false;
        public bool AutoRefresh
        {
            get => _isAutoRefreshing;

            set
            {
                // Start and stop each check their own state, so assigning the same value twice
                // neither starts a second thread nor stops twice.
                _isAutoRefreshing = value;
                if (value) StartAutoRefresh(); else StopAutoRefresh();
            }
        }
        #endregion

        public CalroFen()
        {
            Nodes = new Dictionary<ulong, S3Node>(NUMBER_OF_CONCURRENT_THREADS);
        }

        public void DiscoverDevices()
        {
            // Auto refresh pauses while the nodes are queried and is put back afterwards.
            bool autoRefreshOld = AutoRefresh;
            AutoRefresh = false;
            // One broadcast and a 200 ms pause give nodes time to reply before Nodes is
            // snapshotted.
            Refresh();
            Thread.Sleep(200);

            _querierLogs = new List<string>();

            AutoResetEvent _evQuerier = new AutoResetEvent(false);

            // Nodes are queried one after another; each wait ends when that querier raises
            // Finished or after 10 seconds, whichever comes first.
            foreach (S3Node node in NodesSnapshot())
            {
                S3DeviceInfoQuerier q = new S3DeviceInfoQuerier(node, NetworkInterface.IP);
                q.IsLogging = true;
                q.Finished += (sender, eArgs) =>
                {
                    _evQuerier.Set();
                    _querierLogs.Add(((S3DeviceInfoQuerier)sender).Log);
                };
                q.Start();
                _evQuerier.WaitOne(10 * 1000);
            }
            // Restoring true starts a fresh thread with the fast initial phase, because stopping
            // reset the cycle count.
            AutoRefresh = autoRefreshOld;
        }

        /// <summary>
        /// Unlike the other discovery methods this uses S3DeviceQuerier, closes each querier after
        /// its wait and raises no Finished event. Progress is a fraction: with four nodes it
        /// reports 0, 0.25, 0.5 and 0.75 before each query and never reaches 1.
        /// </summary>
        public void DiscoverDevicesSingular(S3Node[] nodes, bool refreshNodes = true)
        {
            NotifyProgress(0, "Refreshing node properties");
            // A broadcast and a one-second pause let replies update node data before the queries
            // start.
            if (refreshNodes)
            {
                Refresh();
                Thread.Sleep(1000);
            }

            AutoResetEvent _evQuerier = new AutoResetEvent(false);
            int total = nodes.Length;
            int cnt = 0;

            foreach (S3Node node in nodes)
            {
                S3DeviceQuerier q = new S3DeviceQuerier(node, NetworkInterface.IP);
                q.Logger = Logger;
                q.Finished += (sender, eArgs) =>
                {
                    _evQuerier.Set();
                };

                LogLine(LogLevel.Trace, $"starting query of node {node.IP.ToString()}");
                NotifyProgress((double)cnt / total, $"querying node {node.IP.ToString()}");
                    q.Query();

                // WaitOne returns false when 10 seconds pass without Finished; the querier is
                // closed in both cases.
                bool stop = _evQuerier.WaitOne(10 * 1000);

                if(!stop)
                {
                    _logger?.AddEntry(LogLevel.Error, $"[S3Network] querier to {node.IP.ToString()} timed out. Closing it");
                }

                q.Close();
                cnt++;
            }
        }

        /// <summary>
        /// Runs on the caller's thread and returns only after every started querier has finished; a
        /// null selection queries a snapshot of all known nodes.
        /// </summary>
        public void DiscoverDevicesAsync(S3Node[] selectedNodes)
        {
            S3Node[] queryNodes = selectedNodes;
            if (selectedNodes == null)
                queryNodes = NodesSnapshot();

            List<S3DeviceInfoQuerier> querierThreads = new List<S3DeviceInfoQuerier>();
            int y = 0;

            AutoResetEvent evWaitFinished = new AutoResetEvent(false);

            NotifyProgress(1, "starting querying devices");

            do
            {
                // Tops the in-flight set up to NUMBER_OF_CONCURRENT_THREADS: with 70 nodes the
                // first pass starts 32, and more start as finished ones are removed.
                while (querierThreads.Count < NUMBER_OF_CONCURRENT_THREADS && y < queryNodes.Length)
                {
                    S3DeviceInfoQuerier q = new S3DeviceInfoQuerier(queryNodes[y++], NetworkInterface.IP);
                    q.IsLogging = false;
                    q.Finished += (sender, eArgs) =>
                    {
                        evWaitFinished.Set();
                    };
                    querierThreads.Add(q);
                    q.Start();
                }

                // The 2 second limit keeps the loop polling HasFinished, since several Finished
                // signals arriving together wake only one wait; with nothing in flight there is
                // nothing to wait for.
                if (querierThreads.Count > 0)
                    evWaitFinished.WaitOne(2000);

                // The percentage counts queriers started, not finished: after the first pass over
                // 70 nodes it reads 100 * 32 / 70, about 45.7.
                NotifyProgress(100.0 * y / queryNodes.Length, $"queried devices on {y} of {queryNodes.Length} nodes");

                // Finished queriers leave the set only here, so the loop ends once every node has
                // been started and each querier reports HasFinished.
                querierThreads.RemoveAll(q => q.HasFinished);
            }
            while (querierThreads.Count > 0);

            NotifyProgress(100.0, $"finished querying devices");
            NotifyFinished();
        }

        private void StartAutoRefresh()
        {
            if (!_running && _thRefresh == null)
            {
                _thRefresh = new Thread(RefreshTask);
                _thRefresh.Name = "S3Net Refresh";
                _areRefreshCycle = new AutoResetEvent(false);

                _running = true;
                _thRefresh.Start();
            }
        }

        private void StopAutoRefresh()
        {
            if (_running && _thRefresh != null)
            {
                LogLine(LogLevel.Trace, "stopping auto refresh");
                // Clearing _running before the signal makes the woken thread leave its loop; Join
                // then waits out any Refresh in progress, so Close cannot close the helper
                // underneath it.
                _running = false;
                _areRefreshCycle.Set();
                _thRefresh.Join();
                _thRefresh = null;

                _refreshCount = 0;
            }
        }

        /// <summary>
        /// Each loop re-checks _running after its wait, so a stop signal ends the task within one
        /// Refresh call.
        /// </summary>
        private void RefreshTask()
        {
            while(_running && _refreshCount < INITIAL_REFRESH_COUNT)
            {
                Refresh();
                _areRefreshCycle.WaitOne(INITIAL_REFRESH_INTERVAL);

                _refreshCount++;
            }

            while (_running)
            {
                Refresh();
                _areRefreshCycle.WaitOne(REFRESH_INTERVAL);
            }
        }

        /// <summary>
        /// Does nothing before NetworkInterface is set; replies come back later through
        /// S3NodeRepliedHandler, not as a result of this call.
        /// </summary>
        public void Refresh()
        {
            LogLine(LogLevel.Trace, "sending node discovery");
            _netHelper?.DiscoverNodes();
        }

        public void Refresh(IPAddress[] ips)
        {
            LogLine(LogLevel.Trace, "sending node discovery to individual nodes");
            _netHelper?.DiscoverNodes(ips);
        }

        /// <summary>
        /// Needs a helper: before NetworkInterface is set or after Close, _netHelper is null and
        /// this throws NullReferenceException.
        /// </summary>
        public void SendCommand(uint command, S3Node node, uint port, uint device, byte[] data)
        {
            _netHelper.SendCommand(command, node, port, device, data);
        }

        public void Close()
        {
            // The refresh thread is stopped first so it cannot call into a closed helper.
            StopAutoRefresh();
            try
            {
                _netHelper?.Close();
            }
            finally
            {
                // Cleared even if closing throws; setting NetworkInterface afterwards builds a new
                // helper and a new subscription.
                _netHelper = null;
            }
        }

        /// <summary>
        /// The nodes known now; replies add nodes on the network thread, under the lock of Nodes.
        /// </summary>
        public S3Node[] NodesSnapshot()
        {
            lock (Nodes) return Nodes.Values.ToArray();
        }

        /// <summary>
        /// A known ID updates the existing node in place with the reply's IP and XML. An unknown ID
        /// creates a node, and NewNodeFound fires only if the XML yields one. NewNodeFound handlers
        /// run while the lock on Nodes is held, so NodesSnapshot callers wait until they return.
        /// </summary>
        private void S3NodeRepliedHandler(object o, S3NodeRepliedEventArgs eArgs)
        {
            ulong nodeID = eArgs.NodeID;
            // Replies arrive on the network thread and change Nodes under its lock.
            lock (Nodes)
            if (Nodes.ContainsKey(nodeID))
            {
                LogLine(LogLevel.Trace, $"updated node {eArgs.IP} from reply");
                Nodes[nodeID].Refresh(eArgs.IP, eArgs.XML);
            }
            else
            {
                S3Node node = S3Node.CreateFromXML(eArgs.IP, eArgs.XML);
                if (node != null)
                {
                    LogLine(LogLevel.Trace, "found new node " + node.IP.ToString());
                    Nodes.Add(node.ID, node);
                    RaiseNewNodeFoundEvent(node);
                }
                else
                    LogLine(LogLevel.Warn, "could not create device from node reply!");
            }
        }

        private void LogLine(LogLevel l, String message)
        {
            _logger?.AddEntry(l, "[S3Net] " + message);
        }
    }



}
