/*
 * How many rows each transfer module would move for a company: the documents of the period in its
 * SAGA database (INTRARI, IESIRI, the bank and cash lines of REGISTRU, the foreign-currency
 * documents, BONURI, the finished-goods hand-overs of PRED_DET) and the whole of the FURNIZORI,
 * CLIENTI and ARTICOLE lists. The keys are those of the operation cards. A module whose table is
 * missing or unreadable gets null, so one missing table does not hide the other counts.
 */
using System;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Services;
using Saga.Manager.Data;

namespace RENRENOR.Infrastructure.Reporting;

public static class ModuleCountService
{
    /// <summary>Card key, module name as on the cards, SQL, and whether the module counts the documents of a period.</summary>
    private static readonly (string Key, string Label, string Sql, bool Dated)[] Queries =
    {
        ("Intrari", "INTRĂRI", "SELECT COUNT(*) FROM INTRARI WHERE DATA BETWEEN @D1 AND @D2", true),
        ("Iesiri", "IEȘIRI", "SELECT COUNT(*) FROM IESIRI WHERE DATA BETWEEN @D1 AND @D2", true),
        ("JurnalBanca", "JURNAL BANCĂ", "SELECT COUNT(*) FROM REGISTRU WHERE DATA BETWEEN @D1 AND @D2 AND (CONT_D STARTING WITH @BANCA OR CONT_C STARTING WITH @BANCA)", true),
        ("RegistruCasa", "REGISTRU CASĂ", "SELECT COUNT(*) FROM REGISTRU WHERE DATA BETWEEN @D1 AND @D2 AND (CONT_D STARTING WITH @CASA OR CONT_C STARTING WITH @CASA)", true),
        ("IntrariValuta", "INTRĂRI VALUTĂ", "SELECT COUNT(*) FROM INTRARI WHERE " + ValutaFilter.Where, true),
        ("IesiriValuta", "IEȘIRI VALUTĂ", "SELECT COUNT(*) FROM IESIRI WHERE " + ValutaFilter.Where, true),
        ("ProductieBonuri", "BONURI DE CONSUM", "SELECT COUNT(*) FROM BONURI WHERE \"DATA\" BETWEEN @D1 AND @D2", true),
        ("ProductiePredari", "PRODUCȚIE (PF)", "SELECT COUNT(DISTINCT ID) FROM PRED_DET WHERE \"DATA\" BETWEEN @D1 AND @D2", true),
        ("Furnizori", "FURNIZORI", "SELECT COUNT(*) FROM FURNIZORI", false),
        ("Clienti", "CLIENTI", "SELECT COUNT(*) FROM CLIENTI", false),
        ("Articole", "ARTICOLE", "SELECT COUNT(*) FROM ARTICOLE", false),
    };

    public static IEnumerable<string> Keys
    {
        get { foreach (var q in Queries) yield return q.Key; }
    }

    public static bool IsDated(string key) => Array.Exists(Queries, q => q.Key == key && q.Dated);

    public static string Label(string key) => Array.Find(Queries, q => q.Key == key).Label ?? key;

    /// <summary>Counts per card key; throws only when the database cannot be opened.</summary>
    public static Dictionary<string, int?> Count(string dbPath, DateTime from, DateTime to)
    {
        var result = new Dictionary<string, int?>(StringComparer.Ordinal);
        using var conn = FirebirdHelper.OpenEmbedded(dbPath);
        foreach (var (key, _, sql, dated) in Queries)
        {
            try
            {
                using var cmd = new FbCommand(sql, conn);
                if (dated)
                {
                    cmd.Parameters.AddWithValue("@D1", from.Date);
                    cmd.Parameters.AddWithValue("@D2", to.Date);
                }
                if (sql.Contains("@BANCA")) cmd.Parameters.AddWithValue("@BANCA", "512");
                if (sql.Contains("@CASA")) cmd.Parameters.AddWithValue("@CASA", "531");
                if (sql.Contains("@LEI")) cmd.Parameters.AddWithValue("@LEI", "RON");
                result[key] = Convert.ToInt32(cmd.ExecuteScalar() ?? 0);
            }
            catch (FbException)
            {
                result[key] = null;
            }
        }

        return result;
    }
}
