/*
 * Minimal view-model contract for one call row: function, thread ID and level.
 */
namespace FDMon.ViewModels
{
    public interface ICallsViewModel
    {
        string Function { get; set; }
        int ThreadId { get; set; }
        string Level { get; set; }
    }
}
