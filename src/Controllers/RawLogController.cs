/*
 * Loads ETW trace files chosen by the user into a list of events and passes them to report
 * generation, driven from a BackgroundWorker. OpenDialog, or a direct SetFilePath call, validates
 * the selection and stores it in RawLogModel.FilePaths. StartParsing must then run on the worker
 * thread; it keeps the worker and its DoWorkEventArgs in fields that ParseLog, its event handler
 * and FillDerivedFields use for progress and cancellation. A successful parse fills
 * RawLogModel.RawLogLines before ReportController.GenerateReports runs, and a failed or cancelled
 * run discards the buffered events and forces a garbage collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using FDMon.Helpers;
using FDMon.Models;
using FDMon.Parsing;
using FDMon.Properties;

namespace FDMon.Controllers
{
    public class RawLogController
    {
        /// <summary>
        /// Set only in StartParsing, which must run before ParseLog or FillDerivedFields use it;
        /// the worker must allow progress reports, since ReportProgress is called on it throughout.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// Its Cancel flag links the steps: the event handler and FillDerivedFields set it, and
        /// ParseLog reads it to decide whether to keep the events.
        /// </summary>
        private DoWorkEventArgs _doWorkArgs;

        public RawLogController(RawLogMd rawLogModel, ReportController reportController)
        {
            RawLogModel = rawLogModel;
            ReportController = reportController;
        }

        public RawLogMd RawLogModel { get; }
        public ReportController ReportController { get; }

        public void OpenDialog()
        {
            using (var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Title = Resources.DialogTitle,
                Filter = Resources.Etl_Open_Dialog_Filter,
                FilterIndex = 2,
                RestoreDirectory = true,
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                if (dialog.FileNames != null)
                {
                    SetFilePath(dialog.FileNames);
                }
            }
        }

        public void SetFilePath(string[] filePaths)
        {
            // An invalid selection shows a message and, when the box returns OK, leaves FilePaths
            // unchanged.
            if (!FileSelectionHelper.IsValidFile(filePaths))
            {
                if (XtraMessageBox.Show(
                        Resources.Invalid_File_Message,
                        Resources.Invalid_File_Selection_Title,
                        MessageBoxButtons.OK) == DialogResult.OK)
                {
                    return;
                }
            }

            // An oversized selection is only a warning: OK goes on with the files, and any other
            // answer keeps the previous FilePaths.
            if (!FileSelectionHelper.IsValidFileSize(filePaths))
            {
                if (XtraMessageBox.Show(
                        Resources.LargeFileWarningMessage,
                        Resources.Large_file_selection,
                        MessageBoxButtons.OKCancel) != DialogResult.OK)
                {
                    return;
                }
            }

            RawLogModel.FilePaths = filePaths;
        }

        public void StartParsing(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            _doWorkArgs = doWorkEventArgs;
            _worker = worker;
            // Reports are produced only when ParseLog returns true, which also means RawLogLines
            // has just been replaced with the new events.
            if (ParseLog())
            {
                ReportController.GenerateReports(RawLogModel.RawLogLines, RawLogModel.FilePaths, _worker, doWorkEventArgs);
            }
        }

        /// <summary>
        /// Parses the files defined in the RawLogModel.FilePaths property
        /// </summary>
        /// <returns></returns>
        bool ParseLog()
        {


            var parseSucceeded = true;
            // The source reads every given file as one event stream.
            using (var source = new Microsoft.Diagnostics.Tracing.ETWTraceEventSource(RawLogModel.FilePaths))
            {
                var fileCount = Resources.SingleFile;
                if (RawLogModel.FilePaths.Length > 1)
                {
                    fileCount = Resources.MultipleFiles;
                }

                // The message combines the number of files, a singular or plural word chosen just
                // above, and the total size in megabytes from FileSelectionHelper.
                _worker.ReportProgress(10, $@"{Resources.Loading} {RawLogModel.FilePaths.Length} {fileCount} {Resources.To_Memory} ({FileSelectionHelper.GetFileSizeInMb()} Mb)");

                var parser = new FdParser(source);

                var buffer = new List<IMyEvent>();

                // Runs once per event, synchronously inside source.Process, so buffer and
                // parseSucceeded change on the worker thread. Each event is copied into a MyEvent
                // with its timestamp converted to UTC; the raw level goes into BufferLevel and is
                // translated later.
                parser.All += delegate (Microsoft.Diagnostics.Tracing.TraceEvent data)
                {
                    var traceEvent = data as LogTrace;

                    if (!_worker.CancellationPending)
                    {
                        buffer.Add(new MyEvent
                        {
                            ThreadId = traceEvent.ThreadID,
                            BufferLevel = traceEvent.Level,
                            TimeStamp = traceEvent.TimeStamp.ToUniversalTime(),
                            TimeStampRelativeMSec = traceEvent.TimeStampRelativeMSec,
                            ProcessName = traceEvent.ProcessName,
                            Function = traceEvent.Function,
                            ProcessId = traceEvent.ProcessID,
                            File = traceEvent.File,
                            Line = traceEvent.Line,
                            SessionId = traceEvent.SessionId,
                            Detail = traceEvent.Detail,
                            Source = traceEvent.Source,
                            OpcodeName = traceEvent.OpcodeName,
                            EventId = traceEvent.ID
                        });
                    }
                    else
                    {
                        // On cancellation the handler marks the work as cancelled and stops the
                        // source, so Process returns early with whatever was buffered so far.
                        _worker.ReportProgress(0, Resources.Canceled_by_user);
                        _doWorkArgs.Cancel = true;
                        parseSucceeded = false;
                        source.StopProcessing();
                    }
                };

                try
                {
                    source.Process();
                }
                catch (OutOfMemoryException)
                {
                    // Running out of memory fails the parse without a message; the finally block
                    // then drops the partial buffer and forces a collection.
                    parseSucceeded = false;
                }
                catch (Exception exception)
                {
                    parseSucceeded = false;
                    // Any other error shows its stack trace, with the exception message as the box
                    // title.
                    XtraMessageBox.Show(exception.StackTrace, exception.Message, MessageBoxButtons.OK);
                }
                finally
                {
                    source.StopProcessing();
                    source.Dispose();

                    // A trace with no events counts as a failure even without an error, which also
                    // guarantees that FillDerivedFields gets at least one event for its First
                    // call.
                    if (buffer.Count == 0)
                    {
                        parseSucceeded = false;
                    }

                    if (parseSucceeded)
                    {
                        _worker.ReportProgress(60, $"{buffer.Count} {Resources.log_lines_extracted}");
                        FillDerivedFields(buffer);

                        // FillDerivedFields sets Cancel when the user cancels partway through, so
                        // the half-filled events are thrown away here instead of stored.
                        if (!_doWorkArgs.Cancel)
                        {
                            // Copying into a new list and nulling the buffer leaves the model as
                            // the only holder of the events.
                            RawLogModel.RawLogLines = new List<IMyEvent>(buffer);
                            buffer = null;
                        }
                        else
                        {
                            _worker.ReportProgress(0, Resources.Canceled_by_user);
                            parseSucceeded = false;
                            buffer = null;
                            ClearLargeObjectsFromMemory();
                        }
                    }
                    else
                    {
                        // When no events were buffered there is nothing to free, so both the
                        // status message and the collection are skipped.
                        if (buffer.Count > 0)
                        {
                            // A cancel keeps its own status instead of the parsing failure.
                            if (!_doWorkArgs.Cancel)
                            {
                                _worker.ReportProgress(1, Resources.Parsing_failed);
                            }
                            buffer = null;
                            ClearLargeObjectsFromMemory();
                        }
                    }

                }

            }

            // True only when events were read, their derived fields were filled and the run was
            // not cancelled.
            return parseSucceeded;
        }

        /// <summary>
        /// Fills the computed fields of each event in order, stopping and setting Cancel as soon as
        /// the worker is asked to cancel. The buffer must not be empty, because First throws
        /// otherwise.
        /// </summary>
        void FillDerivedFields(IList<IMyEvent> buffer)
        {
            var count = 1;
            var first = buffer.Select(e => e.TimeStamp).First();
            // The first event gets default(DateTime) as its previous timestamp. After each event,
            // previous holds that event's TimeStamp, so three events get LineSequence 1, 2 and 3,
            // and each later event is measured against the one before it.
            var previous = default(DateTime);

            foreach (var e in buffer)
            {
                if (!_worker.CancellationPending)
                {
                    e.MsFromFirstEvent = EventStatsHelper.GetMsFromFirstEvent(e.TimeStamp, first);
                    e.MsFromPreviousEvent = EventStatsHelper.GetMsFromPreviousEvent(previous, e.TimeStamp, first);
                    e.Level = EventStatsHelper.TranslateLevel(e.BufferLevel);
                    e.LineSequence = count++;
                    previous = e.TimeStamp;
                }
                else
                {
                    // Events after the cancellation point keep their unset derived fields;
                    // ParseLog discards the whole buffer in that case.
                    _doWorkArgs.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Drops the loaded events from the model and forces a compacting collection to give their
        /// memory back.
        /// </summary>
        public void ClearMainGrid()
        {
            RawLogModel.RawLogLines = null;
            ClearLargeObjectsFromMemory();
        }

        static void ClearLargeObjectsFromMemory()
        {
            // CompactOnce makes the next blocking collection also compact the large object heap,
            // where big backing arrays such as the event list's are placed, and then resets
            // itself; GC.Collect runs that collection right away.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }
    }
}
