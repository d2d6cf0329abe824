/*
 * Formats OS details for display; GetWindowsBuild returns its input unchanged.
 */
namespace FDMon.Helpers
{
    public static class OsHelpers
    {
        public static string GetWindowsBuild(string build)
        {
            return build;
        }

        public static string GetCpuArchitecture(int pointerSize)
        {
            // A pointer size of 4 gives x32, 8 gives x64, and any other size such as 16 gives
            // Pointer: 16.
            switch (pointerSize)
            {
                case 4:
                    return "x32";
                case 8:
                    return "x64";
                default:
                    return "Pointer: " + pointerSize;
            }
        }
    }
}
