/*
 * Exports OpenTelemetry metric batches by flattening each metric's sum, gauge and histogram points
 * into plain objects and posting them as one JSON array to a telemetry endpoint. Export is
 * synchronous: it blocks on the POST, writes failures to standard error and returns
 * ExportResult.Failure instead of throwing from the request. A blank URL disables export. The
 * service-provider constructor takes its HttpClient from IHttpClientFactory with a two-second
 * timeout, then defers to the HttpClient constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry;
using OpenTelemetry.Metrics;

namespace Syretor.Util.OpenTelemetry
{
	public class MetricExporter : BaseExporter<Metric>
	{
		private readonly string _urlTelemetry;
		private readonly HttpClient _httpClient;
		private const int HttpTimeoutSeconds = 2;
		/// <summary>
		/// Web defaults give camelCase property names, so anonymous members such as MetricName
		/// serialize as "metricName".
		/// </summary>
		private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

		public MetricExporter(string url, IServiceProvider serviceProvider)
			: this(url, CreateHttpClient(serviceProvider))
		{
		}

		public MetricExporter(string url, HttpClient httpClient)
		{
			this._urlTelemetry = url ?? string.Empty;
			this._httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
		}

		public override ExportResult Export(in Batch<Metric> batch)
		{
			// With no URL configured, batches are dropped and reported as successes.
			if (string.IsNullOrWhiteSpace(this._urlTelemetry))
			{
				return ExportResult.Success;
			}

			var endpoint = $"{this._urlTelemetry.TrimEnd('/')}/api/Telemetry/Metric/Batch";
			var idSystem = GetIdSystem();
			var buildType = GetBuildType();
			var items = new List<object>();

			foreach (var metric in batch)
			{
				var points = new List<MetricPointData>();
				foreach (var point in metric.GetMetricPoints())
				{
					// Non-histogram types leave the histogram fields null, so they serialize as
					// null next to the sum or gauge value.
					double value = 0;
					ulong? histogramCount = null;
					List<ulong> histogramBucketCounts = null;
					List<double> histogramExplicitBounds = null;
					double? histogramMin = null;
					double? histogramMax = null;

					switch (metric.MetricType)
					{
						case MetricType.LongSum:
						case MetricType.LongSumNonMonotonic:
							value = point.GetSumLong();
							break;

						case MetricType.DoubleSum:
						case MetricType.DoubleSumNonMonotonic:
							value = point.GetSumDouble();
							break;

						case MetricType.LongGauge:
							value = point.GetGaugeLastValueLong();
							break;

						case MetricType.DoubleGauge:
							value = point.GetGaugeLastValueDouble();
							break;

						// For histograms the value is the sum of recordings, with the count and
						// per-bucket counts sent alongside; checked casts make a negative count
						// throw instead of wrapping.
						case MetricType.Histogram:
							value = point.GetHistogramSum();
							histogramCount = checked((ulong)point.GetHistogramCount());
							histogramBucketCounts = new List<ulong>();
							histogramExplicitBounds = new List<double>();
							foreach (var bucket in point.GetHistogramBuckets())
							{
								histogramBucketCounts.Add(checked((ulong)bucket.BucketCount));
								// The final bucket's bound is +infinity and is left out, so there
								// is one fewer bound than counts, e.g. bounds [0, 5, 10] with four
								// counts.
								if (!double.IsPositiveInfinity(bucket.ExplicitBound))
								{
									histogramExplicitBounds.Add(bucket.ExplicitBound);
								}
							}

							// Min and max are only available when the instrument tracks them;
							// otherwise both stay null.
							if (point.TryGetHistogramMinMaxValues(out var min, out var max))
							{
								histogramMin = min;
								histogramMax = max;
							}
							break;

						// Unsupported types skip the point: continue here moves the inner foreach
						// on, not the switch.
						default:
							continue;
					}

					points.Add(new MetricPointData
					{
						StartTime = point.StartTime.ToLocalTime(),
						EndTime = point.EndTime.ToLocalTime(),
						Value = value,
						Attributes = GetPointAttributes(point),
						HistogramCount = histogramCount,
						HistogramBucketCounts = histogramBucketCounts,
						HistogramExplicitBounds = histogramExplicitBounds,
						HistogramMin = histogramMin,
						HistogramMax = histogramMax
					});
				}

				// A metric with no supported points is left out of the payload.
				if (points.Count == 0)
				{
					continue;
				}

				var meterTags = new Dictionary<string, string>();
				if (metric.MeterTags != null)
				{
					meterTags = metric.MeterTags.ToDictionary(t => t.Key, t => t.Value?.ToString());
				}

				items.Add(new
				{
					IdSistemaMonitor = idSystem,
					BuildType = buildType,
					OsDescription = Environment.OSVersion.VersionString,
					MachineName = Environment.MachineName,
					MetricName = metric.Name,
					MetricDescription = metric.Description,
					MeterName = metric.MeterName,
					MeterVersion = metric.MeterVersion,
					MetricUnit = metric.Unit,
					MetricType = metric.MetricType.ToString(),
					MeterTags = meterTags,
					Points = points
				});
			}

			// Nothing survived filtering, so no request is sent.
			if (items.Count == 0)
			{
				return ExportResult.Success;
			}

			try
			{
				// Suppression keeps the exporter's own HTTP call from producing telemetry that
				// would be fed back into export.
				using var suppression = SuppressInstrumentationScope.Begin();
				var payload = JsonSerializer.Serialize(new { Items = items }, JsonOptions);
				using var content = new StringContent(payload, Encoding.UTF8, "application/json");
				// Export is synchronous, so the async POST is awaited by blocking.
				using var response = this._httpClient.PostAsync(endpoint, content).GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode)
				{
					Console.Error.WriteLine($"Falha ao exportar metric para {endpoint}. StatusCode={(int)response.StatusCode}.");
					return ExportResult.Failure;
				}

				return ExportResult.Success;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine($"Falha ao exportar metric para {endpoint}. {ex.Message}");
				return ExportResult.Failure;
			}
		}

		private static HttpClient CreateHttpClient(IServiceProvider serviceProvider)
		{
			var httpClient = serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient();
			httpClient.Timeout = TimeSpan.FromSeconds(HttpTimeoutSeconds);
			return httpClient;
		}

		private static Dictionary<string, string> GetPointAttributes(MetricPoint point)
		{
			var attributes = new Dictionary<string, string>();
			foreach (var tag in point.Tags)
			{
				// Indexer assignment means a repeated tag key keeps its last value instead of
				// throwing.
				attributes[tag.Key] = tag.Value?.ToString();
			}

			return attributes;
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
