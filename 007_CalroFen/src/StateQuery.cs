/*
 * Holds one state request aimed at either a whole port or a single device on a port, with a
 * command choosing capabilities or info. The constructor used decides the target kind, and
 * ToString turns the request into a readable line.
 */
using System.Linq;
using System.Text;

namespace CalroFen
{
    class StateQuery
    {

        internal enum StateQueryCommand { Capabilites, Info}

        internal enum StateQueryType { QueryPort, QueryDevice}

        internal StateQueryType QueryType { get; set; }
        internal StateQueryCommand QueryCommand { get; set; }
        internal uint Port { get; set; }
        internal uint Device { get; set; }

        /// <summary>
        /// Port-only query, so Device stays at its default of 0.
        /// </summary>
        public StateQuery(uint port, StateQueryCommand command)
        {
            QueryType = StateQueryType.QueryPort;
            Port = port;
            QueryCommand = command;
        }

        public StateQuery(uint port, uint device, StateQueryCommand command)
        {
            QueryType = StateQueryType.QueryDevice;
            Port = port;
            Device = device;
            QueryCommand = command;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Query (");
            sb.Append(QueryType.ToString()).Append(" - ").Append(QueryCommand.ToString()).Append("): ");
            sb.Append("Port = ").Append(Port);
            // Device appears only for device queries, e.g. "Query (QueryDevice - Info): Port = 2
            // ;Device = 5".
            if (QueryType == StateQueryType.QueryDevice)
            {
                sb.Append(" ;Device = ").Append(Device);
            }
            return sb.ToString();
        }
    }
}
