/*
 * Writes entries through three singleton loggers and checks that they keep them. The memory and
 * bindable loggers must keep them in call order, and the bindable file logger must keep them in
 * its bindable list and also write them as lines in a log file under the local application data
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using VellaRia.Logging;

namespace ZensaTra.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void MemoryAndBindableLoggersKeepEntriesInOrder()
        {
            // Fresh GUIDs make each message unique, because the singletons keep entries from other
            // tests in the same process; order is therefore checked by index, not by position.
            string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
            MemoryLogger.Instance.AddEntry(LogLevel.Info, first);
            MemoryLogger.Instance.AddEntry(new LogEntry(LogLevel.Error, second));
            var messages = MemoryLogger.Instance.Entries.Select(e => e.Message).ToList();
            Assert.True(messages.IndexOf(first) >= 0 && messages.IndexOf(first) < messages.IndexOf(second));

            BindableLogger.Instance.AddEntry(LogLevel.Warn, first);
            BindableLogger.Instance.AddEntry(LogLevel.Trace, second);
            var bound = BindableLogger.Instance.BindableLogEntries.Select(e => e.Message).ToList();
            Assert.True(bound.IndexOf(first) >= 0 && bound.IndexOf(first) < bound.IndexOf(second));
        }

        [Fact]
        public void BindableFileLoggerWritesTheLine()
        {
            string message = "file line " + Guid.NewGuid();
            BindableFileLogger.Instance.AddEntry(LogLevel.Info, message);
            Assert.Contains(BindableFileLogger.Instance.BindableLogEntries, e => e.Message == message);

            string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VellaRia-Systems GmbH", "ColormanagementTool");
            // Several files can match the pattern, so the one holding this message is picked by
            // its content.
            string logFile = Directory.GetFiles(logDir, "ColorManagement-*.log")
                .First(f => File.ReadAllText(f).Contains(message));
            // The written line ends with the message and carries the level name followed by a tab.
            Assert.Contains("Info\t", File.ReadAllLines(logFile).Single(l => l.EndsWith(message)));
        }
    }
}
