/*
 * Extends EventData with a driver request message, the calling process and an exit time.
 */
using System;

namespace FDMon.Parsing
{
    public class DriverData : EventData
    {
        public string Message { get; set; }

        public string Process { get; set; }

        public DateTime ExitTime { get; set; }
    }
}
