using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using FirebirdSql.Data.FirebirdClient;

namespace RENRENOR.Tests;

/// <summary>
/// Set once, before any test runs: the per-user app data folder (settings, stores) is a fresh temp
/// folder, so no test touches the real one and none moves it mid-run; company databases go through
/// the Firebird server of .ci/run, which runs as its own user, so what the tests and the program
/// make must be writable for it (umask 0, world-writable folders).
/// </summary>
internal static class TestEnvironment
{
    [DllImport("libc")] private static extern uint umask(uint mask);

    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("renrenor-appdata-").FullName);
        Environment.SetEnvironmentVariable(FirebirdHelper.ServerVariable, "localhost");
        umask(0);
    }

    /// <summary>A temp folder the Firebird server may write in.</summary>
    internal static string NewFolder(string prefix)
    {
        var dir = Directory.CreateTempSubdirectory(prefix).FullName;
        File.SetUnixFileMode(dir, (UnixFileMode)0x1FF);
        return dir;
    }

    /// <summary>A new database at db, with the statements run in it.</summary>
    internal static string NewDatabase(string db, params string[] statements)
    {
        FbConnection.CreateDatabase(FirebirdHelper.BuildConnectionString(db), overwrite: true);
        using var con = FirebirdHelper.OpenEmbedded(db);
        foreach (var sql in statements)
            using (var cmd = new FbCommand(sql, con)) cmd.ExecuteNonQuery();
        return db;
    }
}
