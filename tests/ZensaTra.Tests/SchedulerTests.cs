/*
 * Tests the scheduler: when daily, weekly, monthly, yearly and one-shot timings next start and
 * end, saving a schedule to XML and loading it back, the day plan where a block of higher priority
 * cuts into a lower one, the playlist made for one playing period, and a live run that raises a
 * hard start. Blocks are filled with the local Entry type, which writes and reads its own XML
 * element, and dates are counted from the fixed DAY.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;
using ZensaTra.Scheduler;
using ZensaTra.Scheduler.helper;

namespace ZensaTra.Tests
{
    public class SchedulerTests
    {
        /// <summary>An entry as a program declares one; the loader delegate is the caller's.</summary>
        private class Entry : ITimeBlockEntry
        {
            public string FileName { get; set; }
            public uint PlayLength { get; set; }
            public uint OriginalPlayLength { get; set; }
            public bool IsFiller { get; set; }

            public Entry(string name, uint length, bool filler = false)
            {
                FileName = name;
                PlayLength = OriginalPlayLength = length;
                IsFiller = filler;
            }

            public void WriteXml(XmlTextWriter writer)
            {
                writer.WriteStartElement("TestEntry");
                writer.WriteAttributeString("FileName", FileName);
                writer.WriteAttributeString("PlayLength", XmlConvert.ToString(PlayLength));
                writer.WriteAttributeString("IsFiller", XmlConvert.ToString(IsFiller));
                writer.WriteEndElement();
            }

            /// <summary>
            /// Reads the three attributes that WriteXml writes from the element the reader stands
            /// on; the original length is not saved, so it comes back equal to the play length.
            /// </summary>
            public static ITimeBlockEntry Load(XmlTextReader reader) =>
                new Entry(reader.GetAttribute("FileName"), XmlConvert.ToUInt32(reader.GetAttribute("PlayLength")), XmlConvert.ToBoolean(reader.GetAttribute("IsFiller")));
        }

        private static readonly DateTime DAY = new DateTime(2026, 12, 9); // a Wednesday
        private static TimeSpan H(double hours) => TimeSpan.FromHours(hours);

        [Fact]
        public void NextStartAndEndOfEachTiming()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // A German culture is set for the test and restored in finally, so the results must
            // not depend on the machine's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var daily = new DailyRecurrentTime(1, DAY.AddDays(-10), DAY.AddDays(10), H(8), H(10));
                // At 9:00, inside today's 8 to 10 window, the next start is tomorrow at 8, while
                // the next end is today at 10.
                Assert.Equal(DAY.AddDays(1) + H(8), daily.NextStart(DAY + H(9)));
                Assert.Equal(DAY + H(10), daily.NextEnd(DAY + H(9)));

                // An end before the start runs over midnight: from noon the block starts at 22:00,
                // and from 23:00 it ends at 2:00 the next day.
                var night = new DailyRecurrentTime(1, DAY.AddDays(-10), DAY.AddDays(10), H(22), H(2));
                Assert.Equal(DAY + H(22), night.NextStart(DAY + H(12)));
                Assert.Equal(DAY.AddDays(1) + H(2), night.NextEnd(DAY + H(23)));

                var weekly = new WeeklyRecurrentTime(1, WeeklyRecurrentTime.CreateFlags(DayOfWeek.Monday, DayOfWeek.Friday), DAY.AddDays(-30), DAY.AddDays(30), H(18), H(20));
                // With Monday and Friday only, from Wednesday the 9th the next start is Friday the
                // 11th; from inside Friday's window it is Monday the 14th, while the end is still
                // Friday at 20:00.
                Assert.Equal(new DateTime(2026, 12, 11) + H(18), weekly.NextStart(DAY));
                Assert.Equal(new DateTime(2026, 12, 14) + H(18), weekly.NextStart(new DateTime(2026, 12, 11, 19, 0, 0)));
                Assert.Equal(new DateTime(2026, 12, 11) + H(20), weekly.NextEnd(new DateTime(2026, 12, 11, 19, 0, 0)));

                var secondTuesday = new MonthlyRecurrentTime(1, DayOfWeek.Tuesday, 2, new DateTime(2026, 1, 1), new DateTime(2027, 12, 31), H(12), H(13));
                // The second Tuesday of December 2026 is the 8th, before DAY, so the next start is
                // the second Tuesday of January 2027, the 12th.
                Assert.Equal(new DateTime(2027, 1, 12) + H(12), secondTuesday.NextStart(DAY));
                var lastFriday = new MonthlyRecurrentTime(1, DayOfWeek.Friday, 5, new DateTime(2026, 1, 1), new DateTime(2027, 12, 31), H(12), H(13));
                // December 2026 has only four Fridays, 4, 11, 18 and 25, so number 5 falls back to
                // the last one, the 25th.
                Assert.Equal(new DateTime(2026, 12, 25) + H(12), lastFriday.NextStart(DAY));
                Assert.Equal(new DateTime(2026, 12, 25) + H(13), lastFriday.NextEnd(DAY));

                var yearly = new YearlyRecurrentTime(1, 3, 15, new DateTime(2020, 1, 1), new DateTime(2030, 1, 1), H(9), H(17));
                // March 15 of this year has passed, so the next start is in 2027.
                Assert.Equal(new DateTime(2027, 3, 15) + H(9), yearly.NextStart(DAY));

                var past = new OneShotTime(DAY.AddDays(-2), H(8), H(9));
                // A one-shot time in the past and a series whose end date has passed both answer
                // DateTime.MinValue.
                Assert.Equal(DateTime.MinValue, past.NextStart(DAY));
                Assert.Equal(DateTime.MinValue, past.NextEnd(DAY));
                var seriesOver = new DailyRecurrentTime(1, DAY.AddDays(-10), DAY.AddDays(-5), H(8), H(10));
                Assert.Equal(DateTime.MinValue, seriesOver.NextStart(DAY));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ScheduleSaveThenLoadKeepsBlocksAndEntries()
        {
            var scheduler = new Scheduler.Scheduler();
            var first = new TimeBlock("Morning", new DailyRecurrentTime(2, DAY, DAY.AddDays(30), H(6), H(11))) { Priority = 3, IsRandom = true };
            first.Entries.Add(new Entry("a.ellator", 1000));
            first.Entries.Add(new Entry("b.ellator", 2500, true));
            // The Saturday number 5 and a window from 20:00 to 1:00 check that a monthly timing
            // comes back as the same type with the same end.
            var second = new TimeBlock("Show", new MonthlyRecurrentTime(1, DayOfWeek.Saturday, 5, DAY, DAY.AddDays(90), H(20), H(1))) { Priority = 5 };
            second.Entries.Add(new Entry("show.ellator", 60000));
            scheduler.TimeBlocks.Add(first);
            scheduler.TimeBlocks.Add(second);

            string file = Path.GetTempFileName();
            try
            {
                scheduler.SaveList(file);
                var loaded = new Scheduler.Scheduler();
                // LoadList takes the loader delegate, here Entry.Load, to rebuild each entry from
                // its element.
                loaded.LoadList(file, Entry.Load);

                Assert.Equal(new[] { "Morning", "Show" }, loaded.TimeBlocks.Select(tb => tb.Name));
                Assert.Equal(new[] { 3, 5 }, loaded.TimeBlocks.Select(tb => tb.Priority));
                Assert.Equal(new[] { true, false }, loaded.TimeBlocks.Select(tb => tb.IsRandom));
                Assert.Equal(first.Timing.NextStart(DAY), loaded.TimeBlocks[0].Timing.NextStart(DAY));
                Assert.Equal(second.Timing.NextEnd(DAY), loaded.TimeBlocks[1].Timing.NextEnd(DAY));
                Assert.IsType<MonthlyRecurrentTime>(loaded.TimeBlocks[1].Timing);
                Assert.Equal(new[] { "a.ellator", "b.ellator" }, loaded.TimeBlocks[0].Entries.Select(e => e.FileName));
                Assert.Equal(new uint[] { 1000, 2500 }, loaded.TimeBlocks[0].Entries.Select(e => e.PlayLength));
                Assert.True(loaded.TimeBlocks[0].Entries[1].IsFiller);

                // a block saved without a time takes nothing from the elements after its Timing
                var doc = new XmlDocument();
                doc.Load(file);
                doc.GetElementsByTagName("Timing")[0].RemoveAll();
                doc.Save(file);
                var untimed = new Scheduler.Scheduler();
                untimed.LoadList(file, Entry.Load);
                Assert.Null(untimed.TimeBlocks[0].Timing);
                Assert.Equal(2, untimed.TimeBlocks[0].Entries.Count);
            }
            finally { File.Delete(file); }
        }

        private static TimeBlock Block(string name, Time time, int priority, params ITimeBlockEntry[] entries)
        {
            var tb = new TimeBlock(name, time) { Priority = priority };
            foreach (var e in entries) tb.Entries.Add(e);
            return tb;
        }

        [Fact]
        public void DayPlanSplitsAroundAHigherBlockAndIgnoresPastOneShots()
        {
            var scheduler = new Scheduler.Scheduler();
            // Background runs from 4:00 to 4:00 with priority 0, Past lies three days back with
            // the top priority 9, and Show runs on DAY from 12:00 to 14:00 with priority 5.
            scheduler.TimeBlocks.Add(Block("Background", new DailyRecurrentTime(1, DAY.AddDays(-5), DAY.AddDays(5), H(4), H(4)), 0, new Entry("black", 10000)));
            scheduler.TimeBlocks.Add(Block("Past", new OneShotTime(DAY.AddDays(-3), H(8), H(9)), 9, new Entry("old", 10000)));
            scheduler.TimeBlocks.Add(Block("Show", new OneShotTime(DAY, H(12), H(14)), 5, new Entry("show", 10000)));

            // From 10:00 on DAY, the plan cuts Background at 12:00, plays Show until 14:00 and
            // then resumes Background; Past is left out even though it has the highest priority.
            var periods = scheduler.Calculate24hPlayingPeriods(DAY + H(10)).ToList();
            int show = periods.FindIndex(p => p.TimeBlock.Name == "Show");
            Assert.Equal(DAY + H(12), periods[show].StartDate);
            Assert.Equal(DAY + H(14), periods[show].EndDate);
            Assert.Equal("Background", periods[show - 1].TimeBlock.Name);
            Assert.Equal(DAY + H(12), periods[show - 1].EndDate);
            Assert.Equal("Background", periods[show + 1].TimeBlock.Name);
            Assert.Equal(DAY + H(14), periods[show + 1].StartDate);
            Assert.DoesNotContain(periods, p => p.TimeBlock.Name == "Past");
        }

        /// <summary>
        /// Builds a one-hour one-shot block and a period starting at DAY whose end lies periodMs
        /// later, then asks that period for its playlist.
        /// </summary>
        private static List<ScheduledEntry> Playlist(bool random, uint periodMs, params ITimeBlockEntry[] entries)
        {
            var tb = Block("B", new OneShotTime(DAY, H(0), H(1)), 1, entries);
            tb.IsRandom = random;
            return new PlayingPeriod(DAY, tb) { EndDate = DAY.AddMilliseconds(periodMs) }.GeneratePlaylist();
        }

        [Fact]
        public void PeriodPlaylists()
        {
            var a = new Entry("a", 10000);
            var b = new Entry("b", 20000);
            // With 10 s and 20 s entries in 65 s, a, b, a, b fill 60 s; the next a would need 70
            // s, so the rest stays unplayed.
            var sequential = Playlist(false, 65000, a, b);
            Assert.Equal(new[] { "a", "b", "a", "b" }, sequential.Take(4).Select(e => e.Entry.FileName));
            Assert.Equal(60000, sequential.Sum(e => (long)e.PlayLength));

            var c = new Entry("c", 5000);
            var random = Playlist(true, 120000, a, b, c);
            // Random order never plays the same entry twice in a row, keeps each entry's full
            // length, starts each entry where the previous one ended, and fills more than 115 of
            // the 120 s.
            Assert.True(random.Zip(random.Skip(1), (x, y) => x.Entry != y.Entry).All(ok => ok));
            Assert.All(random, e => Assert.Equal(e.Entry.PlayLength, e.PlayLength));
            Assert.True(random.Zip(random.Skip(1), (x, y) => y.StartTime == x.StartTime.AddMilliseconds(x.PlayLength)).All(ok => ok));
            Assert.True(random.Sum(e => (long)e.PlayLength) > 115000);

            // 60 s of entries leave 5 s: three 1.5 s fillers fit, and share the 0.5 s left over
            var filler = new Entry("filler", 1500, true);
            // Six a entries use 60 s. The 5 s left hold three 1500 ms fillers with 500 ms over,
            // and 500 / 3 adds 166 ms to each in whole milliseconds, so each filler lasts 1666 ms
            // and the total is 60000 + 4998 = 64998.
            var filled = Playlist(true, 65000, a, filler);
            Assert.Equal(3, filled.Count(e => e.IsFiller));
            Assert.All(filled.Where(e => e.IsFiller), e => Assert.Equal(1666u, e.PlayLength));
            Assert.Equal(64998, filled.Sum(e => (long)e.PlayLength));
            var sequentialFilled = Playlist(false, 65000, a, filler);
            Assert.Equal(3, sequentialFilled.Count(e => e.IsFiller));
            Assert.Equal(64998, sequentialFilled.Sum(e => (long)e.PlayLength));
        }

        [Fact]
        public void RunningScheduleStartsWithFirstEntryAndFiresHardStart()
        {
            var scheduler = new Scheduler.Scheduler();
            // The block starts 1.5 s from now, so Init runs before it and the hard start falls
            // inside the 5 s wait.
            DateTime start = DateTime.Now.AddSeconds(1.5);
            var first = new Entry("first", 10000);
            scheduler.TimeBlocks.Add(Block("Soon", new OneShotTime(start.Date, start.TimeOfDay, start.TimeOfDay + H(1)), 1, first, new Entry("second", 10000)));
            var fired = new ManualResetEventSlim();
            ScheduledEntry hardStart = null;
            scheduler.HardStartEvent += (s, e) => { hardStart = e.ScheduledEntry; fired.Set(); };
            try
            {
                // Init returns the first entry of the block about to start; after the hard start,
                // GetNextEntry moves on to the second entry, and Stop in finally ends the run even
                // when an assert fails.
                Assert.Same(first, scheduler.Init());
                Assert.True(fired.Wait(5000));
                Assert.Same(first, hardStart.Entry);
                Assert.Equal("second", scheduler.GetNextEntry().Entry.FileName);
            }
            finally { scheduler.Stop(); }
        }
    }
}
