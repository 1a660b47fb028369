/*
 * Registers OpenTelemetry tracing and metrics for a service when both Telemetry:ServiceName and
 * Telemetry:Url are configured, and otherwise leaves the collection unchanged. Incoming ASP.NET
 * Core requests, outgoing HttpClient calls, Entity Framework Core commands and Redis calls are
 * traced, and runtime metrics are collected. Traces go to the configured URL through TraceExporter
 * and metrics through MetricExporter. Request spans are enriched by EnrichWithHttpRequest, which
 * tags module and device headers, a user id read from a bearer JWT, and a query string whose
 * sensitive parameters GetSanitizedQueryString and IsSensitiveQueryParameter redact.
 */
using Syretor.Util.OpenTelemetry;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry;
using OpenTelemetry.Instrumentation.AspNetCore;
using OpenTelemetry.Instrumentation.EntityFrameworkCore;
using OpenTelemetry.Instrumentation.Http;
using OpenTelemetry.Instrumentation.StackExchangeRedis;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using System.IdentityModel.Tokens.Jwt;
using System.Diagnostics;

namespace Syretor.Util
{
    public static class OpenTelemetryExtensions
    {
        /// <summary>
        /// A null serviceVersion is reported as "unknown", and the machine name serves as the
        /// instance id so spans from different hosts of the same service can be told apart.
        /// </summary>
        public static IServiceCollection AddSyretorOpenTelemetry(
            this IServiceCollection services,
            string? serviceVersion = null)
        {
            var serviceName = Comum.GetParameterByKey("Telemetry:ServiceName");
            var urlTelemetry = Comum.GetParameterByKey("Telemetry:Url");

            if (string.IsNullOrWhiteSpace(serviceName) || string.IsNullOrWhiteSpace(urlTelemetry))
                 return services;

            var version = serviceVersion ?? "unknown";
            services.AddHttpClient();

            services.AddOpenTelemetry()
               .ConfigureResource(resource =>
               {
                   resource
                       .AddService(
                           serviceName: serviceName,
                           serviceVersion: version,
                           serviceInstanceId: Environment.MachineName)
                       .AddTelemetrySdk()
                       .AddEnvironmentVariableDetector();
               })
               .WithTracing(tracing =>
               {
                   tracing
                       .AddAspNetCoreInstrumentation(options =>
                       {
                           // Unhandled request exceptions are recorded as span events, and their
                           // message is also copied to a custom tag below.
                           options.RecordException = true;

                           options.EnrichWithHttpRequest = (activity, httpRequest) =>
                           {
                               EnrichWithHttpRequest(activity, httpRequest);
                           };

                           options.EnrichWithHttpResponse = (activity, httpResponse) =>
                           {
                               activity.AddTag("custom.http_response.content_type", httpResponse.ContentType);
                           };

                           options.EnrichWithException = (activity, exception) =>
                           {
                               activity.AddTag("custom.http_exception.exception_message", exception.Message);
                           };
                       })
                       .AddHttpClientInstrumentation(options =>
                       {
                           options.RecordException = true;
                       })
                       .AddEntityFrameworkCoreInstrumentation(options =>
                       {
                           // The full text of SQL commands and stored procedure calls is recorded
                           // on each database span.
                           options.SetDbStatementForText = true;
                           options.SetDbStatementForStoredProcedure = true;

                           options.EnrichWithIDbCommand = (activity, command) =>
                           {
                               // Marking the activity as all-data-requested makes it record tags,
                               // so the command timeout tag is kept on the span.
                               activity.IsAllDataRequested = true;
                               activity.SetTag("custom.entity_framework.command_timeout", command.CommandTimeout);
                           };
                       })
                       .AddRedisInstrumentation(options =>
                       {
                           options.SetVerboseDatabaseStatements = true;
                           // Redis spans are collected and flushed every second, with full command
                           // text.
                           options.FlushInterval = TimeSpan.FromSeconds(1);
                       })
                       .AddSource(serviceName)
                       .AddProcessor(sp =>
                           new BatchActivityExportProcessor(
                               new TraceExporter(urlTelemetry, sp)));
               })
               .WithMetrics(metrics =>
               {
                   metrics
                       .AddRuntimeInstrumentation()
                       .AddReader(sp =>
                           new PeriodicExportingMetricReader(
                               new MetricExporter(urlTelemetry, sp)));
               });

            return services;
        }

