using System.Collections.Generic;
using System.Linq;
using ZensaTra.DPB;

namespace ColorManagementTool.model
{
    /// <summary>
    /// The outcome of sending a colour profile to the devices.
    /// </summary>
    public class SetColorManagementStatistics
    {
        public class DeviceResult
        {
            public string Node { get; set; }
            public uint Port { get; set; }
            public uint Device { get; set; }
            public string ProductType { get; set; }
            public bool Success { get; set; }
            /// <summary>The device's answer; null where it gave none.</summary>
            public DPBColorManagementResult Result { get; set; }
        }

        public List<DeviceResult> Results { get; } = new List<DeviceResult>();

        public int Succeeded => Results.Count(r => r.Success);

        public int Failed => Results.Count(r => !r.Success);
    }
}
