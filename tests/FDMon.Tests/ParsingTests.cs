/*
 * Tests how RawLogController.StartParsing reads the sample trace logs. Each test calls it
 * directly, on the test thread, with a BackgroundWorker that was never started. The constructor
 * replaces the message box answer, so every caption shown during a test is recorded in `_messages`
 * and answered with OK. The tests check line order, sequence numbers, field values, relative
 * times, and the behaviour when a file is not a log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FDMon.Controllers;
using FDMon.Models;
using FDMon.Parsing;
using Microsoft.Diagnostics.Tracing;
using Xunit;

namespace FDMon.Tests
{
    /// <summary>
    /// Logs read through TraceEvent and the ETW stand-in, as the program's worker reads them.
    /// </summary>
    public class ParsingTests
    {
        /// <summary>
        /// The fixed start time of the sample logs. Expected timestamps are written as offsets from
        /// it.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        private readonly List<string> _messages = new List<string>();

        public ParsingTests()
        {
            // xUnit creates a new instance for each test, so this hook and its message list are
            // fresh for every test.
            DevExpress.XtraEditors.XtraMessageBox.Answer = (text, caption, buttons) =>
            {
                _messages.Add(caption);
                return System.Windows.Forms.DialogResult.OK;
            };
        }

        private static RawLogController Parse(BackgroundWorker worker, params string[] files)
        {
            var controller = new RawLogController(new RawLogMd(), new ReportController());
            controller.RawLogModel.FilePaths = files.Select(TestData.Path).ToArray();
            // StartParsing runs synchronously here, and the controller's model holds the result
            // when it returns.
            controller.StartParsing(worker, new DoWorkEventArgs(null));
            return controller;
        }

        private static BackgroundWorker Worker()
        {
            return new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        }

        [Fact]
        public void StartParsing_ReadsEveryLineOfBothFilesInTimeOrder()
        {
            var lines = Parse(Worker(), "a.etl", "b.etl").RawLogModel.RawLogLines;

            Assert.Equal(33, lines.Count);
            // Line sequences are renumbered 1 to 33 across both files after merging by time.
            Assert.Equal(Enumerable.Range(1, 33), lines.Select(l => l.LineSequence));
            Assert.Equal(lines.Select(l => l.TimeStamp).OrderBy(t => t), lines.Select(l => l.TimeStamp));

            var first = lines[0];
            Assert.Equal((4300, 4242, "Session::Open", @"src\session.cpp", 120, 1, "svc.exe", "enter", "Entry", "L4", EventType.Entry),
                (first.ThreadId, first.ProcessId, first.Function, first.File, first.Line, first.SessionId, first.ProcessName, first.Detail, first.OpcodeName, first.Level, first.EventId));
            Assert.Equal(Start.AddMilliseconds(1), first.TimeStamp);
            // The first line is 1 ms after the start, so its relative time is 1.0. Its distance
            // from the first event and from the previous event are both 0.
            Assert.Equal((0.0, 0.0, 1.0), (first.MsFromFirstEvent, first.MsFromPreviousEvent, first.TimeStampRelativeMSec));

            var driverInfo = lines[2];
            Assert.Equal((4400, @"Process [C:\Windows\explorer.exe] sent [REQUEST_OPEN]", "Info", EventType.Info),
                (driverInfo.ThreadId, driverInfo.Detail, driverInfo.OpcodeName, driverInfo.EventId));
            // The driver line is at 3 ms, which is 2 ms after the first line and 1 ms after the
            // line before it.
            Assert.Equal((2.0, 1.0), (driverInfo.MsFromFirstEvent, driverInfo.MsFromPreviousEvent));

            var warning = lines.Single(l => l.EventId == EventType.Warning);
            Assert.Equal(("L2", "slow disk", Start.AddMilliseconds(8)), (warning.Level, warning.Detail, warning.TimeStamp));
            var error = lines.Single(l => l.EventId == EventType.Error);
            Assert.Equal(("L1", "CCache::Lookup", "Error", Start.AddTicks(10085000)), (error.Level, error.Function, error.OpcodeName, error.TimeStamp));
            // 10085000 ticks is 1008.5 ms from the start. Taking away the first line's 1 ms gives
            // 1007.5.
            Assert.Equal(1007.5, error.MsFromFirstEvent);
        }

        [Fact]
        public void StartParsing_KeepsTheLinesWhenAFileIsNotALog()
        {
            var controller = new RawLogController(new RawLogMd(), new ReportController());
            var before = controller.RawLogModel.RawLogLines;
            controller.RawLogModel.FilePaths = new[] { TestData.Path("a.json") };

            // A file that is not a trace log must leave the existing line list untouched, as the
            // same instance, and show exactly one message.
            controller.StartParsing(Worker(), new DoWorkEventArgs(null));
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.Same(before, controller.RawLogModel.RawLogLines);
            Assert.Single(_messages);
        }
    }
}
