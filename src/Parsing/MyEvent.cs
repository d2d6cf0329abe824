/*
 * Plain mutable implementation of IMyEvent with auto-properties only and no validation.
 */
using Microsoft.Diagnostics.Tracing;
using System;

namespace FDMon.Parsing
{
    /// <summary>
    /// A new instance holds defaults: zero numbers, null strings and Source, and DateTime.MinValue
    /// for TimeStamp. GetMsFromFirstEvent and GetEventDuration would treat that default TimeStamp
    /// as a real time.
    /// </summary>
    public class MyEvent : IMyEvent
    {
        public double MsFromFirstEvent { get; set; }

        public double MsFromPreviousEvent { get; set; }

        public int LineSequence { get; set; }

        public int ThreadId { get; set; }

        public int ProcessId { get; set; }

        public int SessionId { get; set; }

        public int Line { get; set; }

        public string TaskName { get; set; }

        public string File { get; set; }

        public string Function { get; set; }

        public string ProcessName { get; set; }

        public string Detail { get; set; }

        public string OpcodeName { get; set; }

        public string Level { get; set; }

        public TraceEventID EventId { get; set; }

        public TraceEventOpcode Opcode { get; set; }

        public DateTime TimeStamp { get; set; }

        public TraceEventSource Source { get; set; }

        public double TimeStampRelativeMSec { get; set; }

        public TraceEventLevel BufferLevel { get; set; }
    }
}
