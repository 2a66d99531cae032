/*
 * Reads the fiscal code (CUI) of each company from the SAGA configuration database (CONFIG.FDB
 * under the SAGA root), where every company is listed by the code that names its folder. Loading
 * never throws: a missing root, database or table gives an empty map, so the backup list simply
 * shows no fiscal code.
 */
using FirebirdSql.Data.FirebirdClient;
using Saga.Manager.Data;

namespace RENRENOR.Core;

public static class SagaCompanyFiscalCodeService
{
    public static Dictionary<string, string> LoadCodFiscalByCompanyCode(string? sagaRootPath)
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            var config = Path.Combine((sagaRootPath ?? "").Trim().TrimEnd('\\', '/'), "CONFIG.FDB");
            if (!File.Exists(config))
                return map;
            using var conn = FirebirdHelper.OpenEmbedded(config);
            using var cmd = new FbCommand("SELECT COD, COD_FISCAL FROM FIRME", conn);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var code = reader.IsDBNull(0) ? "" : Convert.ToString(reader.GetValue(0))!.Trim();
                var cui = reader.IsDBNull(1) ? "" : Convert.ToString(reader.GetValue(1))!.Trim();
                if (code.Length > 0 && cui.Length > 0)
                    map[code] = cui;
            }
        }
        catch
        {
            /* no configuration database or no company table: no fiscal codes */
        }
        return map;
    }

    public static string? Lookup(Dictionary<string, string> map, string? companyCode) =>
        companyCode != null && map.TryGetValue(companyCode.Trim(), out var cui) ? cui : null;
}
