using System;
using System.IO;
using System.Text;

namespace ZensaTra.StreamingFile
{
    /// <summary>
    /// Writes a stream file (.ellator). Layout, all numbers little-endian:
    /// <code>
    /// header   4 bytes  magic "ELST"
    ///          2 bytes  format version (1)
    ///          4 bytes  length n of the meta XML
    ///          n bytes  meta XML, UTF-8: &lt;StreamingFileMeta GeneratorName=".." GeneratorVersion=".."&gt;
    ///                   with the generator's data document as its only child element
    /// packets, until the end of the file, in the order written (time never decreases):
    ///          4 bytes  time in ms from the start; packets of one time form one frame
    ///          2 bytes  universe (0xFFFF: every node)
    ///          2 bytes  length m of the data
    ///          m bytes  the start code 0, then the channels
    /// </code>
    /// </summary>
    public class StreamingFileWriter
    {
        internal static readonly byte[] MAGIC = Encoding.ASCII.GetBytes("ELST");
        internal const ushort FORMAT_VERSION = 1;

        private BinaryWriter _writer;

        public StreamingFileWriter(string path, StreamingFileXmlMeta meta)
        {
            _writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
            byte[] xml = Encoding.UTF8.GetBytes(meta.ToXml());
            _writer.Write(MAGIC);
            _writer.Write(FORMAT_VERSION);
            _writer.Write(xml.Length);
            _writer.Write(xml);
        }

        /// <summary>
        /// Writes the channels data[start .. start+count-1] of one universe at the given time.
        /// </summary>
        public void writeDMXData(uint timeMs, ushort universe, byte[] data, int start, int count)
        {
            if (count < 0 || count > 512) throw new ArgumentOutOfRangeException(nameof(count));
            _writer.Write(timeMs);
            _writer.Write(universe);
            _writer.Write((ushort)(count + 1));
            _writer.Write((byte)0);
            _writer.Write(data, start, count);
        }

        public void Close()
        {
            _writer?.Close();
            _writer = null;
        }
    }
}
