/*
 * Diagnostic row made of a time span with info and value text.
 */
using System;

namespace FDMon.ViewModels
{
    public class TraceDiagnosticViewModel
    {
        public TimeSpan Time { get; set; }
        public string Info { get; set; }
        public string Value { get; set; }
    }
}
