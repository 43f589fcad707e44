/*
 * Tests for the ticker. A bitmap is mapped through a two-universe output patch into frame buffers
 * and stream packets. Live text sources are turned into JSON and back, with foreign types refused.
 * The date and XPath sources are checked against the clock and against a local HTTP server. The
 * patch comes from the PatchTests patch file, and the stream uses the StreamingFileTests helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;
using ZensaTra.Patch;
using ZensaTra.StreamingFile;
using ZensaTra.Ticker;
using ZensaTra.Ticker.live;

namespace ZensaTra.Tests
{
    public class TickerTests
    {
        /// <summary>The 2x2 "Front" patch of PatchTests: BGR at 0|4, RGBW (one value) at 0|1, RGB at 1|1, RED at 1|4.</summary>
        private static OutputPatch FrontPatch()
        {
            // The return value is computed before finally deletes the file, so the patch file
            // exists only while it is read.
            string file = PatchTests.WritePatchFile();
            try { return PatchFile.GetPatch(file, "Front", 2, 2); }
            finally { File.Delete(file); }
        }

        private static Bitmap Picture()
        {
            var bmp = new Bitmap(2, 2);
            // Each pixel gets a distinct colour, so the expected bytes below show which channels
            // each pixel reached.
            bmp.SetPixel(0, 0, Color.FromArgb(10, 20, 30));
            bmp.SetPixel(1, 0, Color.FromArgb(40, 50, 60));
            bmp.SetPixel(0, 1, Color.FromArgb(100, 100, 100));
            bmp.SetPixel(1, 1, Color.FromArgb(200, 200, 200));
            return bmp;
        }

        [Fact]
        public void BitmapGoesToItsPatchedChannels()
        {
            var converter = new BitmapToStreamConverter(FrontPatch());
            // The buffer is keyed by universe, 0 and 1 here. Byte 0 of each array is left out of
            // the checks.
            Dictionary<int, byte[]> buffer = converter.CreateStreamFrameBuffer();
            converter.FillFrameBuffer(buffer, Picture());
            // Universe 0: channel 1 holds 99, and channels 4 to 6 hold 30, 20, 10, which is the
            // colour 10, 20, 30 in reversed order.
            Assert.Equal(new byte[] { 99, 30, 20, 10 }, buffer[0].Skip(1).Take(1).Concat(buffer[0].Skip(4).Take(3)));
            // Universe 1: channels 1 to 3 hold 40, 50, 60, which is pixel (1,0) in RGB order, and
            // channel 4 holds 199.
            Assert.Equal(new byte[] { 40, 50, 60, 199 }, buffer[1].Skip(1).Take(4));

            string file = StreamingFileTests.TempFile();
            try
            {
                var writer = new StreamingFileWriter(file, new StreamingFileXmlMeta { GeneratorName = "Test", GeneratorVersion = 1 });
                // Writing at time 40 gives one packet per universe, with IDs 0 and 1 in that
                // order, each stamped 40.
                converter.WriteBitmapToStream(40, Picture(), writer, false);
                writer.Close();
                var reader = new StreamingFileReader(file);
                List<StreamingFileDataPacket> packets = reader.Data.ToList();
                reader.Close();
                Assert.Equal(new uint[] { 0, 1 }, packets.Select(p => p.IDReversed));
                Assert.All(packets, p => Assert.Equal(40u, p.TimeStamp));
                // Packet data starts with 0 and then carries the same channels as the buffer.
                // Channels 2 and 3 of universe 0 stay 0.
                Assert.Equal(new byte[] { 0, 99, 0, 0, 30, 20, 10 }, packets[0].Data.Take(7));
                Assert.Equal(new byte[] { 0, 40, 50, 60, 199 }, packets[1].Data.Take(5));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void LiveSourcesSurviveJsonAndForeignTypesAreRefused()
        {
            var xpath = new XPathSource(XPathSource.RequestTypes.HTML, "http://127.0.0.1/x", "//h1", 30, 64);
            // A round trip through GetJsonString must give an equal source, including ValidFor 30
            // and FixedWidth 64.
            var back = Assert.IsType<XPathSource>(AbstractLiveSource.CreateFromJson(xpath.GetJsonString()));
            Assert.Equal(xpath, back);
            Assert.Equal(30, back.ValidFor);
            Assert.Equal(64, back.FixedWidth);

            var date = new DateTimeSource("yyyy");
            Assert.Equal("yyyy", Assert.IsType<DateTimeSource>(AbstractLiveSource.CreateFromJson(date.GetJsonString())).DateTimeFormat);

            // Types outside the live sources, whether named directly or through a $types alias,
            // give null. So does text that is not JSON. In each case the result is null, not an
            // exception.
            Assert.Null(AbstractLiveSource.CreateFromJson("{\"$type\":\"System.Text.StringBuilder, mscorlib\",\"Capacity\":4}"));
            Assert.Null(AbstractLiveSource.CreateFromJson("{\"$types\":{\"System.Text.StringBuilder, mscorlib\":\"1\"},\"$type\":\"1\"}"));
            Assert.Null(AbstractLiveSource.CreateFromJson("not json"));
            // A $types alias that names DateTimeSource itself is accepted and builds the source.
            Assert.IsType<DateTimeSource>(AbstractLiveSource.CreateFromJson(
                "{\"$types\":{\"" + typeof(DateTimeSource).AssemblyQualifiedName + "\":\"1\"},\"$type\":\"1\",\"DateTimeFormat\":\"HH\"}"));
            // A foreign type nested in a property of an accepted source still makes the whole
            // result null.
            Assert.Null(AbstractLiveSource.CreateFromJson("{\"$types\":{\"" + typeof(DateTimeSource).AssemblyQualifiedName
                + "\":\"1\"},\"$type\":\"1\",\"X\":{\"$type\":\"System.Text.StringBuilder, mscorlib\"}}"));
        }

        [Fact]
        public void DateTimeSourceFormatsNow()
        {
            Assert.Equal(DateTime.Now.ToString("yyyy-MM"), new DateTimeSource("yyyy-MM").GetText());
        }

        [Fact]
        public void XPathSourceFetchesXmlAndHtmlAndCachesTheResult()
        {
            // A random port between 18000 and 18999 makes parallel runs less likely to clash on
            // the listener prefix.
            int port = 18000 + new Random().Next(1000);
            string prefix = "http://127.0.0.1:" + port + "/";
            var pages = new Dictionary<string, string>
            {
                ["/data.xml"] = "<feed><item>one</item><item>two</item></feed>",
                ["/page.html"] = "<html><body><h1>Headline</h1><p>x</p></body></html>"
            };
            int requests = 0;
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // A background server thread answers each request from the pages table, counts it with
            // Interlocked, and picks the content type by the path's extension. Stopping the
            // listener makes GetContext throw, and the catch blocks end the thread.
            var server = new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        Interlocked.Increment(ref requests);
                        byte[] body = Encoding.UTF8.GetBytes(pages[ctx.Request.Url.AbsolutePath]);
                        ctx.Response.ContentType = ctx.Request.Url.AbsolutePath.EndsWith(".xml") ? "text/xml" : "text/html";
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true };
            server.Start();
            try
            {
                var xml = new XPathSource(XPathSource.RequestTypes.XML, prefix + "data.xml", "/feed/item", 600, 0);
                Assert.Equal("one ## two", xml.GetText());
                // A second source with the same URL and path returns the text without a new
                // request, so the cache is shared between instances. Both items come back joined
                // by " ## ".
                Assert.Equal("one ## two", new XPathSource(XPathSource.RequestTypes.XML, prefix + "data.xml", "/feed/item", 600, 0).GetText());
                Assert.Equal(1, requests);

                var html = new XPathSource(XPathSource.RequestTypes.HTML, prefix + "page.html", "//h1", 600, 0);
                // HTML mode returns the h1 text and adds exactly one request.
                Assert.Equal("Headline", html.GetText());
                Assert.Equal(2, requests);
            }
            finally
            {
                // Stopping and closing the listener also ends the server thread's loop.
                listener.Stop();
                listener.Close();
            }
        }
    }
}
