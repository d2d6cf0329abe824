/*
 * Row holding a call's detail, timestamp, thread, function and level; it implements
 * ICallsViewModel.
 */
using System;

namespace FDMon.ViewModels
{
    public class IncompleteCallsViewModel : ICallsViewModel
    {
        public string Detail { get; set; }
        public DateTime TimeStamp { get; set; }
        public int ThreadId { get; set; }
        public string Function { get; set; }
        public string Level { get; set; }
    }
}
