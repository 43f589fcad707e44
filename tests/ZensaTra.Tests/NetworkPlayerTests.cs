/*
 * Tests the player's file handling: building and saving playlists of stream files, the playtime
 * cache and its XML file, schedule entries saved and reloaded with the player's loader, and the
 * numbered DMX library scan. Each test works in its own random folder under the temp path, created
 * by the constructor and deleted with all its content by Dispose. Stream files come from
 * StreamingFileTests.WriteStream, and the playtime expected for each one is the last time written
 * into it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using NetworkPlayer;
using NetworkPlayer.dmx;
using NetworkPlayer.schedule;
using Xunit;
using ZensaTra.Scheduler;

namespace ZensaTra.Tests
{
    public class NetworkPlayerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public NetworkPlayerTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Writes a stream into the test folder and returns its full path.
        /// </summary>
        private string Stream(string name, params uint[] times) => StreamingFileTests.WriteStream(Path.Combine(_dir, name), 0, times);

        [Fact]
        public void PlaylistAddsStreamsAndSavesThem()
        {
            string a = Stream("a.ellator", 0, 40, 80), b = Stream("b.ellator", 0, 1000), empty = Stream("empty.ellator");
            string text = Path.Combine(_dir, "readme.ellator");
            File.WriteAllText(text, "no stream");

            var playlist = new Playlist(new PlaytimeCache());
            // The empty stream and the text file with a stream extension are left out; the others
            // keep the order given, and each playtime is the last time written, 80 and 1000.
            playlist.AddFiles(new[] { a, empty, b, text });
            Assert.Equal(new[] { "a.ellator", "b.ellator" }, playlist.Select(e => e.FileName));
            Assert.Equal(new uint[] { 80, 1000 }, playlist.Select(e => e.Playtime));

            // read back as PlayerModel.Load reads a playlist
            string saved = Path.Combine(_dir, "list.s3l");
            // The saved list keeps full paths in File attributes, while the entries show only
            // names.
            playlist.SaveAsXml(saved);
            XPathNavigator nav = new XPathDocument(saved).CreateNavigator();
            Assert.Equal("List", nav.SelectSingleNode("/Playlist").GetAttribute("Type", ""));
            Assert.Equal(new[] { a, b }, nav.Select("/Playlist/Entry").Cast<XPathNavigator>().Select(n => n.GetAttribute("File", "")));
        }

        [Fact]
        public void PlaytimeCacheUsesItsFileAndMeasuresChangedFiles()
        {
            string a = Stream("a.ellator", 0, 500);
            var first = new PlaytimeCache();
            Assert.Equal(500u, first.GetPlaytime(a));
            // Saving writes PlaytimeCache.xml, which the test then expects in the folder of the
            // measured stream.
            first.SaveCaches();

            // a cache that reads the saved file takes its time from there, not from the stream
            string cacheFile = Path.Combine(_dir, "PlaytimeCache.xml");
            File.WriteAllText(cacheFile, File.ReadAllText(cacheFile).Replace("Playtime=\"500\"", "Playtime=\"777\""));
            Assert.Equal(777u, new PlaytimeCache().GetPlaytime(a));

            // Rewriting the stream and moving its write time a minute ahead makes the cached 777
            // stale, so a fresh cache measures the new last time, 900.
            Stream("a.ellator", 0, 500, 900);
            File.SetLastWriteTime(a, DateTime.Now.AddMinutes(1));
            Assert.Equal(900u, new PlaytimeCache().GetPlaytime(a));
            // A file that does not exist gives a playtime of 0 rather than an exception.
            Assert.Equal(0u, first.GetPlaytime(Path.Combine(_dir, "missing.ellator")));
        }

        [Fact]
        public void ScheduleEntriesSaveAndLoadWithThePlayersLoader()
        {
            var block = new TimeBlock("Background", new DailyRecurrentTime(1, new DateTime(2011, 1, 1), new DateTime(2199, 12, 31), TimeSpan.FromHours(4), TimeSpan.FromHours(4)));
            ITimeBlockEntry filler = new ELLATORTimeBlockEntry(Path.Combine(_dir, "blackbg.ellator"), 65) { IsFiller = true };
            // The filler's play length is set apart from its original 65, and the asserts below
            // check that both come back separately.
            filler.PlayLength = 10000;
            block.Entries.Add(filler);
            block.Entries.Add(new ELLATORTimeBlockEntry(Path.Combine(_dir, "show.ellator"), 30000));
            string file = Path.Combine(_dir, "schedule.s3l");
            TimeBlockIO.SaveTimeBlockList(file, new[] { block });

            // the loader delegate of PlayerModel.Load
            var loaded = TimeBlockIO.LoadTimeBlockList(file, reader => reader.LocalName == "ELLATOREntry" ? ELLATORTimeBlockEntry.LoadFromXml(reader) : null).Single();
            Assert.Equal(new[] { 10000u, 30000u }, loaded.Entries.Select(e => e.PlayLength));
            Assert.Equal(new[] { 65u, 30000u }, loaded.Entries.Select(e => e.OriginalPlayLength));
            Assert.Equal(new[] { true, false }, loaded.Entries.Select(e => e.IsFiller));
            Assert.EndsWith("show.ellator", loaded.Entries[1].FileName);
        }

        [Fact]
        public void TheSchedulesFillerIsFoundBesideTheProgramWhateverTheCommandLine()
        {
            // started as "mono testhost.exe ...": a command line with no quotes
            Assert.Equal(65u, new PlaytimeCache().GetPlaytime(NetworkPlayerConstants.FILLER_PATH));
        }

        [Fact]
        public void DmxLibraryFindsNumberedFoldersAndFiles()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "001 intro"));
            Directory.CreateDirectory(Path.Combine(_dir, "200 finale"));
            Directory.CreateDirectory(Path.Combine(_dir, "misc"));
            // Folder and file names begin with numbers, which GetEntry uses as its two keys; the
            // misc folder has no number and gives no entry, and neither does the text file.
            string intro = StreamingFileTests.WriteStream(Path.Combine(_dir, "001 intro", "002 a.ellator"), 0, 0, 250);
            StreamingFileTests.WriteStream(Path.Combine(_dir, "200 finale", "255 b.ellator"), 0, 0, 10);
            // a second folder numbered 200 holds file 255 again: one entry
            Directory.CreateDirectory(Path.Combine(_dir, "200 encore"));
            StreamingFileTests.WriteStream(Path.Combine(_dir, "200 encore", "255 c.ellator"), 0, 0, 10);
            StreamingFileTests.WriteStream(Path.Combine(_dir, "misc", "003 c.ellator"), 0, 0, 10);
            File.WriteAllText(Path.Combine(_dir, "001 intro", "004 notes.txt"), "");

            var library = new DMXLibrary(new PlaytimeCache());
            var progress = new ConcurrentQueue<int>();
            var finished = new ManualResetEventSlim();
            // RefreshAsync returns before the scan ends; percentages arrive through the progress
            // callback, and the last delegate signals the end, which the test waits on for up to 5
            // s.
            library.RefreshAsync(_dir, (percentage, file) => progress.Enqueue(percentage), finished.Set);
            Assert.True(finished.Wait(5000));

            DMXLibraryEntry entry = library.GetEntry(1, 2);
            Assert.Equal(intro, entry.FilePath);
            Assert.Equal(250u, entry.Playtime);
            Assert.NotNull(library.GetEntry(200, 255));
            Assert.Equal(2, library.EntryCount);
            Assert.DoesNotContain(null, library.GetFiles());
            // Three progress reports are expected for this tree, each a percentage from 0 to 100.
            Assert.Equal(3, progress.Count);
            Assert.All(progress, p => Assert.InRange(p, 0, 100));
        }
    }
}
