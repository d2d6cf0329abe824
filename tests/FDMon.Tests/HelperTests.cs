/*
 * Checks the static helpers on their own, without the main window. They cover the rules that find
 * a driver call and pick its request and process out of a split event detail, the names given to
 * pointer sizes, and the checks on the chosen files' existence and total size. GetFileSizeInMb
 * reads what the last IsValidFileSize call summed, so those two are called in that order.
 */
using System.IO;
using FDMon.Helpers;
using Xunit;

namespace FDMon.Tests
{
    public class HelperTests
    {
        [Fact]
        public void DriverRules_MatchTheDriverFunctionExactlyAndPickTheRequestAndTheProcess()
        {
            Assert.True(EventStatsHelper.IsDriverCall("CDriverHandler::ProcessDriverMessage"));
            // Case matters: the same function name in lower case is not a driver call.
            Assert.False(EventStatsHelper.IsDriverCall("cdriverhandler::processdrivermessage"));
            Assert.True(EventStatsHelper.IsCallingAProcess(@"[C:\Windows\explorer.exe]"));
            var parts = new[] { "Process", "explorer.exe", "sent", "REQUEST_OPEN", "REQUEST_CLOSE" };
            // The request is the first part after "sent", so REQUEST_CLOSE is passed over. The
            // process name is the part after "Process".
            Assert.Equal("REQUEST_OPEN", EventStatsHelper.GetDriverMessage(parts));
            Assert.Equal("explorer.exe", EventStatsHelper.GetProcessName(parts));
            // With nothing after "sent" there is no request, and the result is null rather than an
            // exception.
            Assert.Null(EventStatsHelper.GetDriverMessage(new[] { "Process", "sent" }));
        }

        [Fact]
        public void GetCpuArchitecture_NamesFourAndEightBytePointers()
        {
            Assert.Equal("x32", OsHelpers.GetCpuArchitecture(4));
            Assert.Equal("x64", OsHelpers.GetCpuArchitecture(8));
            // Any size other than 4 or 8 is named by its byte count.
            Assert.Equal("Pointer: 2", OsHelpers.GetCpuArchitecture(2));
        }

        [Fact]
        public void FileSelection_RejectsMissingFilesAndMoreThanTwoGibibytes()
        {
            var small = TestData.Path("a.etl");
            var large = Path.GetTempFileName();
            try
            {
                Assert.False(FileSelectionHelper.IsValidFile(new[] { small, small + ".missing" }));
                Assert.True(FileSelectionHelper.IsValidFile(new[] { small }));

                // The same file given twice counts twice, so the total in MB is twice the file's
                // length divided by 1024 twice.
                Assert.True(FileSelectionHelper.IsValidFileSize(new[] { small, small }));
                Assert.Equal(2 * new FileInfo(small).Length / 1024.0 / 1024.0, FileSelectionHelper.GetFileSizeInMb());

                using (var stream = File.OpenWrite(large))
                {
                    // 2147483648 bytes is exactly 2 GiB, so this file is one byte over the limit
                    // and must be refused.
                    stream.SetLength(2147483648L + 1);
                }

                Assert.False(FileSelectionHelper.IsValidFileSize(new[] { large }));
            }
            finally
            {
                // Removes the large file even when an assertion fails.
                File.Delete(large);
            }
        }
    }
}
