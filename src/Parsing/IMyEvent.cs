/*
 * Declares the event ID constants and the shape of one parsed trace event.
 */
using Microsoft.Diagnostics.Tracing;
using System;

namespace FDMon.Parsing
{
    public static class EventType
    {
        /// <summary>
        /// These values match the IDs FdParser registers: 110 and 111 for function entry and exit,
        /// and 101 to 104 for info, warning, error and critical logging.
        /// </summary>
        public const TraceEventID Entry = (TraceEventID)110;
        public const TraceEventID Exit = (TraceEventID)111;
        public const TraceEventID Critical = (TraceEventID)104;
        public const TraceEventID Info = (TraceEventID)101;
        public const TraceEventID Error = (TraceEventID)103;
        public const TraceEventID Warning = (TraceEventID)102;
    }

    /// <summary>
    /// Level is a string code, such as those TranslateLevel returns, while BufferLevel keeps the
    /// TraceEventLevel; LineSequence is what GetEventData copies into EventData.LineNumber.
    /// </summary>
    public interface IMyEvent
    {
        double MsFromFirstEvent { get; set; }

        double MsFromPreviousEvent { get; set; }

        int LineSequence { get; set; }

        int ThreadId { get; set; }

        DateTime TimeStamp { get; set; }

        double TimeStampRelativeMSec { get; set; }

        string ProcessName { get; set; }

        string Function { get; set; }

        int ProcessId { get; set; }

        string TaskName { get; set; }

        string File { get; set; }

        int Line { get; set; }

        int SessionId { get; set; }

        string Detail { get; set; }

        TraceEventSource Source { get; set; }

        string OpcodeName { get; set; }

        string Level { get; set; }

        TraceEventID EventId { get; set; }

        TraceEventOpcode Opcode { get; set; }

        TraceEventLevel BufferLevel { get; set; }
    }
}