        /// <summary>
        /// Tags are added only for non-empty values. The Authorization step runs last, so its early
        /// return leaves the query-string and header tags already in place.
        /// </summary>
        internal static void EnrichWithHttpRequest(Activity activity, HttpRequest httpRequest)
        {
            var sanitizedQueryString = GetSanitizedQueryString(httpRequest);
            if (!string.IsNullOrWhiteSpace(sanitizedQueryString))
                activity.AddTag("custom.http_request.query_string", sanitizedQueryString);

            var idModulo = httpRequest.Headers["id_modulo"].ToString();
            if (!string.IsNullOrWhiteSpace(idModulo))
                activity.AddTag("custom.http_request.id_modulo", idModulo);

            var deviceInfo = httpRequest.Headers["device-info"].ToString();
            if (!string.IsNullOrWhiteSpace(deviceInfo))
                activity.AddTag("custom.http_request.device_info", deviceInfo);

            var authorization = httpRequest.Headers.Authorization.ToString();
            if (!string.IsNullOrWhiteSpace(authorization))
            {
                // For "Bearer abc.def.ghi" the token is "abc.def.ghi"; a header without a space
                // yields no id_pessoa tag.
                var split = authorization.Split(' ');

                if (split.Length < 2)
                    return;

                var token = split[1];

                var handler = new JwtSecurityTokenHandler();
                
                // ReadToken only decodes the token without validating its signature or expiry, so
                // the id_pessoa claim is tagged as presented.
                if (handler.CanReadToken(token))
                {
                    var jwt = handler.ReadToken(token) as JwtSecurityToken;
                    if (jwt is not null)
                    {
                        var idPessoa = jwt.Claims.FirstOrDefault(x => x.Type == "id_pessoa")?.Value;
                        if (!string.IsNullOrWhiteSpace(idPessoa))
                            activity.AddTag("custom.http_request.id_pessoa", idPessoa);
                    }
                }
            }
        }

        /// <summary>
        /// The query string is rebuilt from the parsed pairs, one pair per value, with keys and
        /// values percent-encoded. For example "?access_token=abc&amp;page=2" becomes
        /// "?access_token=%5BREDACTED%5D&amp;page=2".
        /// </summary>
        private static string GetSanitizedQueryString(HttpRequest httpRequest)
        {
            if (!httpRequest.QueryString.HasValue)
                return string.Empty;

            var sanitizedParameters = new List<string>();

            foreach (var (key, values) in httpRequest.Query)
            {
                var isSensitive = IsSensitiveQueryParameter(key);

                foreach (var value in values)
                {
                    var sanitizedValue = isSensitive ? "[REDACTED]" : value ?? string.Empty;
                    sanitizedParameters.Add($"{Uri.EscapeDataString(key)}={Uri.EscapeDataString(sanitizedValue)}");
                }
            }

            return sanitizedParameters.Count == 0
                ? string.Empty
                : $"?{string.Join('&', sanitizedParameters)}";
        }

        private static bool IsSensitiveQueryParameter(string key)
        {
            // Underscores and hyphens are removed and the key is lowercased, so "Access-Token" and
            // "api_key" become "accesstoken" and "apikey" and match. "code" matches only as the
            // whole key, so "zipcode" stays visible.
            var normalized = key
                .Replace("_", string.Empty, StringComparison.Ordinal)
                .Replace("-", string.Empty, StringComparison.Ordinal)
                .ToLowerInvariant();

            return normalized.Contains("token", StringComparison.Ordinal)
                || normalized.Contains("password", StringComparison.Ordinal)
                || normalized.Contains("senha", StringComparison.Ordinal)
                || normalized.Contains("secret", StringComparison.Ordinal)
                || normalized.Contains("authorization", StringComparison.Ordinal)
                || normalized.Contains("apikey", StringComparison.Ordinal)
                || normalized.Equals("code", StringComparison.Ordinal);
        }
    }
}
