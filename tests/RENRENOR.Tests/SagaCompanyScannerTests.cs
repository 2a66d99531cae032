/*
 * Builds a root folder where only subfolders holding BAZA.FDB count as companies, and checks that
 * Scan returns them ordered by code with their database path.
 */
using RENRENOR.Core;
using Xunit;

namespace RENRENOR.Tests;

public class SagaCompanyScannerTests
{
    [Fact]
    public void Scan_FindsEachFolderWithADatabase_AndSkipsTheOthers()
    {
        var root = Directory.CreateTempSubdirectory("saga-root-").FullName;
        // A database file directly in the root does not make a company.
        File.WriteAllText(Path.Combine(root, "CONFIG.FDB"), "");
        // Folders are created in reverse order, so the expected order shows Scan sorts the codes.
        foreach (var code in new[] { "0002", "0001" })
        {
            Directory.CreateDirectory(Path.Combine(root, code));
            File.WriteAllText(Path.Combine(root, code, "BAZA.FDB"), "");
        }
        Directory.CreateDirectory(Path.Combine(root, "Docs"));
        File.WriteAllText(Path.Combine(root, "Docs", "readme.txt"), "");

        var companies = new SagaCompanyScanner().Scan(root);

        Assert.Equal(new[] { "0001", "0002" }, companies.Select(c => c.Code));
        Assert.Equal(Path.Combine(root, "0001", "BAZA.FDB"), companies[0].DatabasePath);
    }
}
