using System;
using System.IO;
using FDMon.Helpers;
using Microsoft.Diagnostics.Tracing;
using Xunit;

namespace FDMon.Tests
{
    public class HelperTests
    {
        private static readonly DateTime First = new DateTime(2024, 3, 1, 12, 0, 0);

        [Fact]
        public void TranslateLevel_GivesL1ForErrorsL2ForWarningsAndL4ForTheRest()
        {
            Assert.Equal("L1", EventStatsHelper.TranslateLevel(TraceEventLevel.Error));
            Assert.Equal("L2", EventStatsHelper.TranslateLevel(TraceEventLevel.Warning));
            Assert.Equal("L4", EventStatsHelper.TranslateLevel(TraceEventLevel.Critical));
        }

        [Fact]
        public void EventTimings_AreZeroForTheFirstEventAndRoundedAfterIt()
        {
            Assert.Equal(0, EventStatsHelper.GetMsFromPreviousEvent(First.AddDays(-1), First, First));
            Assert.Equal(1.2346, EventStatsHelper.GetMsFromPreviousEvent(First, First.AddTicks(12346), First));
            Assert.Equal(0, EventStatsHelper.GetMsFromFirstEvent(First, First));
            Assert.Equal(2.5, EventStatsHelper.GetMsFromFirstEvent(First.AddTicks(25004), First));
            Assert.Equal(1.5, EventStatsHelper.GetMsFromTicks(15000));
            Assert.Equal(0.0015, EventStatsHelper.GetSecondsFromTicks(15000));
        }

        [Fact]
        public void GetPercentage_RoundsToTwoPlacesAndNeedsEvents()
        {
            Assert.Equal(42.86m, EventStatsHelper.GetPercentage(3, 7));
            Assert.Throws<DivideByZeroException>(() => EventStatsHelper.GetPercentage(3, 0));
        }

        [Fact]
        public void DriverRules_MatchTheDriverFunctionExactlyAndPickTheRequestAndTheProcess()
        {
            Assert.True(EventStatsHelper.IsDriverCall("CDriverHandler::ProcessDriverMessage"));
            Assert.False(EventStatsHelper.IsDriverCall("cdriverhandler::processdrivermessage"));
            Assert.True(EventStatsHelper.IsCallingAprocess(@"[C:\Windows\explorer.exe]"));
            var parts = new[] { "Process", "explorer.exe", "sent", "REQUEST_OPEN", "REQUEST_CLOSE" };
            Assert.Equal("REQUEST_OPEN", EventStatsHelper.GetDriverMessage(parts));
            Assert.Equal("explorer.exe", EventStatsHelper.GetProcessName(parts));
            Assert.Null(EventStatsHelper.GetDriverMessage(new[] { "Process", "sent" }));
        }

        [Fact]
        public void GetCpuArchitecture_NamesFourAndEightBytePointers()
        {
            Assert.Equal("x32", OsHelpers.GetCpuArchitecture(4));
            Assert.Equal("x64", OsHelpers.GetCpuArchitecture(8));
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

                Assert.True(FileSelectionHelper.IsValidFileSize(new[] { small, small }));
                Assert.Equal(2 * new FileInfo(small).Length / 1024.0 / 1000.0, FileSelectionHelper.GetFileSizeInMb());

                using (var stream = File.OpenWrite(large))
                {
                    stream.SetLength(2147483648L + 1);
                }

                Assert.False(FileSelectionHelper.IsValidFileSize(new[] { large }));
            }
            finally
            {
                File.Delete(large);
            }
        }
    }
}
