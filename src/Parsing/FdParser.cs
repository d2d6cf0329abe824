/*
 * Describes the event provider's six events to the TraceEvent library so that a trace source can
 * decode them. FdParser exposes one .NET event per event ID. Subscribing builds a LogTrace
 * template that carries the handler and registers it with the source, and EnumerateTemplates lists
 * the same templates without handlers for discovery. All six events share one payload shape, so a
 * single LogTrace class decodes them all, reading fields from the raw payload and calling the
 * handler when the source dispatches a matching event.
 */
using Microsoft.Diagnostics.Tracing;
using System;
using System.Linq;
using System.Text;

namespace FDMon.Parsing
{
    /// <summary>
    /// Generated code - please do not change
    /// </summary>
    public sealed class FdParser : TraceEventParser
    {
        /// <summary>
        /// Handler-free templates for all six events, built on the first EnumerateTemplates call
        /// and reused afterwards.
        /// </summary>
        private static volatile TraceEvent[] _sTemplates;
        public static string ProviderName = "ValroTro-DataNow";
        /// <summary>
        /// Every template and every unregistration uses this GUID, so events are matched to this
        /// parser by it together with the event ID.
        /// </summary>
        public static Guid ProviderGuid = new Guid(0x749213bc, 0x94da, 0x4c80, 0x9e, 0xe2, 0x22, 0x82, 0x51,
            0x91, 0xbf, 0x51);

        public FdParser(TraceEventSource source) : base(source)
        {
        }

        /// <summary>
        /// Adding a handler registers a fresh LogTrace template bound to it for event ID 110, and
        /// removing unregisters by the same ID and provider GUID; the five events below follow this
        /// pattern with their own IDs.
        /// </summary>
        public event Action<LogTrace> FunctiontracingFunctionEntry
        {
            add
            {
                source.RegisterEventTemplate(FunctiontracingFunctionEntryTemplate(value));
            }
            remove
            {
                source.UnregisterEventTemplate(value, 110, ProviderGuid);
            }
        }

        public event Action<LogTrace> FunctiontracingFunctionExit
        {
            add
            {
                source.RegisterEventTemplate(FunctiontracingFunctionExitTemplate(value));
            }
            remove
            {
                source.UnregisterEventTemplate(value, 111, ProviderGuid);
            }
        }

        public event Action<LogTrace> Logging
        {
            add
            {
                source.RegisterEventTemplate(LoggingTemplate(value));
            }
            remove
            {
                source.UnregisterEventTemplate(value, 101, ProviderGuid);
            }
        }

        public event Action<LogTrace> LoggingCritical
        {
            add
            {
                source.RegisterEventTemplate(LoggingCriticalTemplate(value));
            }
            remove
            {
                source.UnregisterEventTemplate(value, 104, ProviderGuid);
            }
        }

        public event Action<LogTrace> LoggingError
        {
            add
            {
                source.RegisterEventTemplate(LoggingErrorTemplate(value));
            }
            remove
            {
                source.UnregisterEventTemplate(value, 103, ProviderGuid);
            }
        }

        public event Action<LogTrace> LoggingWarning
        {
            add
            {
                source.RegisterEventTemplate(LoggingWarningTemplate(value));
            }
            remove
            {
                source.UnregisterEventTemplate(value, 102, ProviderGuid);
            }
        }

        protected override string GetProviderName()
        {
            return ProviderName;
        }

        /// <summary>
        /// The arguments are event ID, task number, task name, task GUID, opcode, opcode name,
        /// provider GUID and provider name. The function-tracing events share task 1 with opcodes
        /// 10 and 11, and the logging events share task 2 with opcodes 0, 12, 13 and 14.
        /// </summary>
        private static LogTrace FunctiontracingFunctionEntryTemplate(Action<LogTrace> action)
        {
            return new LogTrace(action,
                110,
                1,
                "Functiontracing",
                Guid.Empty,
                10,
                "Entry",
                ProviderGuid,
                ProviderName);
        }

        private static LogTrace FunctiontracingFunctionExitTemplate(Action<LogTrace> action)
        {
            return new LogTrace(action,
                111,
                1,
                "Functiontracing",
                Guid.Empty,
                11,
                "Exit",
                ProviderGuid,
                ProviderName);
        }

        private static LogTrace LoggingTemplate(Action<LogTrace> action)
        {
            return new LogTrace(action, 101, 2, "Logging", Guid.Empty, 0, "Info", ProviderGuid, ProviderName);
        }

        private static LogTrace LoggingCriticalTemplate(Action<LogTrace> action)
        {
            return new LogTrace(action,
                104,
                2,
                "Logging",
                Guid.Empty,
                14,
                "Critical",
                ProviderGuid,
                ProviderName);
        }

