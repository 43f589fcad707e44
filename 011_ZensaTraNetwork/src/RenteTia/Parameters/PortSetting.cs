using System;
using System.Collections.Generic;

namespace ZensaTra.Network.RenteTia.Parameters
{
    /// <summary>
    /// A parameter of one port: the port number (1 byte), then the parameter entry as
    /// <see cref="ParameterValue"/> lays it out (5 bytes without a value).
    /// </summary>
    public class PortParameterAddress
    {
        public byte PortNumber { get; }
        public PortParameterIDs ParameterID { get; }

        public PortParameterAddress(byte portNumber, PortParameterIDs id)
        {
            PortNumber = portNumber;
            ParameterID = id;
        }

        /// <summary>Writes the 5 bytes that ask for this parameter.</summary>
        public void PutIntoBytes(byte[] data, int pos)
        {
            data[pos] = PortNumber;
            BitConverter.GetBytes((ushort)ParameterID).CopyTo(data, pos + 1);
            data[pos + 3] = 0;
            data[pos + 4] = 0;
        }
    }

    public class PortSetting
    {
        public PortParameterAddress ParameterAddress { get; }
        public object Value { get; }
        public bool HasValue => Value != null;

        /// <param name="value">boxed as the ID's type says; null asks for the value</param>
        public PortSetting(PortParameterAddress address, object value)
        {
            ParameterAddress = address;
            Value = value;
        }

        public byte[] AsBytes
        {
            get
            {
                byte[] entry = ParameterValue.Entry((ushort)ParameterAddress.ParameterID, Value, 1);
                entry[0] = ParameterAddress.PortNumber;
                return entry;
            }
        }
    }

    public class PortSettingResponse : PortSetting
    {
        private PortSettingResponse(PortParameterAddress address, object value) : base(address, value) { }

        /// <summary>
        /// The entries of a port parameter reply.
        /// </summary>
        public static List<PortSettingResponse> GetSettingsFromBytes(byte[] data)
        {
            return ParameterValue.ReadEntries(data, 1, (pos, id, value) => new PortSettingResponse(new PortParameterAddress(data[pos], (PortParameterIDs)id), value));
        }
    }
}
