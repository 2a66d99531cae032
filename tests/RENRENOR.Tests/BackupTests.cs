/*
 * Tests local backups of company Firebird databases, checking and restoring them, uploading them
 * over SFTP, and the rule that decides when a scheduled run is due. NewCompany builds a SAGA-style
 * root with one company folder and a seeded BAZA.FDB. That company is fed to BackupService,
 * BackupRestoreService and BackupSchedulerService, and ReadArticole reads the restored rows back
 * for comparison. SFTP connection details come from the RENRENOR_SFTP_* environment variables,
 * with local defaults.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Core;
using RENRENOR.Infrastructure.Backup;
using RENRENOR.Infrastructure.Settings;
using Renci.SshNet;
using Xunit;

namespace RENRENOR.Tests;

/// <summary>
/// Backups of company databases on the Firebird server of .ci/run, and the SFTP stand-in
/// (stubs/sftp/start.sh) for the VPS.
/// </summary>
public class BackupTests
{
    /// <summary>
    /// Each call gets a random eight-character remote folder, so uploads from different tests are
    /// unlikely to meet. The password and port arguments override the environment so that a test
    /// can force a failed connection.
    /// </summary>
    private static VpsConnectionOptions Vps(string? password = null, int? port = null) => new()
    {
        Host = Environment.GetEnvironmentVariable("RENRENOR_SFTP_HOST") ?? "localhost",
        Port = port ?? int.Parse(Environment.GetEnvironmentVariable("RENRENOR_SFTP_PORT") ?? "2222"),
        Username = Environment.GetEnvironmentVariable("RENRENOR_SFTP_USER") ?? "renrenor",
        Password = password ?? Environment.GetEnvironmentVariable("RENRENOR_SFTP_PASSWORD") ?? "renrenor-sftp",
        RemotePath = "/backups/saga/t" + Guid.NewGuid().ToString("N")[..8],
    };

    /// <summary>A SAGA root with one company whose database holds three ARTICOLE rows.</summary>
    private static (string Root, SagaCompany Company) NewCompany()
    {
        var root = TestEnvironment.NewFolder("backup-root-");
        var code = "F" + Guid.NewGuid().ToString("N")[..8];
        Directory.CreateDirectory(Path.Combine(root, code));
        var db = Path.Combine(root, code, "BAZA.FDB");
        TestEnvironment.NewDatabase(db, "CREATE TABLE ARTICOLE (COD VARCHAR(20), DENUMIRE VARCHAR(60))");
        using var con = FirebirdHelper.OpenEmbedded(db);
        foreach (var (cod, den) in new[] { ("A1", "Șurub"), ("A2", "Piuliță"), ("A3", "Șaibă") })
        {
            using var insert = new FbCommand("INSERT INTO ARTICOLE (COD, DENUMIRE) VALUES (@C, @D)", con);
            insert.Parameters.AddWithValue("@C", cod);
            insert.Parameters.AddWithValue("@D", den);
            insert.ExecuteNonQuery();
        }
        return (root, new SagaCompany { Code = code, Name = "Firma " + code, DatabasePath = db });
    }

    private static List<string> ReadArticole(string db)
    {
        using var con = FirebirdHelper.OpenEmbedded(db);
        // Joining the two columns and ordering by COD gives one comparable string per row,
        // whatever order the rows are stored in.
        using var cmd = new FbCommand("SELECT COD || '|' || DENUMIRE FROM ARTICOLE ORDER BY COD", con);
        using var r = cmd.ExecuteReader();
        var rows = new List<string>();
        while (r.Read()) rows.Add(r.GetString(0));
        return rows;
    }

    [Fact]
    public void Backup_ThenTest_Succeeds_AndStatusFindsTheArchive()
    {
        var (root, company) = NewCompany();

        var zip = BackupService.CreateBackup(root, company);
        var result = BackupRestoreService.TestArchive(zip);

        Assert.True(result.Success, result.Message);
        Assert.Equal(3, result.Articole);
        // ScanStatus must find the zip that was just written and report it as the company's latest
        // backup.
        var status = Assert.Single(BackupService.ScanStatus(root, [company]));
        Assert.True(status.HasBackup);
        Assert.Equal(zip, status.LastBackupFilePath);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CorruptBackup_FailsTheTest(bool zipWithGarbageDatabase)
    {
        var zip = Path.Combine(Directory.CreateTempSubdirectory("backup-bad-").FullName, "X__20260101_120000.zip");
        // The random bytes become either the whole archive or the database entry inside a valid
        // zip. Both the unzip step and the database check must therefore report failure with a
        // message instead of throwing.
        var garbage = RandomNumberGenerator.GetBytes(64 * 1024);
        if (zipWithGarbageDatabase)
        {
            using var archive = ZipFile.Open(zip, ZipArchiveMode.Create);
            using var entry = archive.CreateEntry(BackupRestoreService.ArchivedDbEntryName).Open();
            entry.Write(garbage);
        }
        else
        {
            File.WriteAllBytes(zip, garbage);
        }

        var result = BackupRestoreService.TestArchive(zip);

        Assert.False(result.Success);
        Assert.False(string.IsNullOrWhiteSpace(result.Message));
    }

    [Fact]
    public void RestoreToSafeFolder_GivesADatabaseWithTheSameRows_AndLeavesLiveUntouched()
    {
        var (root, company) = NewCompany();
        var zip = BackupService.CreateBackup(root, company);
        // Hashing the live file before the restore lets the test show afterwards that the restore
        // never wrote to it.
        var liveHash = SHA256.HashData(File.ReadAllBytes(company.DatabasePath));

        var folder = BackupRestoreService.BuildSafeRestoreFolder(root, BackupService.GetCompanyKey(company));
        var result = BackupRestoreService.RestoreToFolder(zip, folder);

        Assert.True(result.Success, result.Message);
        Assert.StartsWith(Path.Combine(root, BackupRestoreService.RestoreFolderName), result.DestinationPath);
        Assert.Equal(liveHash, SHA256.HashData(File.ReadAllBytes(company.DatabasePath)));
        Assert.Equal(["A1|Șurub", "A2|Piuliță", "A3|Șaibă"], ReadArticole(result.DestinationPath!));
    }

    [Fact]
    public void BackupToVps_LandsInTheStandIn_AndCloudIndexListsIt()
    {
        var (root, company) = NewCompany();
        var vps = Vps();

        var run = BackupSchedulerService.RunBackups(root, [company], 2, vps);

        Assert.Empty(run.Errors);
        Assert.Equal(1, run.Uploaded);
        var key = BackupService.GetCompanyKey(company);
        // The entry is read back through CloudBackupIndex.Load, so the upload must have recorded
        // its remote path under the company key.
        var entry = CloudBackupIndex.Load()[key];
        var local = Assert.Single(Directory.GetFiles(BackupService.GetBackupRoot(root), "*.zip"));
        Assert.Equal(vps.RemotePath + "/" + Path.GetFileName(local), entry.RemotePath);
        using var sftp = new SftpClient(vps.Host, vps.Port, vps.Username, vps.Password);
        sftp.Connect();
        // Comparing the remote file size with the local zip's length checks that the whole archive
        // was transferred.
        Assert.Equal(new FileInfo(local).Length, sftp.GetAttributes(entry.RemotePath).Size);
        Assert.True(Assert.Single(BackupService.ScanStatus(root, [company])).HasCloudBackup);
    }

    [Theory]
    [InlineData(null, null, true)]
    [InlineData("parola-gresita", null, false)]
    [InlineData(null, 1, false)]
    public void VpsConnectionTest_ReportsConnectedOrTheError(string? password, int? port, bool expected)
    {
        // The cases are the configured credentials, a wrong password, and port 1, where the SFTP
        // server is not listening. Both failures must come back as a message rather than an
        // exception.
        var (success, message) = SftpBackupService.TestConnection(Vps(password, port));

        Assert.Equal(expected, success);
        Assert.StartsWith(expected ? "Conectat" : "Conexiune eșuată", message);
    }

    [Theory]
    [InlineData(false, null, 1, false)]
    [InlineData(true, null, 1, true)]
    [InlineData(true, 25, 1, true)]
    [InlineData(true, 2, 1, false)]
    [InlineData(true, 72, 7, false)]
    public void Schedule_IsDueAfterTheIntervalSinceTheLastRun(bool enabled, int? hoursSinceLast, int days, bool expected)
    {
        // Worked cases against a fixed UTC noon: a disabled schedule is never due and no previous
        // run means due at once. With a one-day interval, 25 hours since the last run is due and 2
        // hours is not. With a seven-day interval, 72 hours is not due.
        var now = new DateTime(2026, 12, 25, 12, 0, 0, DateTimeKind.Utc);
        var settings = new AppSettings
        {
            BackupScheduleEnabled = enabled,
            BackupScheduleIntervalDays = days,
            LastScheduledBackupUtc = hoursSinceLast is { } h ? now.AddHours(-h) : null,
        };

        Assert.Equal(expected, BackupSchedulerService.IsDue(settings, now));
    }
}
