/*
 * Writes entries through LogUtility, then reads them back from the Application event log or from a
 * trace listener. It checks message, entry type, instance ID and the trace line's layout, with a
 * fresh GUID in each text to single out this run's entry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Diagnostics;
using Xunit;

namespace Lannera.Afx.Tests
{
    // Needs MONO_EVENTLOG_TYPE=local:DIR under Mono (set by scripts/test.sh).
    public class LogUtilityTests
    {
        /// <summary>
        /// Single throws when no entry, or more than one, matches, so a missing or doubled write
        /// fails the test.
        /// </summary>
        static EventLogEntry Find(string source, string text)
        {
            return new EventLog("Application").Entries.Cast<EventLogEntry>()
                .Single(e => e.Source == source && e.Message.Contains(text));
        }

        [Fact]
        public void FormattedEntryIsWrittenToTheAfxSource()
        {
            var id = Guid.NewGuid().ToString();

            LogUtility.WriteApplicationEventLog(EventLogEntryType.Warning, 12, "job {0} done", id);

            var entry = Find(LogUtility.AfxLogSource, id);
            Assert.Equal("job " + id + " done", entry.Message);
            Assert.Equal(EventLogEntryType.Warning, entry.EntryType);
            Assert.Equal(12, entry.InstanceId);
        }

        [Fact]
        public void ExceptionWithBracesIsWrittenAsAnError()
        {
            // The braces would make a String.Format call throw, so a match shows that the
            // exception text is written as is.
            var error = new InvalidOperationException("bad {0} {x} " + Guid.NewGuid());

            LogUtility.WriteApplicationEventLog(error, 3);
            LogUtility.WriteApplicationEventLog("Lannera Tests", error);

            var entry = Find(LogUtility.AfxLogSource, error.Message);
            Assert.Equal(error.ToStringComplete(), entry.Message);
            Assert.Equal(EventLogEntryType.Error, entry.EntryType);
            Assert.Equal(3, entry.InstanceId);
            Assert.Equal(error.ToStringComplete(), Find("Lannera Tests", error.Message).Message);
        }

        [Fact]
        public void TraceLineIsStampedWithTimeAndSource()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                LogUtility.WriteTrace("Importer", "started");
                // Flushing before the listener is removed gets the line into the StringWriter.
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // The expected layout is year.month.day hour:minute:second, then source, dash and
            // message; Multiline lets ^ and $ match this one line among others.
            Assert.Matches(new Regex(@"^\d{4}\.\d\d\.\d\d \d\d:\d\d:\d\d Importer - started\r?$", RegexOptions.Multiline), writer.ToString());
        }
    }
}
