/*
 * Round-trip tests for the streaming file format: each test writes frames to a temporary file with
 * StreamingFileWriter, reads them back with StreamingFileReader, and checks meta data, packets,
 * enumerator behaviour and the static playtime lookup. The file is deleted in a finally block.
 * TempFile and WriteStream are internal so other test classes can reuse them, as the ticker tests
 * do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using ZensaTra.StreamingFile;

namespace ZensaTra.Tests
{
    public class StreamingFileTests
    {
        /// <summary>
        /// Gives a random file name in the temp folder so tests don't share a file; the caller must
        /// delete it.
        /// </summary>
        internal static string TempFile(string extension = ".ellator") =>
            Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);

        /// <summary>Writes a stream of frames of one universe, each frame's channels set to its index.</summary>
        internal static string WriteStream(string file, ushort universe, params uint[] times)
        {
            var writer = new StreamingFileWriter(file, new StreamingFileXmlMeta { GeneratorName = "Test", GeneratorVersion = 1 });
            // Frame i gets four bytes all equal to i, written from index 1 for 3 bytes. With no
            // times, the file holds only the meta block.
            for (int i = 0; i < times.Length; i++)
                writer.writeDMXData(times[i], universe, Enumerable.Repeat((byte)i, 4).ToArray(), 1, 3);
            // Closing completes the file; each test opens a reader only after this.
            writer.Close();
            return file;
        }

        [Fact]
        public void RoundTripKeepsMetaAndPackets()
        {
            var generatorData = new XmlDocument();
            // The nested FlowDocument element carries its own namespace, so the checks below cover
            // namespaces surviving the round trip as well as the text.
            generatorData.LoadXml("<Generator_Data><TickerSet Speed=\"3\"><FlowDocument xmlns=\"http://example.org/flow\"><Paragraph>Hi</Paragraph></FlowDocument></TickerSet></Generator_Data>");
            string file = TempFile();
            var writer = new StreamingFileWriter(file, new StreamingFileXmlMeta { GeneratorName = "QuickTicker", GeneratorVersion = 1200, GeneratorData = generatorData });
            var frames = new List<(uint time, ushort universe, byte[] channels)>
            {
                (0, 0, new byte[] { 9, 1, 2, 3 }), (0, 1, new byte[] { 9, 4, 5 }),
                (40, 0, new byte[] { 9, 6, 7, 8 }), (40, 1, new byte[] { 9, 1, 1 }),
                (80, 0, new byte[] { 9, 0, 0, 1 }), (80, 1, new byte[] { 9, 2, 2 }),
            };
            // Each frame is passed from index 1 for Length-1 bytes, skipping the leading 9. The
            // loop below expects the reader to return Data with a 0 in that first slot, followed
            // by the remaining channels.
            foreach (var f in frames) writer.writeDMXData(f.time, f.universe, f.channels, 1, f.channels.Length - 1);
            writer.Close();
            try
            {
                var reader = new StreamingFileReader(file);
                Assert.Equal("QuickTicker", reader.XMLMetaInformation.GeneratorName);
                Assert.Equal(1200, reader.XMLMetaInformation.GeneratorVersion);
                Assert.Equal(generatorData.OuterXml, reader.XMLMetaInformation.GeneratorData.OuterXml);
                Assert.Equal("http://example.org/flow", reader.XMLMetaInformation.GeneratorData.GetElementsByTagName("FlowDocument")[0].NamespaceURI);

                // Packets must come back in write order: both universes at 0, then at 40, then at
                // 80. IDReversed must equal the universe written.
                var packets = reader.Data.ToList();
                Assert.Equal(frames.Count, packets.Count);
                for (int i = 0; i < frames.Count; i++)
                {
                    Assert.Equal(frames[i].time, packets[i].TimeStamp);
                    Assert.Equal(frames[i].universe, packets[i].IDReversed);
                    Assert.Equal(new byte[] { 0 }.Concat(frames[i].channels.Skip(1)), packets[i].Data);
                }
                reader.Close();
                // Playtime is the last timestamp, 80, read from the path after the reader is
                // closed.
                Assert.Equal(80u, StreamingFileReader.GetPlaytime(file));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void EnumeratorResetsAfterEndAndAllUniverseReadsAsMaxValue()
        {
            // Universe 0xFFFF, the largest ushort, is written at times 0, 20 and 40.
            string file = WriteStream(TempFile(), 0xFFFF, 0, 20, 40);
            try
            {
                var reader = new StreamingFileReader(file);
                IEnumerator<StreamingFileDataPacket> data = reader.Data.GetEnumerator();
                // After MoveNext returns false, Current still holds the last packet at 40. That
                // packet's IDReversed reads as UInt32.MaxValue, not 0xFFFF.
                while (data.MoveNext()) { }
                Assert.Equal(40u, data.Current.TimeStamp);
                Assert.Equal(UInt32.MaxValue, data.Current.IDReversed);
                // Reset rewinds to the first packet. After Dispose, a fresh enumeration of Data
                // still yields all three packets.
                data.Reset();
                Assert.True(data.MoveNext());
                Assert.Equal(0u, data.Current.TimeStamp);
                data.Dispose();
                Assert.Equal(3, reader.Data.Count());
                reader.Close();
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void MetaOnlyAndForeignFilesHaveNoPlaytime()
        {
            // No times are passed, so the file holds only meta data and no generator data.
            string metaOnly = WriteStream(TempFile(), 0);
            string foreign = TempFile();
            File.WriteAllText(foreign, "this is not a stream");
            try
            {
                var reader = new StreamingFileReader(metaOnly);
                Assert.Null(reader.XMLMetaInformation.GeneratorData);
                Assert.Empty(reader.Data);
                reader.Close();
                // GetPlaytime returns 0 both for a file without packets and for a file that is not
                // a stream at all. For the non-stream file, the constructor throws IOException
                // instead.
                Assert.Equal(0u, StreamingFileReader.GetPlaytime(metaOnly));
                Assert.Equal(0u, StreamingFileReader.GetPlaytime(foreign));
                Assert.Throws<IOException>(() => new StreamingFileReader(foreign));
            }
            finally { File.Delete(metaOnly); File.Delete(foreign); }
        }
    }
}
