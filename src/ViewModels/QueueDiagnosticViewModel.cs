/*
 * Adds a job count and state text to a diagnostic row.
 */
namespace FDMon.ViewModels
{
    public class QueueDiagnosticViewModel : TraceDiagnosticViewModel
    {
        public int Jobs { get; set; }
        public string State { get; set; }
    }
}
