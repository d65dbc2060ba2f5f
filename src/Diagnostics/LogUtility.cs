/*
 * Writes messages and exceptions to the Windows event log and to trace listeners. Overloads
 * without a source use AfxLogSource, overloads without an event ID use 0, and every event log
 * overload ends in EventLog.WriteEntry.
 */
using System;
using System.Diagnostics;

using Lannera.Afx.ComponentModel;

namespace Lannera.Afx.Diagnostics
{
    public static class LogUtility
    {
        public const string AfxLogSource = "lannera AFX";

        public static void WriteApplicationEventLog(Exception e)
        {
            WriteApplicationEventLog(e, 0);
        }

        public static void WriteApplicationEventLog(Exception e, int eventID)
        {
            // The exception text is passed as the argument to "{0}", so braces inside it are not
            // read as format placeholders.
            WriteApplicationEventLog(EventLogEntryType.Error, eventID, "{0}", e.ToStringComplete());
        }

        public static void WriteApplicationEventLog(EventLogEntryType entryType, int eventID, string format, params object[] args)
        {
            EventLog.WriteEntry(AfxLogSource, string.Format(format, args), entryType, eventID);
        }

        public static void WriteApplicationEventLog(string logSource, Exception e)
        {
            WriteApplicationEventLog(logSource, e, 0);
        }

        public static void WriteApplicationEventLog(string logSource, Exception e, int eventID)
        {
            EventLog.WriteEntry(logSource, e.ToStringComplete(), EventLogEntryType.Error, eventID);
        }

        public static void WriteApplicationEventLog(string logSource, EventLogEntryType entryType, string format, params object[] args)
        {
            WriteApplicationEventLog(logSource, entryType, 0, format, args);
        }

        public static void WriteApplicationEventLog(string logSource, EventLogEntryType entryType, int eventID, string format, params object[] args)
        {
            EventLog.WriteEntry(logSource, string.Format(format, args), entryType, eventID);
        }

        public static void WriteTrace(string source, string message)
        {
            // Each line starts with the local time as year.month.day hour:minute:second, then the
            // source, a dash and the message.
            Trace.WriteLine(string.Format("{0} {1} - {2}", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"), source, message));
        }
    }
}
