/*
 * Stand-in for the Windows functions that FDMon and TraceEvent call (user32, ntdll, advapi32),
 * for Mono on Linux. Mono maps the DLL names to this library with <dllmap> (FDMon.exe.config and
 * Microsoft.Diagnostics.Tracing.TraceEvent.dll.config).
 */
#include <stdint.h>

/* user32 SetProcessDPIAware: scaling is the X server's here, so there is nothing to change. */
int32_t SetProcessDPIAware(void)
{
    return 1;
}
