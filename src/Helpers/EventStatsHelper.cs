/*
 * Stateless helpers that turn parsed trace events into statistics and display values. They copy an
 * event into an EventData record and convert tick differences to rounded milliseconds or seconds.
 * They also compute call percentages, pick driver messages and process names out of split detail
 * strings, and map TraceEventLevel to short level codes.
 */
using FDMon.Parsing;
using Microsoft.Diagnostics.Tracing;
using System;
using System.Linq;

namespace FDMon.Helpers
{
    public static class EventStatsHelper
    {
        public static bool StackHasValue(int count)
        {
            return count > 0;
        }

        /// <summary>
        /// Returns the duration in ticks (100 ns each) from the entry record to the exit event,
        /// which is negative when the exit stamp is earlier; pass it to GetMsFromTicks or
        /// GetSecondsFromTicks.
        /// </summary>
        public static long GetEventDuration(IMyEvent exitEvent, EventData enterEvent)
        {
            return exitEvent.TimeStamp.Ticks - enterEvent.TimeStamp.Ticks;
        }

        /// <summary>
        /// The event's LineSequence is copied into LineNumber, and CallerLine is left at 0.
        /// </summary>
        public static EventData GetEventData(IMyEvent e)
        {
            return new EventData
            {
                Detail = e.Detail,
                Function = e.Function,
                Tid = e.ThreadId,
                LineNumber = e.LineSequence,
                TimeStamp = e.TimeStamp,
                TimeStampRelativeMSec = e.TimeStampRelativeMSec,
                Level = e.Level
            };
        }

        /// <summary>
        /// 3 calls out of 7 events gives 42.857… rounded to 42.86; totalEvents must be nonzero, as
        /// decimal division by zero throws.
        /// </summary>
        public static decimal GetPercentage(int timesCalled, int totalEvents)
        {
            return Math.Round(((decimal) timesCalled / totalEvents) * 100, 2);
        }

        /// <summary>
        /// 12 345 ticks is 1.2345 ms; the result keeps six decimals, while the seconds variant
        /// below keeps five.
        /// </summary>
        public static double GetMsFromTicks(long ticks)
        {
            return Math.Round(TimeSpan.FromTicks(ticks).TotalMilliseconds, 6);
        }

        public static double GetSecondsFromTicks(long ticks)
        {
            return Math.Round(TimeSpan.FromTicks(ticks).TotalSeconds, 5);
        }

        public static bool IsDriverCall(string functionName)
        {
            return functionName.Equals("CDriverHandler::ProcessDriverMessage");
        }

        public static bool IsCallingAProcess(string detail)
        {
            return detail.Contains(".exe");
        }

        public static string GetDriverMessage(string[] detailComponents)
        {
            // Returns the first component beginning with REQUEST, or null when none does.
            return detailComponents.Where(x => x.StartsWith("REQUEST"))
                .FirstOrDefault();
        }

        public static string GetProcessName(string[] detailComponents)
        {
            return detailComponents.Where(x => x.Contains(".exe"))
                .FirstOrDefault();
        }

        /// <summary>
        /// The first event of the trace always reports 0; otherwise the result is the gap to prev,
        /// e.g. 1.5 ms, rounded to four decimals.
        /// </summary>
        public static double GetMsFromPreviousEvent(DateTime prev, DateTime curr, DateTime first)
        {
            return (curr == first) ? 0 : Math.Round((curr - prev).TotalMilliseconds, 4);
        }

        public static double GetMsFromFirstEvent(DateTime timeStamp, DateTime first)
        {
            return (timeStamp == first) ? 0 : Math.Round((timeStamp - first).TotalMilliseconds, 3);
        }

        public static string TranslateLevel(TraceEventLevel level)
        {
            // Error maps to L1 and Warning to L2; every other level, including unlisted values,
            // yields L4.
            switch (level)
            {
                case TraceEventLevel.Always:
                case TraceEventLevel.Critical:
                case TraceEventLevel.Informational:
                case TraceEventLevel.Verbose:
                    return "L4";
                case TraceEventLevel.Error:
                    return "L1";
                case TraceEventLevel.Warning:
                    return "L2";
                default:
                    return "L4";
            }
        }
    }
}
