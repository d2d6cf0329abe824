/*
 * Checks a set of chosen files for two things: that all of them exist, and that their combined
 * size stays within 2 GiB. The total is kept in static state for GetFileSizeInMb, so that method
 * is only meaningful after IsValidFileSize runs.
 */
using System.IO;
using System.Linq;

namespace FDMon.Helpers
{
    public class FileSelectionHelper
    {
        private static double _fileSize;
        public static double GetFileSizeInMb()
        {
            // Binary megabytes, as the 2 GiB limit: 2 147 483 648 bytes gives 2048.
            return _fileSize / 1024.0 / 1024.0;
        }

        public static bool IsValidFileSize(string[] fileNames)
        {
            // FileInfo.Length throws for a missing file, so IsValidFile should run first.
            _fileSize = fileNames.Select(file => new FileInfo(file))
                .Aggregate(0.0, (current, info) => current + info.Length);

            return _fileSize <= 2147483648.0;
        }

        public static bool IsValidFile(string[] fileNames)
        {
            return fileNames.All(File.Exists);
        }
    }
}
