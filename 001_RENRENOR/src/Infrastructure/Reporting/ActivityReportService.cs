/*
 * The activity report of a period: the operation history summed up (what the report page shows)
 * and, for the selected company, a text file beside the history (folder "Rapoarte") with the
 * documents of the period per module read from the company's database, what the assistant did for
 * that company and the last operations. Without a company only the summary is made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RENRENOR.Core;

namespace RENRENOR.Infrastructure.Reporting;

public sealed class ActivityReport
{
    public OperationSummary Summary { get; init; } = new();
    /// <summary>The written file; null without a company.</summary>
    public string? FilePath { get; init; }
}

public static class ActivityReportService
{
    public static string ReportsFolder => Path.Combine(Path.GetDirectoryName(OperationHistoryService.FilePath)!, "Rapoarte");

    public static ActivityReport Generate(SagaCompany? company, DateTime from, DateTime to, string folder)
    {
        var entries = OperationHistoryService.Load(from, to);
        var summary = OperationHistoryService.Summarize(entries);
        if (company is null) return new ActivityReport { Summary = summary };

        var own = entries.Where(e => string.Equals(e.Company?.Trim(), company.Name.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
        var mine = OperationHistoryService.Summarize(own);
        var sb = new StringBuilder();
        sb.AppendLine("RAPORT DE ACTIVITATE");
        sb.AppendLine("Firmă: " + company.Name + (string.IsNullOrWhiteSpace(company.Code) ? "" : " (" + company.Code + ")"));
        sb.AppendLine("Bază de date: " + company.DatabasePath);
        sb.AppendLine($"Perioadă: {from:dd.MM.yyyy} – {to:dd.MM.yyyy}");
        sb.AppendLine($"Generat: {DateTime.Now:dd.MM.yyyy HH:mm}");
        sb.AppendLine();
        sb.AppendLine("Documente în baza de date:");
        try
        {
            foreach (var (key, count) in ModuleCountService.Count(company.DatabasePath, from, to))
                sb.AppendLine($"  {ModuleCountService.Label(key)}: " + (count is null ? "indisponibil"
                    : count + (ModuleCountService.IsDated(key) ? "" : " (total)")));
        }
        catch (Exception ex)
        {
            sb.AppendLine("  Baza de date nu a putut fi citită: " + ex.Message);
        }

        sb.AppendLine();
        sb.AppendLine($"Operații: {mine.Total} (exporturi {mine.Exports}, importuri {mine.Imports}, eșuate {mine.Failed})");
        foreach (var op in mine.TopOperations)
            sb.AppendLine($"  {op.Operation}: {op.Count} (reușite {op.SuccessRateText})");
        sb.AppendLine();
        sb.AppendLine("Ultimele operații:");
        foreach (var e in Enumerable.Reverse(own).Where(e => e.Kind != OperationHistoryService.ScanKind).Take(20))
            sb.AppendLine($"  {e.At:dd.MM.yyyy HH:mm}  {e.Kind} {e.Module}  {(e.Success ? "OK" : "EROARE: " + e.Details)}");

        Directory.CreateDirectory(folder);
        var name = string.Concat((string.IsNullOrWhiteSpace(company.Code) ? company.Name : company.Code)
            .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        var path = Path.Combine(folder, $"Raport_{name}_{from:yyyyMMdd}_{to:yyyyMMdd}.txt");
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        return new ActivityReport { Summary = summary, FilePath = path };
    }
}
