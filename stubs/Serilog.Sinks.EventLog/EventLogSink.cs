// Stand-in for the Serilog.Sinks.EventLog package, which no registry here serves: the one
// WriteTo.EventLog overload that Syretor.Util calls, written from that call. It writes through
// the System.Diagnostics.EventLog package, which throws where there is no Windows event log.
using System.Diagnostics;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using Serilog.Sinks.EventLog;

namespace Serilog.Sinks.EventLog
{
    public interface IEventIdProvider
    {
        ushort ComputeEventId(LogEvent logEvent);
    }

    internal sealed class EventLogSink(string source, string outputTemplate, IEventIdProvider? eventIdProvider) : ILogEventSink
    {
        private readonly MessageTemplateTextFormatter _formatter = new(outputTemplate);

        public void Emit(LogEvent logEvent)
        {
            using var text = new StringWriter();
            _formatter.Format(logEvent, text);
            var entryType = logEvent.Level >= LogEventLevel.Error ? EventLogEntryType.Error
                : logEvent.Level == LogEventLevel.Warning ? EventLogEntryType.Warning
                : EventLogEntryType.Information;
            // With no eventIdProvider this stub writes event id 0, unlike Serilog.Sinks.EventLog,
            // which then derives an id from a hash of the message template.
            System.Diagnostics.EventLog.WriteEntry(source, text.ToString(), entryType, eventIdProvider?.ComputeEventId(logEvent) ?? 0);
        }
    }
}

namespace Serilog
{
    public static class EventLogLoggerConfigurationExtensions
    {
        public static LoggerConfiguration EventLog(this LoggerSinkConfiguration loggerConfiguration, string source,
            bool manageEventSource, string outputTemplate, IEventIdProvider? eventIdProvider,
            LogEventLevel restrictedToMinimumLevel)
        {
            if (manageEventSource && !System.Diagnostics.EventLog.SourceExists(source))
                System.Diagnostics.EventLog.CreateEventSource(source, "Application");

            return loggerConfiguration.Sink(new EventLogSink(source, outputTemplate, eventIdProvider), restrictedToMinimumLevel);
        }
    }
}
