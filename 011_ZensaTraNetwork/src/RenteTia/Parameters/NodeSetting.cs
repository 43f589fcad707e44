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
            return ParameterValue.ReadEntries(data, 0, (pos, id, value) => new NodeSettingResponse((NodeParameterIDs)id, value));
        }
    }
}
