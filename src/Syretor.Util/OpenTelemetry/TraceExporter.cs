/*
 * Exports OpenTelemetry activities (spans) to a telemetry endpoint as one JSON array, following
 * the same blocking POST, standard-error logging and blank-URL-disables pattern as MetricExporter.
 * Each activity becomes a flat object of trace and span identifiers, timing, status, source and
 * tags. Spans of the exporter's own requests and of swagger paths are filtered out first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry;

namespace Syretor.Util.OpenTelemetry
{
	public class TraceExporter : BaseExporter<Activity>
	{
		private readonly HttpClient _httpClient;
		private readonly string _urlTelemetry;
		private const int HttpTimeoutSeconds = 2;
		private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

		public TraceExporter(string url, IServiceProvider serviceProvider)
			: this(url, CreateHttpClient(serviceProvider))
		{
		}

		public TraceExporter(string url, HttpClient httpClient)
		{
			this._urlTelemetry = url ?? string.Empty;
			this._httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
		}

		public override ExportResult Export(in Batch<Activity> batch)
		{
			if (string.IsNullOrWhiteSpace(this._urlTelemetry))
			{
				return ExportResult.Success;
			}

			var endpoint = $"{this._urlTelemetry.TrimEnd('/')}/api/Telemetry/Trace/Batch";
			var idSystem = GetIdSystem();
			var buildType = GetBuildType();
			var items = new List<object>();

			foreach (var activity in batch)
			{
				if (this.ShouldSkip(activity))
				{
					continue;
				}

				// EndTime is derived as local start plus Duration, e.g. a 10:00:00 start with 250
				// ms gives 10:00:00.250.
				var startTimeLocal = activity.StartTimeUtc.ToLocalTime();
				// DistinctBy keeps the first value of a repeated tag key, so ToDictionary cannot
				// throw on duplicates.
				items.Add(new
				{
					IdSistemaMonitor = idSystem,
					BuildType = buildType,
					OsDescription = Environment.OSVersion.VersionString,
					MachineName = Environment.MachineName,
					TraceId = activity.Context.TraceId.ToString(),
					SpanId = activity.Context.SpanId.ToString(),
					ParentSpanId = GetParentSpanId(activity),
					SpanName = activity.DisplayName,
					SpanKind = activity.Kind.ToString(),
					Sampled = activity.ActivityTraceFlags.ToString(),
					StatusCode = activity.Status.ToString(),
					StatusDescription = activity.StatusDescription,
					Duration = activity.Duration,
					StartTime = startTimeLocal,
					EndTime = startTimeLocal.Add(activity.Duration),
					ScopeName = activity.Source.Name,
					ScopeVersion = activity.Source.Version,
					Tags = activity.TagObjects.DistinctBy(t => t.Key).ToDictionary(t => t.Key, t => t.Value?.ToString())
				});
			}

			if (items.Count == 0)
			{
				return ExportResult.Success;
			}

			try
			{
				// Suppression stops this POST from creating an activity that would reach the
				// exporter again.
				using var suppression = SuppressInstrumentationScope.Begin();
				var payload = JsonSerializer.Serialize(new { Items = items }, JsonOptions);
				using var content = new StringContent(payload, Encoding.UTF8, "application/json");
				// Blocks on the async POST because Export must return synchronously.
				using var response = this._httpClient.PostAsync(endpoint, content).GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode)
				{
					Console.Error.WriteLine($"Falha ao exportar trace para {endpoint}. StatusCode={(int)response.StatusCode}.");
					return ExportResult.Failure;
				}

				return ExportResult.Success;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine($"Falha ao exportar trace para {endpoint}. {ex.Message}");
				return ExportResult.Failure;
			}
		}

		/// <summary>
		/// Runs only after the blank-URL check, so the Contains test never uses an empty URL, which
		/// would match every url.full value; swagger is matched case-insensitively anywhere in the
		/// path.
		/// </summary>
		private bool ShouldSkip(Activity activity)
		{
			//Evita a captura do envio para o próprio endpoint do exporter.
			if (activity.TagObjects.Any(a =>
			   a.Key == "url.full" &&
				a.Value != null &&
				a.Value.ToString().Contains(this._urlTelemetry, StringComparison.OrdinalIgnoreCase)))
			{
				return true;
			}

			//Evita a captura do swagger
			if (activity.TagObjects.Any(a =>
				a.Key == "url.path" &&
				a.Value != null &&
				a.Value.ToString().Contains("swagger", StringComparison.OrdinalIgnoreCase)))
			{
				return true;
			}

			return false;
		}

		private static string GetParentSpanId(Activity activity)
		{
			// Root spans have a default parent id, sent as null rather than a zero string.
			return activity.ParentSpanId != default ? activity.ParentSpanId.ToString() : null;
		}

		private static HttpClient CreateHttpClient(IServiceProvider serviceProvider)
		{
			// The two-second timeout bounds how long each blocking Export call can wait.
			var httpClient = serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient();
			httpClient.Timeout = TimeSpan.FromSeconds(HttpTimeoutSeconds);
			return httpClient;
		}

		private static int GetIdSystem()
		{
			try
			{
				// A missing, failing or non-numeric parameter yields 0.
				return int.TryParse(Comum.GetParameterByKey("IdSistemaMonitor"), out var idSystem) ? idSystem : 0;
			}
			catch
			{
				return 0;
			}
		}

		private static string GetBuildType()
		{
			return "Release";
		}
	}
}
