/*
 * Opens a stream file, checks its magic and format version, parses the meta XML into
 * XMLMetaInformation, and leaves the FileStream open so that packets are read lazily when Data is
 * enumerated. Each PacketEnumerator keeps its own file offset, starting at _dataStart.
 * ReadPacketHeader seeks the shared stream to that offset before every header, so interleaved
 * enumerations and GetPlaytime on one thread do not disturb one another. A packet whose header or
 * data runs past the end of the file ends the sequence, so a truncated file still yields its
 * complete packets. After Close, enumerating fails because the stream is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ZensaTra.StreamingFile
{
    /// <summary>
    /// Reads a stream file written by <see cref="StreamingFileWriter"/> (layout documented there).
    /// </summary>
    public class StreamingFileReader
    {
        /// <summary>
        /// Four bytes of time, two of universe and two of data length, in the order the writer
        /// emits them.
        /// </summary>
        private const int PACKET_HEADER_LENGTH = 8;

        /// <summary>
        /// Owned by this reader and released only by Close or by a failed constructor;
        /// FileShare.Read lets other readers open the same file meanwhile.
        /// </summary>
        private readonly FileStream _stream;
        /// <summary>
        /// The offset just past the magic, version, length field and meta XML, where the first
        /// packet header starts.
        /// </summary>
        private readonly long _dataStart;

        /// <summary>Read when the file is opened.</summary>
        public StreamingFileXmlMeta XMLMetaInformation { get; }

        /// <summary>The packets in the order written; the enumerator supports Reset.</summary>
        public IEnumerable<StreamingFileDataPacket> Data { get; }

        public StreamingFileReader(string path)
        {
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                BinaryReader reader = new BinaryReader(_stream);
                // A file shorter than four bytes gives a shorter array, so the comparison fails;
                // four matching bytes with nothing after them make ReadUInt16 throw
                // EndOfStreamException, which the catch below also handles.
                if (!reader.ReadBytes(4).SequenceEqual(StreamingFileWriter.MAGIC) || reader.ReadUInt16() != StreamingFileWriter.FORMAT_VERSION)
                    throw new IOException("not a stream file: " + path);
                int metaLength = reader.ReadInt32();
                // The length is checked against the bytes left, so a corrupt count cannot make
                // ReadBytes allocate a huge buffer. Example: a 100-byte file has 90 bytes left
                // after the 10 header bytes, so 95 is rejected and 90 accepted.
                if (metaLength < 0 || metaLength > _stream.Length - _stream.Position)
                    throw new IOException("broken stream file: " + path);
                // Malformed XML or a missing version attribute throws here, and the file is closed
                // before the exception leaves.
                XMLMetaInformation = StreamingFileXmlMeta.FromXml(Encoding.UTF8.GetString(reader.ReadBytes(metaLength)));
                _dataStart = _stream.Position;
                Data = new PacketList(this);
            }
            catch
            {
                // Without this, a failed open would keep the file handle until the FileStream is
                // finalized.
                _stream.Close();
                throw;
            }
        }

        public void Close()
        {
            _stream.Close();
        }

        /// <summary>
        /// The time of the last packet in ms; 0 for an empty or unreadable file.
        /// </summary>
        public static uint GetPlaytime(string path)
        {
            try
            {
                StreamingFileReader reader = new StreamingFileReader(path);
                try
                {
                    uint last = 0;
                    // Walks headers only and jumps over each data block by its length, so no
                    // packet arrays are allocated; the result is the time of the last complete
                    // packet.
                    long position = reader._dataStart;
                    while (reader.ReadPacketHeader(ref position, out uint time, out _, out int length))
                    {
                        last = time;
                        position += length;
                    }
                    return last;
                }
                finally { reader.Close(); }
            }
            catch (Exception)
            {
                // A missing, foreign or broken file reports the same 0 as a file without packets.
                return 0;
            }
        }

        private bool ReadPacketHeader(ref long position, out uint time, out ushort universe, out int length)
        {
            time = 0; universe = 0; length = 0;
            // A header that would run past the end counts as the end of the packets, not as an
            // error.
            if (position + PACKET_HEADER_LENGTH > _stream.Length) return false;
            byte[] header = new byte[PACKET_HEADER_LENGTH];
            // The stream is shared by all enumerators and GetPlaytime, so it is repositioned
            // before every header instead of relying on where the last read left it.
            _stream.Position = position;
            if (_stream.Read(header, 0, header.Length) != header.Length) return false;
            time = BitConverter.ToUInt32(header, 0);
            universe = BitConverter.ToUInt16(header, 4);
            // The two length bytes are read as an unsigned value, so length is always 0 to 65535.
            length = BitConverter.ToUInt16(header, 6);
            // A packet whose data is cut off also ends the sequence. Example: at position 50 of a
            // 60-byte file, a length of 5 needs bytes up to 63, so false is returned.
            if (position + PACKET_HEADER_LENGTH + length > _stream.Length) return false;
            // On success only the header is skipped; the caller adds length after reading or
            // skipping the data.
            position += PACKET_HEADER_LENGTH;
            return true;
        }

        private class PacketList : IEnumerable<StreamingFileDataPacket>
        {
            private readonly StreamingFileReader _reader;
            public PacketList(StreamingFileReader reader) { _reader = reader; }
            public IEnumerator<StreamingFileDataPacket> GetEnumerator() => new PacketEnumerator(_reader);
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Reads packet after packet; Reset starts again at the first, Current stays on the last
        /// packet after the end, and Dispose leaves the reader open.
        /// </summary>
        private class PacketEnumerator : IEnumerator<StreamingFileDataPacket>
        {
            private readonly StreamingFileReader _reader;
            private long _position;

            public PacketEnumerator(StreamingFileReader reader)
            {
                _reader = reader;
                _position = reader._dataStart;
            }

            public StreamingFileDataPacket Current { get; private set; }
            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                if (!_reader.ReadPacketHeader(ref _position, out uint time, out ushort universe, out int length))
                    return false;
                byte[] data = new byte[length];
                // The stream already stands right after the header, and ReadPacketHeader has
                // checked that all length bytes lie inside the file.
                _reader._stream.Read(data, 0, length);
                _position += length;
                // 0xFFFF becomes UInt32.MaxValue, the value StreamingFileDataPacket uses for every
                // node; any other universe, such as 3, is passed on unchanged.
                Current = new StreamingFileDataPacket(time, universe == 0xFFFF ? UInt32.MaxValue : universe, data);
                return true;
            }

            public void Reset()
            {
                // Only this enumerator's offset goes back, so other enumerators over the same
                // reader are unaffected.
                _position = _reader._dataStart;
                Current = null;
            }

            /// <summary>
            /// The reader and its stream stay open; only StreamingFileReader.Close releases the
            /// file.
            /// </summary>
            public void Dispose() { }
        }
    }
}
