/*
 * Plain record of one trace event as filled by EventStatsHelper.GetEventData, with a string level
 * code and a CallerLine that this copy leaves unset.
 */
using System;

namespace FDMon.Parsing
{
    public class EventData
    {
        public double TimeStampRelativeMSec { get; set; }

        public string Detail { get; set; }

        public string Function { get; set; }

        public int Tid { get; set; }

        public int LineNumber { get; set; }

        public int CallerLine { get; set; }

        public DateTime TimeStamp { get; set; }

        public string Level { get; set; }
    }
}
