using ZensaTra.DPB;

namespace CalroFen
{
    /// <summary>
    /// The outcome of a DPB command sent through <see cref="S3NetReliableCommandConnection"/>.
    /// </summary>
    public class CommandResponse
    {
        public DPBCommand Command { get; }
        public bool Success { get; }
        /// <summary>The device's reply; null where the command failed.</summary>
        public byte[] Data { get; }

        public CommandResponse(DPBCommand command, bool success) : this(command, success, null) { }

        public CommandResponse(DPBCommand command, bool success, byte[] data)
        {
            Command = command;
            Success = success;
            Data = data;
        }
    }
}
