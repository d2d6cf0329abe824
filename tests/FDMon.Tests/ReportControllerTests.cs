/*
 * Tests how ReportController.GenerateReports builds every report from lines built in memory. `Add`
 * appends lines the way RawLogController would leave them, numbered from 1 in the order they are
 * added. `Generate` appends a fixed sample after any lines a test added first, then runs the
 * reports. The tests check the noisiest lines, frequent and incomplete calls, longest calls, the
 * driver reports, and the environment values read from diagnostic text. They also cover
 * cancelling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FDMon.Controllers;
using FDMon.Helpers;
using FDMon.Parsing;
using Microsoft.Diagnostics.Tracing;
using Xunit;

namespace FDMon.Tests
{
    public class ReportControllerTests
    {
        private const string Driver = "CDriverHandler::ProcessDriverMessage";
        private const string Diagnostics = "CService::TraceDiagnosticsInformation";
        private static readonly DateTime Start = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        private readonly List<IMyEvent> _lines = new List<IMyEvent>();

        /// <summary>
        /// A line as RawLogController leaves it: sequence, time and the translated level.
        /// </summary>
        private void Add(double ms, TraceEventID id, int threadId, string function, string detail = "", TraceEventLevel level = TraceEventLevel.Verbose)
        {
            // LineSequence is one more than the count before this line is added, so a test's own
            // lines come before the sample's lines.
            _lines.Add(new MyEvent
            {
                LineSequence = _lines.Count + 1,
                TimeStamp = Start.AddMilliseconds(ms),
                EventId = id,
                ThreadId = threadId,
                Function = function,
                Detail = detail,
                Level = EventStatsHelper.TranslateLevel(level)
            });
        }

        private ReportController Generate()
        {
            Add(0, EventType.Entry, 1, "Session::Open");
            Add(1, EventType.Entry, 2, Driver);
            Add(2, EventType.Info, 2, Driver, @"Process [C:\Windows\explorer.exe] sent [REQUEST_OPEN]");
            // These Info lines use the key, queue, user setting, Windows version and uptime
            // formats that the environment report reads.
            Add(3, EventType.Info, 1, Diagnostics, @"Key [HKLM\Software\FD\LogLevel] = [5]");
            Add(4, EventType.Info, 1, Diagnostics, "Queue [Upload] has [3] jobs and is [Running]");
            Add(5, EventType.Info, 1, "CUserSettings::TraceDiagnosticsInformation", "[SyncOnStartup][True]");
            Add(6, EventType.Info, 1, Diagnostics, "Windows version [10.0.19045]");
            Add(7, EventType.Info, 1, Diagnostics, "Uptime [2 days][5 hours]");
            Add(9, EventType.Exit, 2, Driver);
            Add(10, EventType.Exit, 1, "Session::Open");
            Add(11, EventType.Entry, 1, "CSync::Run");
            // Ten pairs of calls, each lasting 1 ms, make CCache::Lookup the noisiest and the only
            // frequent call.
            for (var k = 0; k < 10; k++)
            {
                Add(20 + 2 * k, EventType.Entry, 3, "CCache::Lookup");
                Add(21 + 2 * k, EventType.Exit, 3, "CCache::Lookup");
            }

            var controller = new ReportController();
            var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // An empty file list means there are no log file details or endpoint values for the
            // environment report.
            controller.GenerateReports(_lines, new string[0], worker, new DoWorkEventArgs(null));
            return controller;
        }

        [Fact]
        public void GenerateReports_FillsEveryReport()
        {
            var reports = Generate();

            var noisiest = reports.NoisiestTraceLinesModel.NoisiestTraceLines;
            Assert.Equal(new[] { "CCache::Lookup", Diagnostics, Driver, "Session::Open" }, noisiest.Take(4).Select(n => n.Function));
            Assert.Equal(20, noisiest[0].TimesCalled);
            // Of the 31 sample lines, 20 are CCache::Lookup: 20 / 31 is 64.516 %, rounded to
            // 64.52. Six distinct functions appear in the sample.
            Assert.Equal(64.52m, noisiest[0].Percentage);
            Assert.Equal(6, noisiest.Count);

            var frequent = Assert.Single(reports.FrequentCallsModel.FrequentCalls);
            // Ten calls of 1 ms each give a total time of 10.0.
            Assert.Equal(("CCache::Lookup", 10, 10.0), (frequent.Function, frequent.TimesCalled, frequent.TotalTime));

            var open = Assert.Single(reports.IncompleteCallsModel.IncompleteCalls);
            // CSync::Run is entered and never exited. The Verbose level used by `Add` is expected
            // to show as "L4".
            Assert.Equal(("CSync::Run", 1, "L4"), (open.Function, open.ThreadId, open.Level));

            var longest = reports.LongestCallsModel.LongestCalls;
            Assert.Equal(12, longest.Count);
            Assert.Equal(("Session::Open", 0.01, 1, 1, 10), (longest[0].Function, longest[0].Duration, longest[0].ThreadId, longest[0].CallerLine, longest[0].ExitLine));
            Assert.Equal((Driver, 0.008), (longest[1].Function, longest[1].Duration));

            var driver = Assert.Single(reports.LongestDriverCallsModel.LongestDriverCalls);
            // In the driver report, the same 1 ms to 9 ms driver call shows as 8.0. The message
            // and process names come from the bracketed text of its Info line.
            Assert.Equal(("REQUEST_OPEN", "explorer.exe", 8.0, 2, 2, 9),
                (driver.DriverMessage, driver.CallingProcessName, driver.Duration, driver.ThreadId, driver.CallerLine, driver.ExitLine));
            var message = Assert.Single(reports.FrequentDriverMessagesModel.FrequentDriverMessages);
            Assert.Equal(("REQUEST_OPEN", 1, 8.0), (message.DriverMessage, message.TimesCalled, message.TotalTime));
            var process = Assert.Single(reports.FreqProcDriverCallsModel.FrequentProcessDriverCalls);
            Assert.Equal(("explorer.exe", 1, 8.0), (process.CallingProcessName, process.TimesCalled, process.TotalTime));

            var environment = reports.EnvironmentInfoModel;
            var key = Assert.Single(environment.RegKeys);
            // The key's time is the time of day of its line: 12:00 plus 3 ms.
            Assert.Equal((@"HKLM\Software\FD\LogLevel", "5", TimeSpan.FromHours(12).Add(TimeSpan.FromMilliseconds(3))), (key.Info, key.Value, key.Time));
            var queue = Assert.Single(environment.Queues);
            // The state keeps the space and brackets that follow "is" in the queue line.
            Assert.Equal(("Upload", 3, " [Running]"), (queue.Info, queue.Jobs, queue.State));
            var setting = Assert.Single(environment.UserInfo);
            Assert.Equal(("SyncOnStartup", "True"), (setting.Info, setting.Value));
            // Without a log file there are no endpoint values.
            Assert.Empty(environment.LoggingInfo);
        }

        [Fact]
        public void GenerateReports_KeepsOnlyChangedRegistryValues()
        {
            // These three lines come before the sample's key line, so their values are listed
            // first.
            Add(30, EventType.Info, 1, Diagnostics, "Key [Mode] = [A]");
            Add(31, EventType.Info, 1, Diagnostics, "Key [Mode] = [B]");
            Add(32, EventType.Info, 1, Diagnostics, "Key [Mode] = [A]");

            var keys = Generate().EnvironmentInfoModel.RegKeys;

            // The second A is kept because B comes between the two. The sample's value 5, for
            // another key, comes last.
            Assert.Equal(new[] { "A", "B", "A", "5" }, keys.Select(k => k.Value));
        }

        [Fact]
        public void GenerateReports_ReadsTheLogFileAndLeavesEmptyWhatDiagnosticsOfAnotherShapeLack()
        {
            Add(0, EventType.Info, 1, Diagnostics, "Key without brackets");
            Add(1, EventType.Info, 1, Diagnostics, "Queue stopped");
            var reports = new ReportController();

            // Only the two lines added here are reported, along with one real log file for the
            // file details and endpoint values.
            reports.GenerateReports(_lines, new[] { TestData.Path("a.etl") }, new BackgroundWorker { WorkerReportsProgress = true }, new DoWorkEventArgs(null));

            var environment = reports.EnvironmentInfoModel;
            var key = Assert.Single(environment.RegKeys);
            // Diagnostic text without the expected brackets gives entries with empty fields
            // instead of an exception.
            Assert.Equal((string.Empty, string.Empty), (key.Info, key.Value));
            var queue = Assert.Single(environment.Queues);
            Assert.Equal((string.Empty, 0, string.Empty), (queue.Info, queue.Jobs, queue.State));
            var endpoint = Assert.Single(environment.LoggingInfo);
            // Only the CPU speed is found in the sample file's diagnostics; the other endpoint
            // fields stay empty.
            Assert.Equal(("2904", string.Empty, string.Empty), (endpoint.CpuSpeed, endpoint.OsBuild, endpoint.Uptime));
            Assert.Equal(TestData.Path("a.etl"), Assert.Single(environment.LogFileDetails).Name);
        }

        [Fact]
        public void GenerateReports_IgnoresAnExitThatIsNotTheThreadsInnermostCall()
        {
            Add(30, EventType.Entry, 9, "Outer");
            Add(31, EventType.Entry, 9, "Inner");
            // Outer exits while Inner, entered later on the same thread, is still open.
            Add(32, EventType.Exit, 9, "Outer");

            var reports = Generate();

            Assert.DoesNotContain(reports.LongestCallsModel.LongestCalls, c => c.Function == "Outer");
            // That exit does not close Outer, so both calls are reported as incomplete, listed as
            // Inner then Outer.
            Assert.Equal(new[] { "Inner", "Outer" }, reports.IncompleteCallsModel.IncompleteCalls.Where(c => c.ThreadId == 9).Select(c => c.Function));
        }

        [Fact]
        public void GenerateReports_LeavesTheReportsWhenCancelled()
        {
            var reports = Generate();
            var before = reports.NoisiestTraceLinesModel.NoisiestTraceLines;
            var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            var args = new DoWorkEventArgs(null);
            // Cancellation is requested before the call, so the worker is already pending
            // cancellation when the reports start.
            worker.CancelAsync();

            reports.GenerateReports(_lines, new string[0], worker, args);

            Assert.True(args.Cancel);
            // A cancelled run sets Cancel on the arguments and leaves the previous report list in
            // place as the same instance.
            Assert.Same(before, reports.NoisiestTraceLinesModel.NoisiestTraceLines);
        }
    }
}
