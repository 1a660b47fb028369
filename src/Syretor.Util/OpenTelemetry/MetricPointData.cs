/*
 * Carries one metric data point: the start and end of its window, a value, string attributes, and
 * nullable histogram fields for the count, bucket counts, explicit bounds, minimum and maximum.
 */
using System;
using System.Collections.Generic;

namespace Syretor.Util.OpenTelemetry
{
	public class MetricPointData
	{
		public DateTimeOffset StartTime { get; set; }
		public DateTimeOffset EndTime { get; set; }
		public double Value { get; set; }
		public Dictionary<string, string> Attributes { get; set; }
		public ulong? HistogramCount { get; set; }
		public List<ulong> HistogramBucketCounts { get; set; }
		public List<double> HistogramExplicitBounds { get; set; }
		public double? HistogramMin { get; set; }
		public double? HistogramMax { get; set; }
	}
}
