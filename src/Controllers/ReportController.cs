/*
 * Turns a list of parsed trace events into summary tables: call counts with total time, the
 * longest calls, calls left open, the busiest trace lines, driver calls grouped by message and by
 * calling process, and environment details. GenerateReports walks the events once on a
 * BackgroundWorker and updates private dictionaries, lists and per-thread stacks as it goes. Enter
 * events push onto the thread's stack, and exit or critical events pop it when the function name
 * on top matches. After a completed walk the Set methods turn those collections into view models
 * on the public model properties, and a forced garbage collection follows. Each run starts by
 * emptying the working collections, so they only hold data from one run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime;
using Microsoft.Diagnostics.Tracing;
using FDMon.Helpers;
using FDMon.Models;
using FDMon.Parsing;
using FDMon.ViewModels;
using FDMon.Properties;

namespace FDMon.Controllers
{
    /// <summary>
    /// Holds working state between calls; GenerateReports fills the private collections and the Set
    /// methods read them, so those methods only make sense after the walk.
    /// </summary>
    public class ReportController
    {
        /// <summary>
        /// Maps a function name to (number of Entry events, sum of durations of matched exits). The
        /// count comes only from enters and the time only from exits. For example, a function
        /// entered 12 times with 10 matched exits shows 12 calls and the time of those 10.
        /// </summary>
        private IDictionary<string, Tuple<int, long>> FrequentCalls { get; }
        /// <summary>
        /// Holds one pair per matched exit: the duration from GetEventDuration and the exit's
        /// EventData, whose CallerLine is set to the line of the matching enter. SetLongestCalls
        /// keeps the 50 largest.
        /// </summary>
        private IList<Tuple<long, EventData>> LongestCalls { get; }
        /// <summary>
        /// Holds one row per matched exit of a driver call whose DriverData has a non-null Process.
        /// All three driver reports are built from it.
        /// </summary>
        private IList<LongestDriverCallsViewModel> LongestDriverCalls { get; }
        /// <summary>
        /// Maps a function name to how many Entry, Exit, Critical, Info, Error and Warning events
        /// carried it. Events with other ids are not counted here, yet EventCount includes them.
        /// </summary>
        private IDictionary<string, int> NoisiestTraceLines { get; }
        /// <summary>
        /// Holds the open calls for each thread id; the top of each stack is the latest enter not
        /// yet matched by an exit. Driver calls are pushed as DriverData so that later Info lines
        /// can attach a message and a process. Whatever is left after the walk becomes the
        /// incomplete-calls report.
        /// </summary>
        private IDictionary<int, Stack<EventData>> IncompleteCalls { get; }
        /// <summary>
        /// Holds Info events whose function name contains TraceDiagnosticsInformation, copied with
        /// their detail, time and line. SetEnvironmentReport parses them.
        /// </summary>
        private IList<EventData> TraceDiagnostics { get; }
        /// <summary>
        /// Counts every event passed in and serves as the denominator for the noisiest-lines
        /// percentage.
        /// </summary>
        private int EventCount { get; set; }
        /// <summary>
        /// Holds the trace file paths of the current run; SetEnvironmentReport opens them to read
        /// headers and session details.
        /// </summary>
        private string[] FilePaths { get; set; }

        /// <summary>
        /// Report results. They are replaced at the end of each completed GenerateReports and set
        /// to null by ClearAll.
        /// </summary>
        public FreqProcDriverCallsMd FreqProcDriverCallsModel { get; }
        public IncompCallsMd IncompleteCallsModel { get; }
        public LongestCallsMd LongestCallsModel { get; }
        public LongestDriverCallsMd LongestDriverCallsModel { get; }
        public NoisiestTraceLinesMd NoisiestTraceLinesModel { get; }
        public FreqCallsMd FrequentCallsModel { get; }
        public FreqDriverMessagesMd FrequentDriverMessagesModel { get; }
        public EnvironmentInfoMd EnvironmentInfoModel { get; }

        public ReportController()
        {
            // Collections and models are created once and reused; later runs clear or replace
            // their contents rather than making new instances.
            FrequentCalls = new Dictionary<string, Tuple<int, long>>();
            LongestCalls = new List<Tuple<long, EventData>>();
            NoisiestTraceLines = new Dictionary<string, int>();
            IncompleteCalls = new Dictionary<int, Stack<EventData>>();
            LongestDriverCalls = new List<LongestDriverCallsViewModel>();
            TraceDiagnostics = new List<EventData>();

            FreqProcDriverCallsModel = new FreqProcDriverCallsMd();
            IncompleteCallsModel = new IncompCallsMd();
            LongestCallsModel = new LongestCallsMd();
            LongestDriverCallsModel = new LongestDriverCallsMd();
            NoisiestTraceLinesModel = new NoisiestTraceLinesMd();
            FrequentCallsModel = new FreqCallsMd();
            FrequentDriverMessagesModel = new FreqDriverMessagesMd();
            EnvironmentInfoModel = new EnvironmentInfoMd();
        }

        /// <summary>
        /// Meant to run inside BackgroundWorker.DoWork. It reports progress through worker, which
        /// throws unless WorkerReportsProgress is set, and it signals cancellation through
        /// doWorkEventArgs. Events are handled in list order, and the enter/exit matching depends
        /// on that order.
        /// </summary>
        public void GenerateReports(List<IMyEvent> rawLogLines, string[] filePaths, BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            worker.ReportProgress(70, Resources.Generating_reports + "...");
            // Empties the working collections left by any previous run before counting starts.
            FlushDataStructures();

            FilePaths = filePaths;
            // Taken before the loop, so events with ignored ids still count toward the
            // percentages.
            EventCount = rawLogLines.Count;

            foreach (var myEvent in rawLogLines)
            {
                // Cancellation is checked before each event. When it is requested, the partial
                // data is discarded and the loop ends.
                if (!worker.CancellationPending)
                {
                    // Built for every event, though only the Entry and Exit/Critical handling use
                    // it.
                    var eventData = EventStatsHelper.GetEventData(myEvent);

                    // Events with an id the switch does not list are ignored.
                    switch (myEvent.EventId)
                    {
                        case EventType.Entry:
                            // Each enter counts once as a trace line and once as a call. A
                            // function's first enter creates its entry with count 1 and zero time.
                            NoisiestTraceLinesUpdateOnEnterExit(myEvent.Function);
                            FrequentCallsUpdateOnEnter(1, 0, myEvent.Function);

                            IncompleteCallsUpdateOnEnter(myEvent, eventData);
                            break;
                        case EventType.Critical:
                        // Critical events go through the same matching against the thread's stack
                        // as exits.
                        case EventType.Exit:
                            NoisiestTraceLinesUpdateOnEnterExit(myEvent.Function);
                            // The function name and thread id come from the event itself, so
                            // matching is against the top of this thread's own stack.
                            IncompleteCallsUpdateOnExit(myEvent, myEvent.Function, myEvent.ThreadId, eventData);
                            break;
                        case EventType.Info:
                            // Diagnostic lines are kept for the environment report and are still
                            // counted as trace lines further down.
                            if (myEvent.Function.Contains("TraceDiagnosticsInformation"))
                            {
                                TraceDiagnostics.Add(new EventData{Function = myEvent.Function, Detail = myEvent.Detail, TimeStamp = myEvent.TimeStamp, LineNumber = myEvent.LineSequence});
                            }

                            // A driver Info line whose detail names a calling process is attached
                            // to an open driver call on the same thread. The thread must have a
                            // stack holding at least one call.
                            if (EventStatsHelper.IsDriverCall(myEvent.Function) && EventStatsHelper.IsCallingAProcess(myEvent.Detail)
                                && IncompleteCalls.ContainsKey(myEvent.ThreadId) && EventStatsHelper.StackHasValue(IncompleteCalls[myEvent.ThreadId].Count))
                            {
                                var stack = IncompleteCalls[myEvent.ThreadId];
                                // The detail is split on spaces, backslashes and brackets; the
                                // helper methods pick the message and the process from these
                                // parts.
                                var splitValues = myEvent.Detail.Split(new[]{' ','\\','[', ']'});
                                // Stack enumeration runs from top to bottom, so this picks the
                                // most recently entered driver call still open on the thread. That
                                // call was pushed as DriverData by IncompleteCallsUpdateOnEnter.
                                var driver = (DriverData) stack.Where(x => EventStatsHelper.IsDriverCall(x.Function)).First();

                                if (myEvent.Detail != null)
                                {
                                    // A later matching Info line overwrites the message and
                                    // process set by an earlier one.
                                    driver.Message = EventStatsHelper.GetDriverMessage(splitValues);
                                    driver.Process = EventStatsHelper.GetProcessName(splitValues);
                                }
                            }

                            NoisiestTraceLinesUpdateOnEnterExit(myEvent.Function);
                            break;
                        case EventType.Error:
                            NoisiestTraceLinesUpdateOnEnterExit(myEvent.Function);
                            break;
                        case EventType.Warning:
                            NoisiestTraceLinesUpdateOnEnterExit(myEvent.Function);
                            break;
                    }
                }
                else
                {
                    // Reports progress 0 with a cancel message; setting Cancel marks the
                    // BackgroundWorker result as cancelled.
                    worker.ReportProgress(0, Resources.Canceled_by_user);
                    doWorkEventArgs.Cancel = true;
                    FlushDataStructures();
                    break;
                }
            }

            // This is also true when cancellation arrives after the last event. In that case no
            // reports are built and the model properties keep their earlier values.
            if (worker.CancellationPending)
                return;
            
            // Completed is reported before the reports are built, so listeners see 100 while the
            // Set methods are still running.
            worker.ReportProgress(100, Resources.Completed);            
            // The Set methods read the collections filled above. SetIncompleteCalls empties the
            // thread stacks as it reads them.
            SetNoisiestTraceLines();
            SetFrequentCalls();
            SetIncompleteCalls();
            SetLongestCalls();
            SetDriverReports();
            SetEnvironmentReport();
            ClearLargeObjectsFromMemory();
        }

        /// <summary>
        /// Pushes the enter onto its thread's stack, creating the stack on the thread's first
        /// enter. Driver calls get a DriverData carrying time, function, line, thread id and level;
        /// other calls push the EventData built for the event.
        /// </summary>
        private void IncompleteCallsUpdateOnEnter(IMyEvent myEvent, EventData eventData)
        {
            var driverData = new DriverData
            {
                TimeStamp = myEvent.TimeStamp,
                Function = myEvent.Function,
                LineNumber = myEvent.LineSequence,
                Tid = myEvent.ThreadId,
                Level = myEvent.Level
            };

            if (!IncompleteCalls.ContainsKey(myEvent.ThreadId))
            {
                var newStack = new Stack<EventData>();

                if(EventStatsHelper.IsDriverCall(myEvent.Function))
                {
                    newStack.Push(driverData);
                }
                else
                {
                    newStack.Push(eventData);
                }

                IncompleteCalls.Add(myEvent.ThreadId, newStack);
            }
            else
            {
                if (IncompleteCalls.ContainsKey(myEvent.ThreadId))
                {
                    if (EventStatsHelper.IsDriverCall(myEvent.Function))
                    {
                        IncompleteCalls[myEvent.ThreadId].Push(driverData);
                    }
                    else
                    {
                        IncompleteCalls[myEvent.ThreadId].Push(eventData);
                    }
                }
            }
        }

        private void FrequentCallsUpdateOnExit(string functionName, long duration)
        {
            // Time is added only to functions that already have an entry from an enter event. The
            // call count is never changed here; only FrequentCallsUpdateOnEnter increments it.
            if (FrequentCalls.ContainsKey(functionName))
            {
                var existingPair = FrequentCalls[functionName];
                var calledCountOld = existingPair.Item1;
                // For example, an existing (4, 300) and a duration of 50 become (4, 350).
                var newDuration = existingPair.Item2 + duration;

                FrequentCalls[functionName] = new Tuple<int, long>(calledCountOld, newDuration);
            }
        }

        /// <summary>
        /// Records every matched exit, not only long ones; ranking happens later. The exit's
        /// EventData is changed in place to hold the enter line.
        /// </summary>
        private void LongestCallsUpdateListOnExit(EventData eventData, long duration, int callerLine)
        {
            eventData.CallerLine = callerLine;
            LongestCalls.Add(new Tuple<long, EventData>(duration, eventData));
        }

        /// <summary>
        /// Counts one call per enter. initialCount and zeroTime are used only when the function is
        /// new, and the only call site passes 1 and 0. For example, three enters of one function
        /// leave (3, 0) until exits add time.
        /// </summary>
        private void FrequentCallsUpdateOnEnter(int initialCount, long zeroTime, string functionName)
        {
            if (!FrequentCalls.ContainsKey(functionName))
            {
                var newPair = new Tuple<int, long>(initialCount, zeroTime);
                FrequentCalls.Add(functionName, newPair);
            }
            else
            {
                if (FrequentCalls.ContainsKey(functionName))
                {
                    var calledCountOld = FrequentCalls[functionName].Item1;
                    var initialDuration = FrequentCalls[functionName].Item2;

                    calledCountOld++;

                    FrequentCalls[functionName] = new Tuple<int, long>(calledCountOld, initialDuration);
                }
            }
        }

        /// <summary>
        /// Counts events per function name; the first occurrence stores 1.
        /// </summary>
        private void NoisiestTraceLinesUpdateOnEnterExit(string funcName)
        {
            if (!NoisiestTraceLines.ContainsKey(funcName))
            {
                NoisiestTraceLines.Add(funcName, 1);
            }
            else
            {
                if (NoisiestTraceLines.ContainsKey(funcName))
                    NoisiestTraceLines[funcName]++;
            }
        }

        /// <summary>
        /// Closes the call on top of the thread's stack when its function name equals this event's.
        /// Nothing changes when the thread has no stack, the stack is empty, or a different
        /// function is on top; the open call then stays for the incomplete-calls report.
        /// </summary>
        private void IncompleteCallsUpdateOnExit(IMyEvent myEvent, string functionName, int threadId, EventData eventData)
        {
            if (IncompleteCalls.ContainsKey(threadId))
            {
                var stack = IncompleteCalls[threadId];

                if (EventStatsHelper.StackHasValue(stack.Count))
                {
                    // Only the top is compared, so an exit for a call deeper in the stack is not
                    // matched.
                    var functionCallOn = stack.Peek();
                    var functionCallerLineNo = functionCallOn.LineNumber;

                    if (functionCallOn.Function == myEvent.Function)
                    {
                        // Measures the time between this exit and the stored enter, in the raw
                        // unit that GetMsFromTicks and GetSecondsFromTicks convert.
                        var duration = EventStatsHelper.GetEventDuration(myEvent, functionCallOn);

                        if(EventStatsHelper.IsDriverCall(functionCallOn.Function))
                        {
                            if (functionCallOn is DriverData driverData)
                            {
                                // Driver calls whose Process is null at exit, for example because
                                // no Info line named a process, are left out of every driver
                                // report.
                                if(driverData.Process != null)
                                    LongestDriverCalls.Add(new LongestDriverCallsViewModel
                                    {
                                        DriverMessage = driverData.Message,
                                        CallingProcessName = driverData.Process,
                                        Duration = EventStatsHelper.GetMsFromTicks(duration),
                                        ThreadId = myEvent.ThreadId,
                                        CallerLine = functionCallerLineNo,
                                        ExitLine = myEvent.LineSequence
                                    });

                            }
                        }

                        // Every matched exit, driver or not, also goes into the longest-calls list
                        // and adds its time to the function's total.
                        LongestCallsUpdateListOnExit(eventData, duration, functionCallerLineNo);
                        FrequentCallsUpdateOnExit(functionName, duration);

                        // The call is popped only after a match, which keeps unmatched enters on
                        // the stack.
                        stack.Pop();
                    }
                }
            }
        }

        /// <summary>
        /// Clears only the working collections; the public models keep their lists until they are
        /// replaced or ClearAll runs.
        /// </summary>
        private void FlushDataStructures()
        {
            FrequentCalls.Clear();
            LongestCalls.Clear();
            LongestDriverCalls.Clear();
            NoisiestTraceLines.Clear();
            IncompleteCalls.Clear();
            TraceDiagnostics.Clear();
        }

        /// <summary>
        /// Resets everything the controller holds: the working collections and every model list. A
        /// forced collection then reclaims the freed memory.
        /// </summary>
        public void ClearAll()
        {
            FlushDataStructures();

            FreqProcDriverCallsModel.FrequentProcessDriverCalls = null;
            IncompleteCallsModel.IncompleteCalls = null;
            LongestCallsModel.LongestCalls = null;
            LongestDriverCallsModel.LongestDriverCalls = null;
            NoisiestTraceLinesModel.NoisiestTraceLines = null;
            FrequentCallsModel.FrequentCalls = null;
            FrequentDriverMessagesModel.FrequentDriverMessages = null;

            EnvironmentInfoModel.RegKeys = null;
            EnvironmentInfoModel.LogFileDetails = null;
            EnvironmentInfoModel.LoggingInfo = null;
            EnvironmentInfoModel.Queues = null;
            EnvironmentInfoModel.UserInfo = null;

            ClearLargeObjectsFromMemory();
        }

        private static void ClearLargeObjectsFromMemory()
        {
            // CompactOnce makes the next blocking full collection also compact the large object
            // heap, after which the setting goes back to Default. The GC.Collect below is that
            // collection.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }

        /// <summary>
        /// Builds three driver reports from the same rows: the 50 longest calls by duration in
        /// milliseconds, and call counts with total time grouped by driver message and by calling
        /// process. Both groupings are sorted by number of calls.
        /// </summary>
        private void SetDriverReports()
        {
            var longestDriverCalls = LongestDriverCalls.OrderByDescending(x => x.Duration).Take(50).ToList();

            var freqMessageCalls = (from driverCalls in
                                    LongestDriverCalls
                                    group driverCalls by driverCalls.DriverMessage
                                        into groupResult
                                    select new FreqDriverMessagesViewModel
                                    {
                                        // Durations are already in milliseconds, so TotalTime is a
                                        // sum in milliseconds.
                                        TotalTime = groupResult.Sum(x => x.Duration),
                                        DriverMessage = groupResult.Key,
                                        TimesCalled = groupResult.Count()
                                    })
                .OrderByDescending(x => x.TimesCalled).ToList();

            var freqProcessCalls = (from process in
                                    LongestDriverCalls
                                    group process by process.CallingProcessName
                                        into
                                        groupResult
                                        select new FreqProcessDriverCallsViewModel
                                        {
                                            TotalTime = groupResult.Sum(x => x.Duration),
                                            CallingProcessName = groupResult.Key,
                                            TimesCalled = groupResult.Count()
                                        })
                .OrderByDescending(x => x.TimesCalled).ToList();
            
            LongestDriverCallsModel.LongestDriverCalls = longestDriverCalls;
            FreqProcDriverCallsModel.FrequentProcessDriverCalls = freqProcessCalls;
            FrequentDriverMessagesModel.FrequentDriverMessages = freqMessageCalls;
        }

        /// <summary>
        /// Lists functions entered at least 10 times, most-called first, with total time in
        /// milliseconds. Because the order is descending, TakeWhile stops at the first function
        /// under 10, which has the same effect as a filter.
        /// </summary>
        private void SetFrequentCalls()
        {
            var listFrequentCalls = FrequentCalls
                .OrderByDescending(x => x.Value.Item1)
                .TakeWhile(x => x.Value.Item1 >= 10)
                .Select(updateCall => new FreqCallsViewModel
                {
                    Function = updateCall.Key,
                    TimesCalled = updateCall.Value.Item1,
                    TotalTime = EventStatsHelper.GetMsFromTicks(updateCall.Value.Item2)
                }).ToList();

            FrequentCallsModel.FrequentCalls = listFrequentCalls;
        }

        /// <summary>
        /// Reports every call still on a stack after the walk, newest first within each thread. Pop
        /// drains the stacks, so running this again without a new walk gives an empty list.
        /// </summary>
        private void SetIncompleteCalls()
        {
            var listIncompleteCalls = new List<IncompleteCallsViewModel>();

            foreach (var threadCalls in IncompleteCalls)
            {
                while (threadCalls.Value.Count > 0)
                {
                    var call = threadCalls.Value.Pop();

                    listIncompleteCalls.Add(new IncompleteCallsViewModel
                    {
                        Function = call.Function,
                        ThreadId = call.Tid,
                        Detail = call.Detail,
                        TimeStamp = call.TimeStamp,
                        Level = call.Level
                    });
                }
            }

            IncompleteCallsModel.IncompleteCalls = listIncompleteCalls;
        }

        /// <summary>
        /// Takes the top 50 functions by event count, each with its share of EventCount, which
        /// includes events with ignored ids.
        /// </summary>
        private void SetNoisiestTraceLines()
        {
            var noisiestTraceLines = (from function in                            
                               NoisiestTraceLines
                               orderby function.Value descending
                               select new NoisiestTraceLinesViewModel
                               {
                                   Function = function.Key,
                                   TimesCalled = function.Value,
                                   Percentage = EventStatsHelper.GetPercentage(function.Value, EventCount) 
                               }).Take(50).ToList();

            NoisiestTraceLinesModel.NoisiestTraceLines = noisiestTraceLines;
        }

        /// <summary>
        /// Takes the top 50 matched exits by raw duration and shows them in seconds. CallerLine is
        /// the enter's line and ExitLine the exit event's own line.
        /// </summary>
        private void SetLongestCalls()
        {
            var longestCalls = LongestCalls.OrderByDescending(x => x.Item1).Take(50)
                .Select(pair => new LongestCallsViewModel
                {
                    Duration = EventStatsHelper.GetSecondsFromTicks(pair.Item1),
                    Level = pair.Item2.Level,
                    Function = pair.Item2.Function,
                    ThreadId = pair.Item2.Tid,
                    CallerLine = pair.Item2.CallerLine,
                    ExitLine = pair.Item2.LineNumber
                }).ToList();

            LongestCallsModel.LongestCalls = longestCalls;
        }

        /// <summary>
        /// Builds the environment report: registry keys, queue states and user settings as
        /// time-stamped rows, plus endpoint and log file details read from the trace files. Each
        /// local function parses one detail string and returns empty values when the text has an
        /// unexpected shape.
        /// </summary>
        private void SetEnvironmentReport()
        {
            Tuple<string, string> GetKeyValuePair(string detail)
            {
                // For example, "Key [A] = [B]" splits into "Key ", "A", " = ", "B". The key comes
                // from index 1 and the value from index 3. With two or three parts the value is
                // empty; with fewer than two or more than four, both the key and the value are
                // empty.
                var splitDetail = detail.Split(new[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                var tup = new Tuple<string, string>(string.Empty, string.Empty);

                if (splitDetail.Length > 1 && splitDetail.Length < 4)
                {
                    tup = new Tuple<string, string>(splitDetail[1], string.Empty);
                }
                else if (splitDetail.Length == 4)
                {
                    tup = new Tuple<string, string>(splitDetail[1], splitDetail[3]);
                }

                return tup;
            }

            // Needs at least eight parts after splitting on brackets and spaces; otherwise it
            // returns an empty name, zero jobs and an empty state. For example, "Queue [Q1] has
            // [5] jobs, state is idle" splits into "Queue", "Q1", "has", "5", "jobs,", "state",
            // "is", "idle". That gives name Q1, 5 jobs and state " idle" with its leading space.
            // int.Parse throws when the fourth part is not a number.
            Tuple<string, int, string> GetQueueState(string detail)
            {
                var tup = new Tuple<string, int, string>(string.Empty, 0, string.Empty);
                var splitDetail = detail.Split(new[] { '[', ']', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The state is the text after the first occurrence of "is" in the whole detail.
                // That occurrence may sit inside another word; without one the state is null.
                var state = detail.Split(new [] {"is"}, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(1);

                if (splitDetail.Length >= 8)
                {
                    tup = new Tuple<string, int, string>(splitDetail[1], int.Parse(splitDetail[3]), state);
                }

                return tup;
            }

            // Accepts only details that split into exactly two parts on brackets. "Name[Value]"
            // gives Name and Value, while "Name [Value]" keeps the trailing space in "Name ". Any
            // other shape gives an empty setting and value.
            Tuple<string, string> GetSettingValuePair(string detail)
            {
                var tup = new Tuple<string, string>(string.Empty, string.Empty);
                var splitDetail = detail.Split(new[] { '[', ']' },
                    StringSplitOptions.RemoveEmptyEntries);

                if (splitDetail.Length == 2)
                {
                    tup = new Tuple<string, string>(splitDetail[0], splitDetail[1]);
                }

                return tup;
            }

            // Splits on brackets and colons. Two parts are read as a Windows version line, and the
            // second part goes to OsHelpers.GetWindowsBuild. Three parts are read as uptime and
            // joined with a space, so "Uptime[5][days]" gives "5 days". Any other count, including
            // an empty line, returns an empty string, and a colon inside a value adds parts and
            // changes the case.
            string GetEndpointDetailsFromLogLine(string logLine)
            {
                var endpointDetail = string.Empty;
                var splitLogLine = logLine.Split(new[] { '[', ']', ':' }, StringSplitOptions.RemoveEmptyEntries);

                var isOsVersionPattern = splitLogLine.Length == 2;
                var isUptimePattern = splitLogLine.Length == 3;

                if (isOsVersionPattern)
                {
                    endpointDetail = OsHelpers.GetWindowsBuild(splitLogLine[1]);
                }
                else if (isUptimePattern)
                {
                    endpointDetail = $"{splitLogLine[1]} {splitLogLine[2]}";
                }

                return endpointDetail;
            }

            var regKeysTraceDiags = new List<TraceDiagnosticViewModel>();
            var queueTraceDiags = new List<QueueDiagnosticViewModel>();
            var userInfoTraceDiags = new List<TraceDiagnosticViewModel>();
            var endpointDetails = new List<EndpointDetailsViewModel>();

            // With no diagnostic lines, nothing is parsed and no trace file is opened. The report
            // then gets empty lists, and LogFileDetails is not assigned.
            if (TraceDiagnostics.Any())
            {
                foreach (var trace in TraceDiagnostics)
                {
                    // The checks run in this order, so a detail starting with Key or Queue is
                    // never read as a user setting, even inside a CUser function.
                    if (trace.Detail.StartsWith("Key"))
                    {
                        var keyValuePair = GetKeyValuePair(trace.Detail);
                        var value = keyValuePair.Item2;
                        var regKey = keyValuePair.Item1;

                        // A new row is added only when the value differs from the last row
                        // recorded for the same key, so repeats of that value are dropped while
                        // changes, and a return to an earlier value, keep their time.
                        if (regKeysTraceDiags.Exists(x => x.Info == regKey))
                        {
                            var lastItem = regKeysTraceDiags.Where(x => x.Info == regKey).LastOrDefault();

                            if (lastItem?.Value != value)
                            {
                                regKeysTraceDiags.Add(new TraceDiagnosticViewModel()
                                {
                                    Info = regKey,
                                    Value = value,
                                    Time = trace.TimeStamp.TimeOfDay
                                });
                            }
                        }
                        else
                        {
                            regKeysTraceDiags.Add(new TraceDiagnosticViewModel()
                            {
                                Info = regKey,
                                Value = value,
                                Time = trace.TimeStamp.TimeOfDay
                            });
                        }
                    }
                    else if (trace.Detail.StartsWith("Queue"))
                    {
                        // Queue lines are not deduplicated. Each one gives a row, even an empty
                        // row when the detail has too few parts.
                        var queueState = GetQueueState(trace.Detail);
                        queueTraceDiags.Add(new QueueDiagnosticViewModel()
                        {
                            Info = queueState.Item1,
                            Jobs = queueState.Item2,
                            State = queueState.Item3,
                            Time = trace.TimeStamp.TimeOfDay
                        });

                    }
                    else if (trace.Function.StartsWith("CUser") && !trace.Detail.StartsWith("-----"))
                    {
                        // Lines starting with dashes are skipped; other lines from CUser functions
                        // are read as a setting and its value.
                        var keyValuePair = GetSettingValuePair(trace.Detail);
                        var setting = keyValuePair.Item1;
                        var value = keyValuePair.Item2;

                        // User settings are deduplicated the same way as registry keys, by
                        // comparing with the last row recorded for the setting.
                        if (userInfoTraceDiags.Exists(x => x.Info == setting))
                        {
                            var lastItem = userInfoTraceDiags.Where(x => x.Info == setting).LastOrDefault();

                            if (lastItem?.Value != value)
                            {
                                userInfoTraceDiags.Add(new TraceDiagnosticViewModel()
                                {
                                    Info = setting,
                                    Value = value,
                                    Time = trace.TimeStamp.TimeOfDay
                                });
                            }
                        }
                        else
                        {
                            userInfoTraceDiags.Add(new TraceDiagnosticViewModel()
                            {
                                Info = setting,
                                Value = value,
                                Time = trace.TimeStamp.TimeOfDay
                            });
                        }
                    }
                }

                // Reads endpoint details from the header of the first trace file and log file
                // details from every file.
                if (FilePaths.Any())
                {
                    var endpoint = GetEndpointDetailsFromEtl();

                    // OS build and uptime come from the first diagnostic line whose detail
                    // contains the phrase, compared in lower case. Without such a line, an empty
                    // string goes to the parser and gives an empty value.
                    endpoint.OsBuild = GetEndpointDetailsFromLogLine(TraceDiagnostics.FirstOrDefault(e => e.Detail.ToLower().Contains("windows version"))?.Detail ?? string.Empty);
                    endpoint.Uptime = GetEndpointDetailsFromLogLine(TraceDiagnostics.FirstOrDefault(e => e.Detail.ToLower().Contains("uptime"))?.Detail ?? string.Empty);

                    endpointDetails.Add(endpoint);
                    // Files whose session end is not later than their start are left out.
                    EnvironmentInfoModel.LogFileDetails = GetLogFileDetailsFromEtl().Where(f => f.EndTime > f.StartTime).ToList();
                }
            }

            // These four are assigned on every completed run, so earlier environment rows are
            // replaced even when there were no diagnostics.
            EnvironmentInfoModel.RegKeys = regKeysTraceDiags;
            EnvironmentInfoModel.Queues = queueTraceDiags;
            EnvironmentInfoModel.UserInfo = userInfoTraceDiags;
            EnvironmentInfoModel.LoggingInfo = endpointDetails;
        }

        /// <summary>
        /// Called only after FilePaths.Any() has passed in SetEnvironmentReport, so a first path
        /// exists; only that file is read, and the report holds one endpoint entry.
        /// </summary>
        private EndpointDetailsViewModel GetEndpointDetailsFromEtl()
        {
            // ETWTraceEventSource opens the trace file and reads its header; CpuSpeedMHz,
            // NumberOfProcessors, OSVersion and PointerSize come from it. The file is closed again
            // once they are read.
            using (var logFile = new ETWTraceEventSource(FilePaths.FirstOrDefault()))
            {
                return new EndpointDetailsViewModel
                {
                    CpuSpeed = logFile.CpuSpeedMHz.ToString(),
                    CpuCores = logFile.NumberOfProcessors.ToString(),
                    OsVersion = logFile.OSVersion.ToString(),
                    Architecture = OsHelpers.GetCpuArchitecture(logFile.PointerSize)
                };
            }
        }

        /// <summary>
        /// Returns one entry per path, in FilePaths order, before SetEnvironmentReport filters it.
        /// </summary>
        private List<LogFileDetailsViewModel> GetLogFileDetailsFromEtl()
        {
            // A separate trace source is opened for every path and closed once its details are
            // read. Session times are converted to UTC.
            return FilePaths.Select(logFile => new ETWTraceEventSource(logFile))
                .Select(source =>
                {
                    using (source)
                    {
                        return new LogFileDetailsViewModel
                        {
                            StartTime = source.SessionStartTime.ToUniversalTime(),
                            EndTime = source.SessionEndTime.ToUniversalTime(),
                            Duration = source.SessionDuration,
                            Size = source.Size,
                            Name = source.LogFileName
                        };
                    }
                }).ToList();
        }
    }
}
