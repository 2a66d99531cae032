/*
 * Clones nomenclatures from a source company database into target company databases: ARTICOLE,
 * CLIENTI, FURNIZORI (keyed by COD) and the chart of accounts CONTURI (keyed by CONT), as chosen in
 * CloneOptions. A row whose key the target lacks is added; a row whose columns differ is updated;
 * rows only in the target stay. Only the columns both databases have are copied (computed columns
 * never); with PreserveArticolStock the STOC column of ARTICOLE is neither compared nor written.
 * Preview reports what a run would write; Run writes it, one transaction per target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Core;
using Saga.Manager.Data;

namespace RENRENOR.Infrastructure.Clone;

public sealed record CloneOptions(bool Articole, bool Clienti, bool Furnizori, bool Conturi, bool PreserveArticolStock);

public static class CloneService
{
    private sealed record TableData(List<string> Columns, Dictionary<string, Dictionary<string, object?>> Rows);

    private static readonly (string Table, string Key, string Label)[] Tables =
    [
        ("ARTICOLE", "COD", "Articole"),
        ("CLIENTI", "COD", "Clienți"),
        ("FURNIZORI", "COD", "Furnizori"),
        ("CONTURI", "CONT", "Plan de conturi"),
    ];

    public static List<ClonePreviewRow> Preview(SagaCompany source, IEnumerable<SagaCompany> targets, CloneOptions options, Action<string>? log = null)
        => Process(source, targets, options, apply: false, log);

    /// <summary>Writes the rows that Preview lists and returns them.</summary>
    public static List<ClonePreviewRow> Run(SagaCompany source, IEnumerable<SagaCompany> targets, CloneOptions options, Action<string>? log = null)
        => Process(source, targets, options, apply: true, log);

    private static bool IsChosen(CloneOptions o, string table) => table switch
    {
        "ARTICOLE" => o.Articole,
        "CLIENTI" => o.Clienti,
        "FURNIZORI" => o.Furnizori,
        _ => o.Conturi,
    };

    private static List<ClonePreviewRow> Process(SagaCompany source, IEnumerable<SagaCompany> targets, CloneOptions options, bool apply, Action<string>? log)
    {
        var chosen = Tables.Where(t => IsChosen(options, t.Table)).ToList();
        var sourceData = new Dictionary<string, TableData?>();
        using (var src = FirebirdHelper.OpenEmbedded(source.DatabasePath))
        {
            foreach (var t in chosen)
            {
                sourceData[t.Table] = ReadTable(src, null, t.Table, t.Key);
                if (sourceData[t.Table] is null) log?.Invoke($"{t.Label}: tabela {t.Table} lipsește în sursă.");
            }
        }

        var rows = new List<ClonePreviewRow>();
        foreach (var target in targets)
        {
            if (string.Equals(target.DatabasePath, source.DatabasePath, StringComparison.OrdinalIgnoreCase)) continue;
            using var dst = FirebirdHelper.OpenEmbedded(target.DatabasePath);
            using var tx = dst.BeginTransaction();
            var written = 0;
            foreach (var t in chosen)
            {
                if (sourceData[t.Table] is not { } s) continue;
                if (ReadTable(dst, tx, t.Table, t.Key) is not { } d)
                {
                    log?.Invoke($"{target.Name}: tabela {t.Table} lipsește; {t.Label} nu se copiază.");
                    continue;
                }
                var skip = options.PreserveArticolStock && t.Table == "ARTICOLE" ? "STOC" : null;
                var columns = s.Columns.Where(c => c != skip && d.Columns.Contains(c)).ToList();
                foreach (var (key, srcRow) in s.Rows)
                {
                    List<string>? changed = null;
                    if (d.Rows.TryGetValue(key, out var dstRow))
                    {
                        changed = columns.Where(c => c != t.Key && Normalize(srcRow[c]) != Normalize(dstRow[c])).ToList();
                        if (changed.Count == 0) continue;
                    }
                    rows.Add(new ClonePreviewRow
                    {
                        TargetName = target.Name,
                        Nomenclator = t.Label,
                        Cod = key,
                        Denumire = srcRow.TryGetValue("DENUMIRE", out var den) ? Normalize(den) ?? "" : "",
                        Action = changed is null ? "Adăugare" : "Actualizare",
                        Details = changed is null ? "" : "Diferă: " + string.Join(", ", changed),
                    });
                    if (!apply) continue;
                    if (changed is null) Insert(dst, tx, t.Table, columns, srcRow);
                    else Update(dst, tx, t.Table, t.Key, key, changed, srcRow);
                    written++;
                }
            }
            tx.Commit();
            if (apply) log?.Invoke($"{target.Name}: {written} rânduri scrise.");
        }
        return rows;
    }

    /// <summary>The table's stored columns and its rows by trimmed key; null when the table is missing.</summary>
    private static TableData? ReadTable(FbConnection con, FbTransaction? tx, string table, string key)
    {
        var columns = new List<string>();
        using (var meta = new FbCommand(
            "SELECT TRIM(RF.RDB$FIELD_NAME) FROM RDB$RELATION_FIELDS RF JOIN RDB$FIELDS F ON F.RDB$FIELD_NAME = RF.RDB$FIELD_SOURCE " +
            "WHERE RF.RDB$RELATION_NAME = @T AND F.RDB$COMPUTED_BLR IS NULL ORDER BY RF.RDB$FIELD_POSITION", con, tx))
        {
            meta.Parameters.AddWithValue("@T", table);
            using var r = meta.ExecuteReader();
            while (r.Read()) columns.Add(r.GetString(0));
        }
        if (!columns.Contains(key)) return null;

        var rows = new Dictionary<string, Dictionary<string, object?>>(StringComparer.Ordinal);
        using var cmd = new FbCommand($"SELECT {string.Join(", ", columns.Select(Quote))} FROM {table}", con, tx);
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            var row = new Dictionary<string, object?>(StringComparer.Ordinal);
            for (var i = 0; i < columns.Count; i++)
                row[columns[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            var k = Normalize(row[key])?.Trim();
            if (!string.IsNullOrEmpty(k)) rows.TryAdd(k, row);
        }
        return new TableData(columns, rows);
    }

    private static void Insert(FbConnection con, FbTransaction tx, string table, List<string> columns, Dictionary<string, object?> row)
    {
        using var cmd = new FbCommand(
            $"INSERT INTO {table} ({string.Join(", ", columns.Select(Quote))}) VALUES ({string.Join(", ", columns.Select((_, i) => "@P" + i))})", con, tx);
        for (var i = 0; i < columns.Count; i++)
            cmd.Parameters.AddWithValue("@P" + i, row[columns[i]] ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    private static void Update(FbConnection con, FbTransaction tx, string table, string keyColumn, string key, List<string> changed, Dictionary<string, object?> row)
    {
        using var cmd = new FbCommand(
            $"UPDATE {table} SET {string.Join(", ", changed.Select((c, i) => Quote(c) + " = @P" + i))} WHERE TRIM({Quote(keyColumn)}) = @K", con, tx);
        for (var i = 0; i < changed.Count; i++)
            cmd.Parameters.AddWithValue("@P" + i, row[changed[i]] ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@K", key);
        cmd.ExecuteNonQuery();
    }

    private static string Quote(string column) => "\"" + column.Replace("\"", "\"\"") + "\"";

    /// <summary>A comparable text of a value: CHAR padding dropped, numbers and dates invariant.</summary>
    private static string? Normalize(object? value) => value switch
    {
        null or DBNull => null,
        string s => s.TrimEnd(),
        byte[] b => Convert.ToBase64String(b),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };
}
