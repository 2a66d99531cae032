/*
 * Rows of the home page and of the activity report. HomeRankedItem is one line of a ranked list
 * (top companies, modules, CUIs, and the backup lists); OperationFrequencyRow counts one kind of
 * operation on one module; CompanyActivityRow sums up what was done for one company. OperationRecord
 * is one stored history entry and OperationSummary what OperationHistoryService.Summarize derives.
 */
using System;
using System.Collections.Generic;

namespace RENRENOR.Infrastructure.Reporting;

public sealed class HomeRankedItem
{
    public int Rank { get; set; }
    public string Name { get; set; } = "";
    public int Count { get; set; }
    /// <summary>Second line under the name (counts, dates).</summary>
    public string Detail { get; set; } = "";
}

public sealed class CompanyActivityRow
{
    public string CompanyName { get; set; } = "";
    public int Operations { get; set; }
    public int Exports { get; set; }
    public int Imports { get; set; }
    public int Failed { get; set; }
    public DateTime? LastOperationAt { get; set; }
    public string LastOperationText => LastOperationAt?.ToString("dd.MM.yyyy HH:mm") ?? "—";
}

public sealed class OperationFrequencyRow
{
    /// <summary>Kind and module, e.g. "Export INTRĂRI".</summary>
    public string Operation { get; set; } = "";
    public int Count { get; set; }
    public int Failed { get; set; }
    public string SuccessRateText => Count == 0 ? "—" : $"{100.0 * (Count - Failed) / Count:0.#}%";
}

public sealed class OperationRecord
{
    public DateTime At { get; set; }
    public string Kind { get; set; } = "";
    public string Module { get; set; } = "";
    public string? Company { get; set; }
    public bool Success { get; set; }
    public string? Details { get; set; }
    public long? ProcessedRecords { get; set; }
    public long? ProcessedBytes { get; set; }
    public double? DurationMs { get; set; }
}

public sealed class OperationSummary
{
    /// <summary>Every operation except the company scans.</summary>
    public int Total { get; set; }
    public int Failed { get; set; }
    public int Exports { get; set; }
    public int Imports { get; set; }
    public int CuiLookups { get; set; }
    public int Scans { get; set; }
    public long ProcessedBytes { get; set; }
    public double? SuccessRate => Total == 0 ? null : 100.0 * (Total - Failed) / Total;
    public OperationRecord? Last { get; set; }
    public List<string> ScannedCompanies { get; } = new();
    public List<HomeRankedItem> TopCompanies { get; } = new();
    public List<HomeRankedItem> TopModules { get; } = new();
    public List<HomeRankedItem> TopCuis { get; } = new();
    public List<OperationFrequencyRow> TopOperations { get; } = new();
    public List<CompanyActivityRow> CompanyActivity { get; } = new();
}
