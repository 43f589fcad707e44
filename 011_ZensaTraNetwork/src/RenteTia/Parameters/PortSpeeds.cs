namespace ZensaTra.Network.RenteTia.Parameters
{
    /// <summary>
    /// Wire codes are not contiguous: 0x04 and 0x05 are skipped before Speed3M.
    /// </summary>
    public enum PortSpeeds : byte
    {
        /// <summary>
        /// 250k baud mode
        /// </summary>
        Speed250k = 0x00,
        /// <summary>
        /// 500k baud mode (compatibility mode to e.g. artnet and dmx transmitters)
        /// </summary>
        Speed500K = 0x01,
        /// <summary>
        /// 1M baud mode
        /// </summary>
        Speed1 = 0x02,
        /// <summary>
        /// 1.5M baud mode (recommended mode to be used as no default settings found form different manufacturers)
        /// </summary>
        Speed1M5 = 0x03,
        /// <summary>
        /// 3M baud mode (experimental, not tested at any rig)
        /// </summary>
        Speed3M  = 0x06,
    }
}
