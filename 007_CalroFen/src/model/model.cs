/*
 * Models network nodes and their output ports, built from XML status documents and then updated
 * either from fresh XML or from lists of parameter responses. S3Node.CreateFromXML parses the root
 * element, sizes a port array from the highest port number and fills it through
 * S3Port.CreateFromXML. Later, either Refresh overload updates the same node and raises
 * NodeRefreshed. Ports hold a back-reference to their node and read its HasElectricalProperties
 * flag to decide whether to keep electrical readings. DPB-specific port data and DPB speed lookups
 * live in the helper classes further down.
 */
using ZensaTra.Network.RenteTia.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace CalroFen.model
{
    /// <summary>
    /// Holds one node's identity, settings and fixed-size port array, and exposes a 64-bit ID
    /// derived from the MAC when known and from the IP otherwise. Instances come from
    /// CreateFromXML, because the constructor is protected.
    /// </summary>
    public class S3Node
    {
        public string Type
        {
            get;
            private set;
        }

        public PhysicalAddress MAC
        {
            get;
            private set;
        }

        /// <summary>
        /// Backing field for IP; the setter keeps it in step with _ipAsULong, so write it only
        /// through the IP property.
        /// </summary>
        private IPAddress _ip;
        private UInt64 _ipAsULong;

        public IPAddress IP
        {
            get { return _ip; }
            set
            {
                _ip = value;
                // Reset first, so a null address or a short byte array leaves the numeric form at
                // 0 instead of a stale value.
                _ipAsULong = 0;
                if (value != null)
                {
                    byte[] ipBytes = value.GetAddressBytes();
                    if (ipBytes.Length >= 4)
                    {
                        _ipAsULong = (UInt64)(uint) (ipBytes[3] | (ipBytes[2] << 8) | (ipBytes[1] << 16) | (ipBytes[0] << 24));
                    }
                }
            }
        }

        public UInt64 IPAsULong
        {
            get
            {
                return _ipAsULong;
            }
        }

        public byte SubnetMask
        {
            get;
            set;
        }

        /// <summary>
        /// The MAC takes priority, and the IP is used only when no MAC was parsed. In that case IP
        /// must be non-null, because IPToID calls GetAddressBytes on it.
        /// </summary>
        public UInt64 ID
        {
            get
            {
                if (this.MAC == null)
                {
                    return S3Node.IPToID(this.IP);
                }
                else
                {
                    return S3Node.MACToID(this.MAC);
                }
            }
        }

        public string Mode
        {
            get;
            set;
        }

        public string ShortName
        {
            get;
            set;
        }

        public string LongName
        {
            get;
            set;
        }

        public OpMode OpMode
        {
            get;
            set;
        }

        public FirmwareVersion FirmwareVersion
        {
            get;
            private set;
        }

        public uint Uptime
        {
            get;
            set;
        }

        public uint Serial
        {
            get;
            set;
        }

        public byte ManualR
        {
            get;
            set;
        }

        public byte ManualG
        {
            get;
            set;
        }

        public byte ManualB
        {
            get;
            set;
        }

        public float CPUTemperature
        {
            get;
            set;
        }

        public bool HasElectricalProperties
        {
            get;
            set;
        }

        public bool SupportsStandby
        {
            get;
            set;
        }

        private S3Port[] _ports;
        /// <summary>
        /// Indexed by port number; slots stay null for numbers that never appeared in the creating
        /// XML.
        /// </summary>
        public S3Port[] Ports
        {
            get
            {
                return _ports;
            }
        }

        /// <summary>
        /// Counts array slots, including null ones, not the ports actually present.
        /// </summary>
        public int PortCount
        {
            get
            {
                return _ports.Length;
            }
        }

        /// <summary>
        /// Starts at construction time, so a node that has never been refreshed reports when it was
        /// created.
        /// </summary>
        private DateTime _lastSeen = DateTime.Now;
        /// <summary>
        /// Date of last occurance of this node on the network
        /// </summary>
        public DateTime LastSeen
        {
            get
            {
                return _lastSeen;
            }
            private set
            {
                _lastSeen = value;
            }
        }

        /// <summary>
        /// The array length is fixed here; later Refresh calls update existing ports but never add
        /// slots.
        /// </summary>
        protected S3Node(IPAddress ip, int portCount)
        {
            _ports = new S3Port[portCount];
            this.IP = ip;
        }

        /// <summary>
        /// Erstellt eine Kopie der S3Node-Instanz
        /// </summary>
        /// <returns>Kopie der S3Node-Instanz</returns>
        public S3Node Copy()
        {
            // Shallow copy: the clone shares the Ports array and its S3Port objects, and it also
            // carries over NodeRefreshed subscribers, so a refresh on the copy notifies the same
            // handlers.
            return (S3Node)this.MemberwiseClone();
        }
        /// <summary>
        /// RaiseS3NodeRefreshedEvent
        /// </summary>
        public delegate void S3NodeRefreshedHandler(object sender);
        /// <summary>
        /// Event when the S3Node has been refreshed from network
        /// </summary>
        public event S3NodeRefreshedHandler NodeRefreshed;
        /// <summary>
        /// Raises the S3Nodes refreshed event
        /// </summary>
        protected virtual void RaiseS3NodeRefreshedEvent()
        {
            // The handler is read into a local first, so an unsubscribe on another thread between
            // the null check and the call cannot null it out.
            S3NodeRefreshedHandler eh = NodeRefreshed;
            eh?.Invoke(this);
        }

        /// <summary>
        /// Aktualisiert den Node aus der übergebenen XML-Zeichenkette
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="xml"></param>
        public void Refresh(IPAddress ip, string xml)
        {
            // Malformed XML throws out of this method; unlike CreateFromXML, nothing here is
            // caught.
            var xDoc = XDocument.Parse(xml);
            var node = xDoc.Root;

            // A root with any other name is ignored completely: no fields change and no event is
            // raised.
            if(node.Name.LocalName.Equals("S3Node"))
            {
                if (node.Attribute("ShortName") == null)
                {
                    ShortName = "- none -";
                }
                else
                {
                    ShortName = node.Attribute("ShortName").Value;
                }
                if (node.Attribute("LongName") == null)
                {
                    LongName = "- none -";
                }
                else
                {
                    LongName = node.Attribute("LongName").Value;
                }
                Mode = node.Attribute("Mode") == null ? "" : node.Attribute("Mode").Value;
                // Opmode and FirmwareVersion are required here; if either attribute is missing,
                // reading .Value throws after the names and Mode have already been updated.
                OpMode = OpMode.GetOpModeFromDescription(node.Attribute("Opmode").Value);
                FirmwareVersion = FirmwareVersion.Parse(node.Attribute("FirmwareVersion").Value);
                foreach (var nodePort in node.Elements("Port"))
                {
                    int portNr = (int)nodePort.Attribute("Number");
                    // Port numbers outside the array or pointing at an empty slot are skipped, so
                    // new ports in later XML are dropped rather than added.
                    if (portNr < 0 || portNr >= _ports.Length || _ports[portNr] == null) continue;
                    _ports[portNr].Refresh(nodePort);
                }
                // IP and LastSeen are set only after all ports have been refreshed, so an
                // exception from a port leaves the old IP and timestamp in place.
                IP = ip;
                LastSeen = DateTime.Now;
                RaiseS3NodeRefreshedEvent();
            }
        }

        /// <summary>
        /// Applies each recognised node parameter whose response carries a value and ignores
        /// unknown IDs. The event is raised once at the end, even for an empty list.
        /// </summary>
        public void Refresh(List<NodeSettingResponse> response)
        {
            foreach (NodeSettingResponse res in response)
            {
                switch (res.ParameterID)
                {
                    case NodeParameterIDs.LongName:
                        if (res.HasValue) LongName = (string)res.Value;
                        break;
                    case NodeParameterIDs.ShortName:
                        if (res.HasValue) ShortName = (string)res.Value;
                        break;
                    case NodeParameterIDs.DeviceVersion:
                        if (res.HasValue)
                        {
                            NodeFirmwareVersion version = (NodeFirmwareVersion)res.Value;
                            FirmwareVersion = new FirmwareVersion(version.Major, version.Minor, version.Revision);
                        }
                        break;
                    case NodeParameterIDs.OperationMode:
                        if (res.HasValue)
                        {
                            byte opModeNr = (byte)res.Value;
                            // The current OpMode is replaced only when its number differs, so an
                            // unchanged mode keeps the same instance.
                            if(OpMode.OpModeNr != opModeNr) OpMode = OpMode.GetOpModeFromNr(opModeNr);
                        }
                        break;
                    case NodeParameterIDs.IPAddress:
                        if (res.HasValue)
                        {
                            uint ip = (uint)res.Value;
                            // Unpacks most-significant byte first, so 0xC0A8010A becomes
                            // 192.168.1.10. Going through the IP setter keeps IPAsULong in step.
                            byte[] tmpIP = new byte[4] {
                                (byte)(ip >> 24),
                                (byte)(ip >> 16),
                                (byte)(ip >> 8),
                                (byte)(ip)
                            };
                            IP = new IPAddress(tmpIP);
                        }
                        break;
                    case NodeParameterIDs.SubnetMask:
                        if (res.HasValue) SubnetMask = (byte)res.Value;
                        break;
                    case NodeParameterIDs.Uptime:
                        if (res.HasValue) Uptime = (uint)res.Value;
                        break;
                    case NodeParameterIDs.CPUTemperature:
                        if (res.HasValue) CPUTemperature = (float)res.Value;
                        break;
                    case NodeParameterIDs.ManualRGBValues:
                        if (res.HasValue)
                        {
                            uint rgbReading = (uint)res.Value;
                            // The reading holds red in bits 16–23, green in 8–15 and blue in 0–7,
                            // so 0x00FF8000 gives R=255, G=128, B=0.
                            ManualR = (byte)((rgbReading >> 16) & 0xFF);
                            ManualG = (byte)((rgbReading >> 8) & 0xFF);
                            ManualB = (byte)(rgbReading & 0xFF);
                        }
                        break;
                    case NodeParameterIDs.Serial:
                        if (res.HasValue) Serial = (uint)res.Value;
                        break;
                }
            }
            RaiseS3NodeRefreshedEvent();
        }

        /// <summary>
        /// Erstellt einen neuen S3Node-Wert aus der angegebenen XML-Zeichenkette
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static S3Node CreateFromXML(IPAddress ip, string xml)
        {
            // Any failure in the try block, such as bad XML, a missing Type, Opmode or
            // FirmwareVersion attribute, or no Port elements, ends in a null return rather than an
            // exception.
            S3Node node = null;
            try
            {
                var xDoc = XDocument.Parse(xml);
                var xNode = xDoc.Root;
                if (xNode.Name.LocalName.Equals("S3Node"))
                {
                    // Sized from the highest port number, so Ports numbered 0, 1 and 3 give 4
                    // slots with slot 2 left null. If there are no Port elements, Max throws and
                    // the node comes back null.
                    int portCount = xNode.Elements("Port").Max((p) => (int)p.Attribute("Number")) + 1;
                    node = new S3Node(ip, portCount)
                    {
                        Type = xNode.Attribute("Type").Value,
                        ShortName = xNode.Attribute("ShortName") == null ? "- none -" : xNode.Attribute("ShortName").Value,
                        LongName = xNode.Attribute("LongName") == null ? "- none -" : xNode.Attribute("LongName").Value,
                        Mode = xNode.Attribute("Mode") == null ? "" : xNode.Attribute("Mode").Value,
                        MAC = ParseMAC(xNode),
                        OpMode = OpMode.GetOpModeFromDescription(xNode.Attribute("Opmode").Value),
                        FirmwareVersion = FirmwareVersion.Parse(xNode.Attribute("FirmwareVersion").Value),
                    };
                    foreach(var xmlPort in xNode.Elements("Port"))
                    {
                        var port = S3Port.CreateFromXML(node, xmlPort);
                        // A negative or otherwise out-of-range number throws here and discards the
                        // whole node through the catch below.
                        if ( port != null) node._ports[port.PortNumber] = port;
                    }
                    node.LastSeen = DateTime.Now;

                    // Set after the ports are built; ports read this flag only later, when they
                    // are refreshed from parameter responses.
                    node.HasElectricalProperties = HasElectricalPropertiesByProduct(node.Type);
                }
            }
            catch
            {
                node = null;
            }
            return node;
        }

        private static PhysicalAddress ParseMAC(XElement node)
        {
            if(node.Attribute("Mac") != null)
            {
                try
                {
                    // Colons are turned into hyphens and the text is upper-cased to match the
                    // hyphen-separated hex form PhysicalAddress.Parse accepts. Any parse error
                    // yields null, which makes ID fall back to the IP.
                    PhysicalAddress mac = PhysicalAddress.Parse(node.Attribute("Mac").Value.Replace(':', '-').ToUpperInvariant());
                    return mac;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gibt die ID des Nodes aus der XML-Zeichenkette zurück
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static UInt64 ParseID(string xml, IPAddress ip)
        {
            UInt64 id = 0;
            try
            {
                var xDoc = XDocument.Parse(xml);
                var node = xDoc.Root;

                PhysicalAddress mac = ParseMAC(node);
                if ( mac != null)
                {
                    id = S3Node.MACToID(mac);
                }
                else
                {
                    id = S3Node.IPToID(ip);
                }
            }
            catch
            {
                id = 0;
            }
            return id;
        }

        #region helper functions
        /// <summary>
        /// True only for two exact, case-sensitive Type strings; every other product gets no
        /// electrical properties on its ports.
        /// </summary>
        private static bool HasElectricalPropertiesByProduct(string product)
        {
            return (product.Equals("DPB Pixel-Router") || product.Equals("Pixel-Gate Mini"));
        }

        /// <summary>
        /// Berechnet die eindeutige ID des Nodes aus der IP Adresse.
        /// Die für Nodes sinnvollsten Bits werden mit magic bits 
        /// vorgelegt vermeidet kollisionen mit identitäten aus der
        /// MAC
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private static UInt64 IPToID(IPAddress ip)
        {
            byte[] adress = ip.GetAddressBytes();
            // Höchstwertige Bytes für IP-ID
            UInt64 ret = ((UInt64)0xFFFF << 32) +
                ((UInt64)adress[0] << 24) +
                ((UInt64)adress[1] << 16) +
                ((UInt64)adress[2] << 8) +
                (UInt64)adress[3];

            return ret;
        }

        /// <summary>
        /// Expects at least six address bytes and places them big-endian in the low 48 bits, so
        /// 00-11-22-33-44-55 gives 0x001122334455 and the top 16 bits are always zero.
        /// </summary>
        private static UInt64 MACToID(PhysicalAddress addr)
        {
            byte[] mac = addr.GetAddressBytes();
            UInt64 id = ((UInt64)mac[0] << 40) +
                ((UInt64)mac[1] << 32) +
                ((UInt64)mac[2] << 24) +
                ((UInt64)mac[3] << 16) +
                ((UInt64)mac[4] << 8) +
                 (UInt64)mac[5];

            return id;
        }
        #endregion
    }

    /// <summary>
    /// Represents one output port of a node. Its settings come from the node's XML element and from
    /// port parameter responses filtered by port number; optional DPB and electrical detail objects
    /// are created on demand.
    /// </summary>
    public class S3Port
    {
        public int PortNumber
        {
            get;
        }

        public S3Node ParentNode
        {
            get;
        }

        public enum S3PortMode { Unkwown = 0, DMX512 = 1, DMX512In = 2, MIRIVIO = 3, DPB = 4 }

        public S3PortMode PortMode
        {
            get;
            set;
        }

        public ushort StartUniverse
        {
            get;
            set;
        }

        public ushort ArtNetUniverse
        {
            get;
            set;
        }

        public ushort SACNUniverse
        {
            get;
            set;
        }

        public ushort StartChannel
        {
            get;
            set;
        }

        public CombineMode CombineMode
        {
            get;
            set;
        }

        public byte MasterIntensity
        {
            get;
            set;
        }

        public byte ColorGainRed
        {
            get;
            set;
        }

        public byte ColorGainGreen
        {
            get;
            set;
        }

        public byte ColorGainBlue
        {
            get;
            set;
        }

        public S3PortExtendedPropertiesDPB DPBProperties
        {
            get;
            private set;
        }
        public byte DeviceCount
        {
            get
            {
                return DPBProperties?.DevicesFound ?? 0;
            }
        }

        public S3PortExtendedPropertiesElectrical ElectricalProperties
        {
            get;
            private set;
        }

        /// <summary>
        /// New ports start at channel 1 with the combine mode numbered 0; neither value is read
        /// from XML.
        /// </summary>
        protected S3Port(S3Node node, int portNr, S3PortMode mode, ushort startUniverse)
        {
            this.ParentNode = node;
            this.PortNumber = portNr;
            this.PortMode = mode;
            this.StartUniverse = startUniverse;
            this.StartChannel = 1;
            this.CombineMode = CombineMode.GetCombineModeFromNr(0);
        }

        /// <summary>
        /// Erstellt eine Kopie der S3Port-Instanz
        /// </summary>
        /// <returns>Kopie der S3Port-Instanz</returns>
        public S3Port Copy()
        {
            // DPBProperties and ElectricalProperties are copied separately so the copy can be
            // changed on its own, but ParentNode still points at the original node.
            S3Port port = (S3Port)MemberwiseClone();
            if (DPBProperties != null) port.DPBProperties = DPBProperties.Copy();
            if (ElectricalProperties != null) port.ElectricalProperties = ElectricalProperties.Copy();

            return port;
        }

        /// <summary>
        /// Aktualisiert den Port aus dem XML
        /// </summary>
        /// <param name="xmlPort"></param>
        public virtual void Refresh(XElement xmlPort)
        {
            S3PortMode mode = ParseMode(xmlPort);
            this.PortMode = mode;
            // Throws if StartUniverse is missing, because the explicit int conversion of a null
            // attribute fails.
            this.StartUniverse = (ushort)((int)xmlPort.Attribute("StartUniverse"));
            if (mode == S3PortMode.DPB)
            {
                // An existing DPB object is reused and refreshed, so values that only arrive
                // through parameter responses survive an XML refresh.
                if (this.DPBProperties == null) this.DPBProperties = new S3PortExtendedPropertiesDPB();
                this.DPBProperties.Refresh(xmlPort);
            }
            else
            {
                // Leaving DPB mode drops the DPB data entirely; ElectricalProperties is never
                // touched by an XML refresh.
                this.DPBProperties = null;
            }
        }

        private static S3PortMode ParseMode(XElement xmlPort)
        {
            // Upper-cased first, so matching ignores case. A missing Mode attribute throws, and
            // any unlisted text maps to Unkwown.
            string mode = xmlPort.Attribute("Mode").Value.ToUpperInvariant();
            S3PortMode modeValue = S3PortMode.DMX512;
            switch (mode)
            {
                case "S3DPB":
                case "DPB":
                    modeValue = S3PortMode.DPB;
                    break;
                case "MIRIVIO":
                    modeValue = S3PortMode.MIRIVIO;
                    break;
                case "DMX512":
                case "DMX512 OUTPUT":
                    modeValue = S3PortMode.DMX512;
                    break;
                default:
                    modeValue = S3PortMode.Unkwown;
                    break;
            }
            return modeValue;
        }

        /// <summary>
        /// Erstellt einen neuen Port aus dem XML Fragment
        /// </summary>
        /// <param name="node"></param>
        /// <param name="xmlPort"></param>
        /// <returns></returns>
        public static S3Port CreateFromXML(S3Node node, XElement xmlPort)
        {
            S3Port port = null;
            int portNr = 0;
            try
            {
                portNr = (int)xmlPort.Attribute("Number");
                UInt16 startUniverse = (UInt16)((int)xmlPort.Attribute("StartUniverse"));
                S3PortMode mode = ParseMode(xmlPort);
                // The constructor receives the parsed mode and universe, and Refresh then parses
                // them again and also builds DPBProperties for DPB ports.
                port = new S3Port(node, portNr, mode, startUniverse);
                port.Refresh(xmlPort);
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Exception while parsing port." + ex.ToString());
                port = new S3Port(node, portNr, S3PortMode.Unkwown, 0);
            }
            return port;
        }

        /// <summary>
        /// Aktualisiert den Port aus einer Liste von PortSettingResponse 
        /// </summary>
        /// <param name="response"></param>
        public void Refresh(List<PortSettingResponse> response)
        {

            // Only entries addressed to this port's number are applied; each matching entry is
            // treated as a PortSetting in the loop.
            foreach (PortSetting res in response.Where(s => s.ParameterAddress.PortNumber == this.PortNumber))
            {
                switch (res.ParameterAddress.ParameterID)
                {
                    case PortParameterIDs.ArtNetUniverse:
                        if (res.HasValue)
                        {
                            ArtNetUniverse = (ushort)res.Value;
                            // The Art-Net universe also becomes StartUniverse, so later readers of
                            // StartUniverse see the value from the latest response.
                            StartUniverse = ArtNetUniverse;
                        }
                        break;
                    case PortParameterIDs.sACNUniverse:
                        if (res.HasValue) SACNUniverse = (ushort)res.Value;
                        break;
                    case PortParameterIDs.CombineMode:
                        if (res.HasValue)
                        {
                            byte combMode = (byte)res.Value;
                            if (CombineMode.CombineModeNr != combMode) CombineMode = CombineMode.GetCombineModeFromNr(combMode);
                        }
                        break;
                    case PortParameterIDs.StartChannel:
                        if (res.HasValue) StartChannel = (ushort)res.Value;
                        break;
                    default:
                        // Any ID not handled above is passed on to both extended-property objects
                        // when they apply; each ignores IDs it does not know. A DPB port on a node
                        // with electrical properties therefore receives the same setting twice.
                        if(PortMode == S3PortMode.DPB)
                        {
                            if (DPBProperties == null) DPBProperties = new S3PortExtendedPropertiesDPB();
                            DPBProperties.Refresh(res);
                        }
                        if (ParentNode.HasElectricalProperties)
                        {
                            if (ElectricalProperties == null) ElectricalProperties = new S3PortExtendedPropertiesElectrical();
                            ElectricalProperties.Refresh(res);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Holds DPB-mode readings for one port, filled from the port's XML info element or from
    /// individual port settings.
    /// </summary>
    public class S3PortExtendedPropertiesDPB
    {
        public byte UniverseCurrent
        {
            get;
            private set;
        }

        /// <summary>
        /// Setting this always replaces Devices with a new empty array of that length, so any
        /// earlier device entries are discarded whenever the count is set.
        /// </summary>
        public byte DevicesFound
        {
            get
            {
                return this._devicesFound;
            }
            private set
            {
                this._devicesFound = value;
                this._devices = new S3DPBDevice[this._devicesFound];
            }
        }

        public byte DevicesPatched
        {
            get;
            private set;
        }

        public UInt16 CurrentActual
        {
            get;
            private set;
        }

        public UInt16 CurrentMaximum
        {
            get;
            set;
        }

        public DPBSpeed SpeedCurrent
        {
            get;
            private set;
        }

        public DPBSpeed SpeedMaximum
        {
            get;
            set;
        }

        byte _devicesFound = 0;
        S3DPBDevice[] _devices;
        public S3DPBDevice[] Devices
        {
            get
            {
                return _devices;
            }
        }

        public S3PortExtendedPropertiesDPB()
        {
            this._devices = new S3DPBDevice[0];
            this.DevicesFound = 0;
            this.DevicesPatched = 0;
        }

        /// <summary>
        /// Erstellt eine Kopie der S3PortExtendedPropertiesDPB-Instanz
        /// </summary>
        /// <returns>Kopie der S3PortExtendedPropertiesDPB-Instanz</returns>
        public S3PortExtendedPropertiesDPB Copy()
        {
            return (S3PortExtendedPropertiesDPB)this.MemberwiseClone();
        }

        public void Refresh(XElement xmlPort)
        {
            // Two element names are accepted, the first taking priority. If neither is present
            // nothing changes.
            var dpbProperties = xmlPort.Element("S3DBPInfo");
            if (dpbProperties == null)
            {
                dpbProperties = xmlPort.Element("DPBInfo");
            }
            if (dpbProperties != null)
            {
                // DeviceCount and UniverseCount are required once the info element exists; a
                // missing one throws out of the port refresh.
                this.DevicesFound = (byte)(int)dpbProperties.Attribute("DeviceCount");
                this.UniverseCurrent = (byte)(int)dpbProperties.Attribute("UniverseCount");
                string speedValue = dpbProperties.Attribute("Speed").Value;
                int speedNr = 0;
                switch (speedValue)
                {
                    case "250 kBit":
                        speedNr = 250000;
                        break;
                    case "500 kBit":
                        speedNr = 500000;
                        break;
                    case "1 MBit":
                        speedNr = 1000000;
                        break;
                    case "1.5 MBit":
                        speedNr = 1500000;
                        break;
                    case "3 MBit":
                        speedNr = 3000000;
                        break;
                }

                this._devices = new S3DPBDevice[this.DevicesFound];
            }
        }

        /// <summary>
        /// Applies one DPB-related setting when it carries a value and ignores every other
        /// parameter ID.
        /// </summary>
        public void Refresh(PortSetting setting)
        {

            switch (setting.ParameterAddress.ParameterID)
            {
                case PortParameterIDs.UniverseCurrent:
                    if (setting.HasValue) this.UniverseCurrent = (byte)setting.Value;
                    break;
                case PortParameterIDs.DevicesFound:
                    if (setting.HasValue) this.DevicesFound = (byte)setting.Value;
                    break;
                case PortParameterIDs.DevicesPatched:
                    if (setting.HasValue) this.DevicesPatched = (byte)setting.Value;
                    break;
                case PortParameterIDs.CurrentActual:
                    if (setting.HasValue) this.CurrentActual = (UInt16)setting.Value;
                    break;
                case PortParameterIDs.CurrentMaximum:
                    if (setting.HasValue) this.CurrentMaximum = (UInt16)setting.Value;
                    break;
                case PortParameterIDs.SpeedCurrent:
                    if (setting.HasValue)
                    {
                        byte speedNr = (byte)setting.Value;
                        // Unlisted speed numbers resolve to SPEED_UNDEFINED rather than null.
                        this.SpeedCurrent = DPBSpeed.GetFromNr(speedNr);
                    }
                    break;
                case PortParameterIDs.SpeedMaximum:
                    if (setting.HasValue)
                    {
                        byte speedNr = (byte)setting.Value;
                        SpeedMaximum = DPBSpeed.GetFromNr(speedNr);
                    }
                    break;
            }
        }

    }

    /// <summary>
    /// Holds power state and output readings for ports of nodes flagged with electrical properties;
    /// only Refresh sets the two measured values.
    /// </summary>
    public class S3PortExtendedPropertiesElectrical
    {
        public bool PowerActive
        {
            get;
            set;
        }

        public float OutputVoltage
        {
            get;
            private set;
        }

        public float OutputCurrent
        {
            get;
            private set;
        }

        internal S3PortExtendedPropertiesElectrical()
            : base()
        {
        }

        /// <summary>
        /// Erstellt eine Kopie der S3PortExtendedPropertiesElectrical-Instanz
        /// </summary>
        /// <returns>Kopie der S3PortExtendedPropertiesElectrical-Instanz</returns>
        public S3PortExtendedPropertiesElectrical Copy()
        {
            return (S3PortExtendedPropertiesElectrical)this.MemberwiseClone();
        }

        public void Refresh(PortSetting setting)
        {
            switch (setting.ParameterAddress.ParameterID)
            {
                case PortParameterIDs.PowerActive:
                    // Any non-zero byte means power is on.
                    if (setting.HasValue) this.PowerActive = (byte)setting.Value > 0;
                    break;
                case PortParameterIDs.OutputVoltage:
                    if (setting.HasValue) this.OutputVoltage = (float)setting.Value;
                    break;
                case PortParameterIDs.OutputCurrent:
                    if (setting.HasValue) this.OutputCurrent = (float)setting.Value;
                    break;
            }
        }

    }

    /// <summary>
    /// A fixed set of DPB bus speeds keyed by number. Equality and hashing use only SpeedNr, so
    /// lookups always hand back the shared instances from Speeds or SPEED_UNDEFINED.
    /// </summary>
    public class DPBSpeed : IComparable
    {
        public byte SpeedNr { get; }

        public string Description { get; }

        /// <summary>
        /// Filled once in the static constructor and meant for lookups; the numbers are not
        /// consecutive, so look entries up by SpeedNr rather than by list position.
        /// </summary>
        public static readonly List<DPBSpeed> Speeds;
        public static readonly DPBSpeed SPEED_UNDEFINED;

        static DPBSpeed()
        {
            SPEED_UNDEFINED = new DPBSpeed(255, "UNKNOWN");

            Speeds = new List<DPBSpeed>();
            Speeds.Add(new DPBSpeed(0, "250kbit"));
            Speeds.Add(new DPBSpeed(1, "500kbit"));
            Speeds.Add(new DPBSpeed(2, "1Mbit"));
            Speeds.Add(new DPBSpeed(3, "1.5Mbit"));
            Speeds.Add(new DPBSpeed(6, "3Mbit"));
        }

        private DPBSpeed(byte nr, string description)
        {
            SpeedNr = nr;
            Description = description;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DPBSpeed other)) return false;

            return other.SpeedNr == this.SpeedNr;
        }

        public override int GetHashCode()
        {
            return this.SpeedNr;
        }

        /// <summary>
        /// Compares other against this, so sorting yields descending SpeedNr. A non-DPBSpeed
        /// argument always compares as -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is DPBSpeed other)) return -1;

            return other.SpeedNr.CompareTo(SpeedNr);
        }

        /// <summary>
        /// For example, 6 returns the "3Mbit" entry, while 4 returns SPEED_UNDEFINED with number
        /// 255.
        /// </summary>
        public static DPBSpeed GetFromNr(byte nr)
        {
            DPBSpeed speed = Speeds.FirstOrDefault(s => s.SpeedNr == nr);
            return speed ?? SPEED_UNDEFINED;
        }

        /// <summary>
        /// The match is exact and case-sensitive, so "3 MBit" as written in node XML does not match
        /// "3Mbit" and returns SPEED_UNDEFINED.
        /// </summary>
        public static DPBSpeed GetFromDescription( string desc )
        {
            DPBSpeed speed = Speeds.FirstOrDefault(s => s.Description.Equals(desc));
            return speed ?? SPEED_UNDEFINED;
        }
    }
}
