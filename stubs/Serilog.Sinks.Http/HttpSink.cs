// Stand-in for the Serilog.Sinks.Http package, which no registry here serves: the one WriteTo.Http
// overload that Syretor.Util calls, written from that call. Events are batched by Serilog's own
// batching (logEventsInBatchLimit a batch) and each batch is POSTed as a JSON array to requestUri.
using System.Text;
using Microsoft.Extensions.Configuration;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Json;
using Serilog.Sinks.Http;

namespace Serilog.Sinks.Http
{
    public interface IBatchFormatter
    {
        void Format(IEnumerable<string> logEvents, TextWriter output);
    }

    public interface IHttpClient
    {
        Task<HttpResponseMessage> PostAsync(string requestUri, Stream contentStream, CancellationToken cancellationToken);
    }

    /// Writes the batch as one JSON array of the formatted events.
    internal sealed class ArrayBatchFormatter : IBatchFormatter
    {
        public void Format(IEnumerable<string> logEvents, TextWriter output) =>
            output.Write("[" + string.Join(",", logEvents) + "]");
    }

    internal sealed class JsonHttpClient : IHttpClient
    {
        private readonly HttpClient _client = new();

        public Task<HttpResponseMessage> PostAsync(string requestUri, Stream contentStream, CancellationToken cancellationToken)
        {
            var content = new StreamContent(contentStream);
            content.Headers.ContentType = new("application/json");
            return _client.PostAsync(requestUri, content, cancellationToken);
        }
    }

    internal sealed class HttpSink(string requestUri, long? logEventLimitBytes, ITextFormatter textFormatter,
        IBatchFormatter batchFormatter, IHttpClient httpClient) : IBatchedLogEventSink
    {
        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            var events = new List<string>();
            foreach (var logEvent in batch)
            {
                using var text = new StringWriter();
                textFormatter.Format(logEvent, text);
                var formatted = text.ToString().Trim();
                if (logEventLimitBytes == null || Encoding.UTF8.GetByteCount(formatted) <= logEventLimitBytes)
                    events.Add(formatted);
            }

            using var body = new StringWriter();
            batchFormatter.Format(events, body);
            using var content = new MemoryStream(Encoding.UTF8.GetBytes(body.ToString()));
            using var response = await httpClient.PostAsync(requestUri, content, CancellationToken.None);
            response.EnsureSuccessStatusCode();
        }
    }
}

namespace Serilog
{
    public static class HttpLoggerConfigurationExtensions
    {
        /// <summary>
        /// This stub ignores queueLimitBytes, batchSizeLimitBytes and flushOnClose, unlike
        /// Serilog.Sinks.Http, which uses them to bound the queued bytes, cap each batch's bytes
        /// and send what remains when the logger closes. A null textFormatter gives Serilog's
        /// JsonFormatter here, while Serilog.Sinks.Http defaults to its own
        /// NormalRenderedTextFormatter.
        /// </summary>
        public static LoggerConfiguration Http(this LoggerSinkConfiguration sinkConfiguration, string requestUri,
            long? queueLimitBytes, long? logEventLimitBytes, int? logEventsInBatchLimit, long? batchSizeLimitBytes,
            TimeSpan? period, bool flushOnClose, ITextFormatter? textFormatter, IBatchFormatter? batchFormatter,
            LogEventLevel restrictedToMinimumLevel, LoggingLevelSwitch? levelSwitch, IHttpClient? httpClient,
            IConfiguration? configuration)
        {
            // configuration only sets up a caller's own IHttpClient; the stand-in's client needs none.
            var sink = new HttpSink(requestUri, logEventLimitBytes, textFormatter ?? new JsonFormatter(),
                batchFormatter ?? new ArrayBatchFormatter(), httpClient ?? new JsonHttpClient());
            var options = new BatchingOptions
            {
                BatchSizeLimit = logEventsInBatchLimit ?? 1000,
                BufferingTimeLimit = period ?? TimeSpan.FromSeconds(2)
            };
            return sinkConfiguration.Sink(sink, options, restrictedToMinimumLevel, levelSwitch);
        }
    }
}
