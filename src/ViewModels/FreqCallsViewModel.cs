/*
 * Property bags for per-function call counts and total time, implementing ICallsViewModel; the
 * derived class adds the calling process name to the same row shape.
 */
namespace FDMon.ViewModels
{
    public class FreqCallsViewModel : ICallsViewModel
    {
        public int TimesCalled { get; set; }
        public double TotalTime { get; set; }
        public string Function { get; set; }
        public int ThreadId { get; set; }
        public string Level { get; set; }
    }

    public class FreqProcessDriverCallsViewModel : FreqCallsViewModel
    {
        public string CallingProcessName { get; set; }
    }
}