        private static LogTrace LoggingErrorTemplate(Action<LogTrace> action)
        {
            return new LogTrace(action,
                103,
                2,
                "Logging",
                Guid.Empty,
                13,
                "Error",
                ProviderGuid,
                ProviderName);
        }

        private static LogTrace LoggingWarningTemplate(Action<LogTrace> action)
        {
            return new LogTrace(action,
                102,
                2,
                "Logging",
                Guid.Empty,
                12,
                "Warning",
                ProviderGuid,
                ProviderName);
        }

        /// <summary>
        /// Lets the library discover which events this parser handles: when a filter is given, only
        /// templates for which it returns AcceptEvent reach the callback, and with no filter all
        /// six do.
        /// </summary>
        protected override void EnumerateTemplates(Func<string, string, EventFilterResponse> eventsToObserve,
            Action<TraceEvent> callback)
        {
            if (_sTemplates == null)
            {
                _sTemplates = new TraceEvent[]
                {
                    LoggingTemplate(null),
                    LoggingWarningTemplate(null),
                    LoggingErrorTemplate(null),
                    LoggingCriticalTemplate(null),
                    FunctiontracingFunctionEntryTemplate(null),
                    FunctiontracingFunctionExitTemplate(null)
                };
            }

            foreach (var template in _sTemplates)
            {
                if (eventsToObserve != null &&
                    eventsToObserve(template.ProviderName, template.EventName) != EventFilterResponse.AcceptEvent)
                {
                    continue;
                }

                callback(template);
            }
        }
    }

    /// <summary>
    /// Generated code - please do not change
    /// </summary>
    public sealed class LogTrace : TraceEvent
    {
        /// <summary>
        /// The target is the handler that Dispatch invokes for each matching event; the remaining
        /// arguments go straight to TraceEvent.
        /// </summary>
        public LogTrace(Action<LogTrace> target, int eventID, int task, string taskName, Guid taskGuid, int opcode,
            string opcodeName, Guid providerGuid, string providerName) : base(eventID, task, taskName, taskGuid,
            opcode, opcodeName, providerGuid, providerName)
        {
            _target = target;
        }

        protected override void Dispatch()
        {
            _target(this);
        }

        protected override void Validate()
        {
        }

        /// <summary>
        /// The setter casts, so assigning a delegate of another type throws InvalidCastException.
        /// </summary>
        protected override Delegate Target
        {
            get
            {
                return _target;
            }
            set
            {
                _target = (Action<LogTrace>)value;
            }
        }

        /// <summary>
        /// Prefix writes the opening part of the element, each payload field is added as an
        /// attribute, and /&gt; closes the element.
        /// </summary>
        public override StringBuilder ToXml(StringBuilder sb)
        {
            Prefix(sb);
            XmlAttrib(sb, "File", File);
            XmlAttrib(sb, "Line", Line);
            XmlAttrib(sb, "Function", Function);
            XmlAttrib(sb, "SessionId", SessionId);
            XmlAttrib(sb, "ProcessName", ProcessName);
            XmlAttrib(sb, "Detail", Detail);
            sb.Append("/>");
            return sb;
        }

        public override string[] PayloadNames
        {
            get
            {
                // The array is built once and cached in the inherited field.
                return payloadNames ??
                       (payloadNames = new[] {"File", "Line", "Function", "SessionId", "ProcessName", "Detail"});
            }
        }

        /// <summary>
        /// Indexes follow PayloadNames, and any index outside 0 to 5 returns null.
        /// </summary>
        public override object PayloadValue(int index)
        {
            switch (index)
            {
                case 0:
                    return File;
                case 1:
                    return Line;
                case 2:
                    return Function;
                case 3:
                    return SessionId;
                case 4:
                    return ProcessName;
                case 5:
                    return Detail;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The payload holds File as a UTF-8 string at offset 0, then a 4-byte Line, Function, a
        /// 4-byte SessionId, ProcessName and Detail. Each property recomputes its offset by
        /// skipping the variable-length strings before it, so a change to the layout must be
        /// applied to every accessor below.
        /// </summary>
        public string File => GetUTF8StringAt(0);

        public int Line => GetInt32At(SkipUTF8String(0));

        public string Function => GetUTF8StringAt(SkipUTF8String(0) + 4);
        /// <summary>
        /// For example, a File of a.cpp plus its terminator takes 6 bytes, so Line is read at
        /// offset 6 and Function starts at 10.
        /// </summary>
        public int SessionId => GetInt32At(SkipUTF8String(SkipUTF8String(0) + 4));

        public string ProcessName => GetUTF8StringAt(SkipUTF8String(SkipUTF8String(0) + 4) + 4);

        public string Detail => GetUTF8StringAt(SkipUTF8String(SkipUTF8String(SkipUTF8String(0) + 4) + 4));

        /// <summary>
        /// Holds the handler as a private event field, which Target reads and Dispatch calls.
        /// </summary>
        private event Action<LogTrace> _target;
    }
}
