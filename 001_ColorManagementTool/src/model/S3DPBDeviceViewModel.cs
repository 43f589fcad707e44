using CalroFen.model;
using ZensaTra.DPB;

namespace ColorManagementTool.model
{
    /// <summary>
    /// A DPB device as the tool shows it: its LED type and whether it can take a colour profile.
    /// </summary>
    public class S3DPBDeviceViewModel
    {
        public S3DPBDevice Device { get; }

        public S3DPBDeviceViewModel(S3DPBDevice device)
        {
            Device = device;
        }

        public DPB.LEDTypes LEDType => Device.Capabilities.LedType;

        /// <summary>The device's firmware does not know the colour-management command.</summary>
        public bool IsFirmwareTooOld => (Device.Capabilities.SupportedCommands & DPBCapabilities.CommandFlags.ColorManagement) == 0;
    }
}
