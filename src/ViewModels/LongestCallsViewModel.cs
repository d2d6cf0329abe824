/*
 * Row for a timed call with caller and exit line numbers, a duration as a double, and both
 * absolute and relative timestamps; the driver variant adds the calling process name and the
 * driver message.
 */
using System;

namespace FDMon.ViewModels
{
    public class LongestCallsViewModel: ICallsViewModel
    {
        public DateTime TimeStamp { get; set; }
        public double TimeStampRelativeMSec { get; set; }
        public int CallerLine { get; set; }
        public double Duration { get; set; }
        public string Detail { get; set; }
        public int ExitLine { get; set; }
        public string Level { get; set; }
        public int ThreadId { get; set; }
        public string Function { get; set; }
    }

    public class LongestDriverCallsViewModel : LongestCallsViewModel
    {
        public string CallingProcessName { get; set; }
        public string DriverMessage { get; set; }
    }
}
