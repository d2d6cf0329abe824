/*
 * Describes one log file: its name, size as a long, start and end times, and duration.
 */
using System;

namespace FDMon.ViewModels
{
    public class LogFileDetailsViewModel
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
