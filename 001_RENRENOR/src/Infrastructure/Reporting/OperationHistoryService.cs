/*
 * History of the operations the assistant ran (exports, imports, company scans, CUI lookups), one
 * JSON line per operation in the per-user local app data folder. Record appends the entry and passes
 * the same data to TelemetryClient; Load reads the entries of a period back; Summarize counts and
 * ranks them for the home page and the activity report. A damaged line is skipped, and a history
 * that cannot be written never stops the operation that is being recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace RENRENOR.Infrastructure.Reporting;

public static class OperationHistoryService
{
    public const string ScanKind = "Scanare";
    /// <summary>Kind under which a CUI lookup is recorded; the CUI goes in the company field.</summary>
    public const string CuiLookupKind = "Verificare CUI";

    private static readonly object SyncRoot = new();

    public static string FilePath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RENRENOR", "operation-history.jsonl");

    public static void Record(
        string kind,
        string module,
        string? companyName,
        bool success,
        string? details = null,
        long? processedRecords = null,
        long? processedBytes = null,
        double? durationMs = null)
    {
        var entry = new OperationRecord
        {
            At = DateTime.Now,
            Kind = kind ?? "",
            Module = module ?? "",
            Company = companyName,
            Success = success,
            Details = details,
            ProcessedRecords = processedRecords,
            ProcessedBytes = processedBytes,
            DurationMs = durationMs,
        };
        try
        {
            lock (SyncRoot)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                File.AppendAllText(FilePath, JsonSerializer.Serialize(entry) + "\n", Encoding.UTF8);
            }
        }
        catch
        {
            // the history is informative only
        }

        TelemetryClient.Send(kind, module, success, details, companyName, processedRecords, processedBytes, durationMs);
    }

    /// <summary>Entries whose day lies between from and to (both ends included, either may be open), oldest first.</summary>
    public static List<OperationRecord> Load(DateTime? from = null, DateTime? to = null)
    {
        var list = new List<OperationRecord>();
        string[] lines;
        lock (SyncRoot)
        {
            if (!File.Exists(FilePath)) return list;
            try { lines = File.ReadAllLines(FilePath, Encoding.UTF8); }
            catch { return list; }
        }

        foreach (var line in lines)
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            OperationRecord? e;
            try { e = JsonSerializer.Deserialize<OperationRecord>(line); }
            catch (JsonException) { continue; }
            if (e is null) continue;
            if (from is { } f && e.At.Date < f.Date) continue;
            if (to is { } t && e.At.Date > t.Date) continue;
            list.Add(e);
        }

        return list.OrderBy(e => e.At).ToList();
    }

    /// <summary>
    /// Counts the entries and ranks companies, modules, CUIs and operations by how often they occur
    /// (most first, ties by name); the ranked lists keep the first <paramref name="top"/> places.
    /// </summary>
    public static OperationSummary Summarize(IEnumerable<OperationRecord> entries, int top = 5)
    {
        var s = new OperationSummary();
        var all = entries.ToList();
        var scans = all.Where(e => e.Kind == ScanKind).ToList();
        var ops = all.Where(e => e.Kind != ScanKind).ToList();

        s.Scans = scans.Count;
        s.ScannedCompanies.AddRange(scans.Select(e => e.Company ?? "").Where(n => n.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase));
        s.Total = ops.Count;
        s.Failed = ops.Count(e => !e.Success);
        s.Exports = ops.Count(e => e.Kind == "Export");
        s.Imports = ops.Count(e => e.Kind == "Import");
        s.CuiLookups = ops.Count(e => e.Kind == CuiLookupKind);
        s.ProcessedBytes = ops.Sum(e => e.ProcessedBytes ?? 0);
        s.Last = ops.OrderBy(e => e.At).LastOrDefault();

        var transfers = ops.Where(e => e.Kind != CuiLookupKind).ToList();
        s.TopCompanies.AddRange(Rank(transfers, e => e.Company, top, "operații"));
        s.TopModules.AddRange(Rank(transfers, e => e.Module, top, "operații"));
        s.TopCuis.AddRange(Rank(ops.Where(e => e.Kind == CuiLookupKind), e => e.Company, top, "verificări"));

        s.TopOperations.AddRange(transfers
            .GroupBy(e => (e.Kind + " " + e.Module).Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => new OperationFrequencyRow { Operation = g.Key, Count = g.Count(), Failed = g.Count(e => !e.Success) })
            .OrderByDescending(r => r.Count).ThenBy(r => r.Operation, StringComparer.CurrentCultureIgnoreCase)
            .Take(top));

        s.CompanyActivity.AddRange(transfers
            .Where(e => !string.IsNullOrWhiteSpace(e.Company))
            .GroupBy(e => e.Company!.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => new CompanyActivityRow
            {
                CompanyName = g.Key,
                Operations = g.Count(),
                Exports = g.Count(e => e.Kind == "Export"),
                Imports = g.Count(e => e.Kind == "Import"),
                Failed = g.Count(e => !e.Success),
                LastOperationAt = g.Max(e => e.At),
            })
            .OrderByDescending(r => r.Operations).ThenBy(r => r.CompanyName, StringComparer.CurrentCultureIgnoreCase));
        return s;
    }

    private static IEnumerable<HomeRankedItem> Rank(IEnumerable<OperationRecord> entries, Func<OperationRecord, string?> key, int top, string unit)
    {
        var rank = 0;
        return entries
            .Where(e => !string.IsNullOrWhiteSpace(key(e)))
            .GroupBy(e => key(e)!.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(g => (Name: g.Key, Count: g.Count()))
            .OrderByDescending(x => x.Count).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)
            .Take(top)
            .Select(x => new HomeRankedItem { Rank = ++rank, Name = x.Name, Count = x.Count, Detail = x.Count + " " + unit })
            .ToList();
    }
}
