/*
 * Holds export metadata: version, type, timestamps, date range, source file, counts and notes. A
 * new instance defaults to version 1, the current local time and MinValue dates.
 */
using System;
using System.Collections.Generic;

namespace RENRENOR.Legacy.Wpf.Models;

public sealed class ExportManifest
{
	public int FormatVersion { get; set; } = 1;
	public string ExportType { get; set; } = "";
	public DateTime ExportedAt { get; set; } = DateTime.Now;
	public DateTime DateFrom { get; set; } = DateTime.MinValue;
	public DateTime DateTo { get; set; } = DateTime.MinValue;
	public string SourceDbFile { get; set; } = "";
	public int TotalCount { get; set; }
	public Dictionary<string, int> FileCounts { get; set; } = new();
	public string Notes { get; set; } = "";
}
