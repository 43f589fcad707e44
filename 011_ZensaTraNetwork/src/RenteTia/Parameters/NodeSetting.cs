using System;
using System.Collections.Generic;

namespace ZensaTra.Network.RenteTia.Parameters
{
    /// <summary>
    /// A node parameter and its value (layout in <see cref="ParameterValue"/>).
    /// </summary>
    public class NodeSetting
    {
        public NodeParameterIDs ParameterID { get; }
        public object Value { get; }
        public bool HasValue => Value != null;

        /// <param name="value">boxed as the ID's type says; null asks for the value</param>
        public NodeSetting(NodeParameterIDs id, object value)
        {
            ParameterID = id;
            Value = value;
        }

        public byte[] AsBytes => ParameterValue.Entry((ushort)ParameterID, Value, 0);
    }

    public class NodeSettingResponse : NodeSetting
    {
        private NodeSettingResponse(NodeParameterIDs id, object value) : base(id, value) { }

        /// <summary>
        /// The entries of a node parameter reply.
        /// </summary>
        public static List<NodeSettingResponse> GetSettingsFromBytes(byte[] data)
        {
            List<NodeSettingResponse> list = new List<NodeSettingResponse>();
            if (data == null || data.Length < 2) return list;
            int count = BitConverter.ToUInt16(data, 0);
            for (int i = 0, pos = 2; i < count && pos + 4 <= data.Length; i++)
            {
                ushort id = BitConverter.ToUInt16(data, pos);
                int length = BitConverter.ToUInt16(data, pos + 2);
                object value = length > 0 ? ParameterValue.FromBytes(id, data, pos + 4, length) : null;
                list.Add(new NodeSettingResponse((NodeParameterIDs)id, value));
                pos += 4 + length;
            }
            return list;
        }
    }
}
