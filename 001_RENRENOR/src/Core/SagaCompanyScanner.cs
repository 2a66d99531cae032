/*
 * Finds the companies of a SAGA installation: each folder directly under the root that holds a
 * Firebird database (*.FDB) is one company; folders without one are skipped. The root's own
 * CONFIG.FDB is not a company. Companies come back ordered by folder name.
 */
namespace RENRENOR.Core;

public sealed class SagaCompanyScanner
{
    public List<SagaCompany> Scan(string root)
    {
        var list = new List<SagaCompany>();
        foreach (var dir in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
        {
            var db = Directory.GetFiles(dir)
                .Where(f => string.Equals(Path.GetExtension(f), ".fdb", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
            if (db is null)
                continue;
            var code = Path.GetFileName(dir);
            list.Add(new SagaCompany { Code = code, Name = code, DatabasePath = db });
        }
        return list;
    }
}
