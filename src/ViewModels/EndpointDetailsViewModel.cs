/*
 * Holds endpoint CPU, operating system, architecture and uptime details as plain strings for
 * display, with no logic.
 */
namespace FDMon.ViewModels
{
    public class EndpointDetailsViewModel
    {
        public string CpuSpeed { get; set; }
        public string CpuCores { get; set; }
        public string OsVersion { get; set; }
        public string OsBuild { get; set; }
        public string Architecture { get; set; }
        public string Uptime { get; set; }
    }
}
