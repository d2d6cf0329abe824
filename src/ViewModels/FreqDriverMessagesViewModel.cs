/*
 * Extends the frequent-call row with the driver message text.
 */
namespace FDMon.ViewModels
{
    public class FreqDriverMessagesViewModel : FreqCallsViewModel
    {
        public string DriverMessage { get; set; }
    }
}
