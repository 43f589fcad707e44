/*
 * Reads pixel patches from an .s3p XML file: listing each output patch's name, size and frame
 * rate, matching a patch by name and size, loading its pixels, and writing one patch back to XML
 * and reading it again. The sample patch and its file writer are internal so that other test
 * classes can use them.
 */
using System.IO;
using System.Text;
using System.Xml;
using Xunit;
using ZensaTra.Patch;

namespace ZensaTra.Tests
{
    public class PatchTests
    {
        /// <summary>
        /// Front is 2×2, with its pixels listed out of order and with four LED types; Side has a
        /// resolution but no pixels.
        /// </summary>
        internal const string PATCH_XML =
            "<PixelPatch><OutputPatches>" +
            "<OutputPatch><PatchName>Front</PatchName><Resolution x=\"2\" y=\"2\" /><MaximumFramerate>25</MaximumFramerate>" +
            "<Pixel x=\"1\" y=\"0\" universe=\"1\" channel=\"1\" LEDType=\"RGB\" />" +
            "<Pixel x=\"0\" y=\"0\" universe=\"0\" channel=\"4\" LEDType=\"BGR\" />" +
            "<Pixel x=\"0\" y=\"1\" universe=\"0\" channel=\"1\" LEDType=\"RGBW\" />" +
            "<Pixel x=\"1\" y=\"1\" universe=\"1\" channel=\"4\" LEDType=\"RED\" />" +
            "</OutputPatch>" +
            "<OutputPatch><PatchName>Side</PatchName><Resolution x=\"8\" y=\"1\" /></OutputPatch>" +
            "</OutputPatches></PixelPatch>";

        internal static string WritePatchFile()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".s3p");
            File.WriteAllText(file, PATCH_XML);
            return file;
        }

        [Fact]
        public void PatchFileListsAndLoadsSortedPatch()
        {
            string file = WritePatchFile();
            try
            {
                OutputPatchInfo[] infos = PatchFile.GetAllPatchInformation(file);
                Assert.Equal(2, infos.Length);
                Assert.Equal("Front", infos[0].Name);
                Assert.Equal(25, infos[0].MaximumFramerate);
                Assert.Equal(8, infos[1].Width);
                Assert.True(PatchFile.ContainsPatch(file, "Side", 8, 1));
                Assert.False(PatchFile.ContainsPatch(file, "Side", 8, 2));

                OutputPatch patch = PatchFile.GetPatch(file, "Front", 2, 2);
                // Pixels come back sorted by universe and then by channel, not in file order.
                Assert.Equal(new[] { (0, 1), (0, 4), (1, 1), (1, 4) },
                    patch.Pixels.ConvertAll(p => (p.Universe, p.Channel)));
                // The index is the universe and the value is its highest used channel. Universe 0
                // has RGBW at 1 (to 4) and BGR at 4 (to 6), so 6; universe 1 has RGB at 1 (to 3)
                // and RED at 4 (only 4), so 4.
                int[] last = patch.GetLastChannels();
                Assert.Equal(6, last[0]);
                Assert.Equal(4, last[1]);
                // An unknown name yields an empty patch, while a missing file yields null.
                Assert.Empty(PatchFile.GetPatch(file, "Missing", 1, 1).Pixels);
                Assert.Null(PatchFile.GetAllPatchInformation(file + ".none"));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void OutputPatchXmlRoundTrip()
        {
            string file = WritePatchFile();
            OutputPatch patch;
            try { patch = PatchFile.GetPatch(file, "Front", 2, 2); }
            finally { File.Delete(file); }

            var sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb)) patch.WriteToXml(writer);
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            OutputPatch back = OutputPatch.LoadFromXml(doc.DocumentElement);

            Assert.Equal("Front", back.Name);
            Assert.Equal(4, back.Pixels.Count);
            // After sorting, index 1 is the BGR pixel at universe 0, channel 4.
            Assert.Equal(LEDType.BGR, back.Pixels[1].Type);
            Assert.Equal(patch.GetLastChannels(), back.GetLastChannels());
            Assert.Null(OutputPatch.LoadFromXml(doc.CreateElement("Other")));
        }
    }
}
