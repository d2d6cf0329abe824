/*
 * Row pairing a call count with a decimal percentage for a function, thread and level.
 */
namespace FDMon.ViewModels
{
    public class NoisiestTraceLinesViewModel : ICallsViewModel
    {
        public int TimesCalled { get; set; }
        public decimal Percentage { get; set; }
        public string Function { get; set; }
        public int ThreadId { get; set; }
        public string Level { get; set; }
    }
}
