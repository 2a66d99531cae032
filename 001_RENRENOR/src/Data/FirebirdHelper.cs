/*
 * Data access to a SAGA company database (Firebird). SAGA keeps each company in its own .FDB file
 * and opens it through the embedded engine; here the same connection can also go through a
 * Firebird server when the setting RENRENOR_FB_SERVER (environment) names one, which is how the
 * program runs on Linux against Debian's Firebird. The client library comes from
 * FirebirdEmbeddedRuntime.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using FirebirdSql.Data.FirebirdClient;

namespace Saga.Manager.Data
{
    public static class FirebirdEmbeddedRuntime
    {
        /// <summary>Environment setting that points at the Firebird client library.</summary>
        public const string ClientLibraryVariable = "RENRENOR_FBCLIENT";

        private static string? _clientPath;

        /// <summary>
        /// Resolves the client library once, so that every later connection uses the same one.
        /// </summary>
        public static void EnsureRuntime() => _clientPath ??= Resolve();

        /// <summary>
        /// The Firebird client library: the setting when given, else fbclient.dll beside the
        /// program on Windows, else the system's libfbclient; null leaves the choice to the driver.
        /// </summary>
        public static string? GetFbClientPath()
        {
            EnsureRuntime();
            return _clientPath;
        }

        private static string? Resolve()
        {
            var configured = Environment.GetEnvironmentVariable(ClientLibraryVariable);
            if (!string.IsNullOrWhiteSpace(configured)) return configured;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var local = Path.Combine(AppContext.BaseDirectory, "fbclient.dll");
                return File.Exists(local) ? local : null;
            }
            foreach (var dir in new[] { "/usr/lib/x86_64-linux-gnu", "/usr/lib64", "/usr/lib" })
            {
                var lib = Path.Combine(dir, "libfbclient.so.2");
                if (File.Exists(lib)) return lib;
            }
            return null;
        }
    }

    public static class FirebirdHelper
    {
        /// <summary>Environment setting naming a Firebird server; unset means the embedded engine.</summary>
        public const string ServerVariable = "RENRENOR_FB_SERVER";

        public static string BuildConnectionString(string dbPath, string? clientLibrary = null)
        {
            var server = Environment.GetEnvironmentVariable(ServerVariable);
            var builder = new FbConnectionStringBuilder
            {
                Database = dbPath,
                UserID = Environment.GetEnvironmentVariable("RENRENOR_FB_USER") ?? "SYSDBA",
                Password = Environment.GetEnvironmentVariable("RENRENOR_FB_PASSWORD") ?? "masterkey",
                Charset = "UTF8",
                Pooling = false,
            };
            if (string.IsNullOrWhiteSpace(server))
            {
                builder.ServerType = FbServerType.Embedded;
            }
            else
            {
                builder.DataSource = server;
            }
            var client = clientLibrary ?? FirebirdEmbeddedRuntime.GetFbClientPath();
            if (!string.IsNullOrWhiteSpace(client)) builder.ClientLibrary = client;
            return builder.ToString();
        }

        /// <summary>An open connection to the company database.</summary>
        public static FbConnection CreateEmbedded(string dbPath, string? clientLibrary)
        {
            var conn = new FbConnection(BuildConnectionString(dbPath, clientLibrary));
            conn.Open();
            return conn;
        }

        public static FbConnection OpenEmbedded(string dbPath) => CreateEmbedded(dbPath, null);

        public static int ScalarInt(FbConnection conn, string sql)
        {
            using var cmd = new FbCommand(sql, conn);
            return Convert.ToInt32(cmd.ExecuteScalar() ?? 0);
        }

        /// <summary>The next free note number of the cash register (REGISTRU.ID_NOTA).</summary>
        public static long GetNextIdNota(FbConnection conn, FbTransaction tx)
        {
            using var cmd = new FbCommand("SELECT COALESCE(MAX(ID_NOTA), 0) + 1 FROM REGISTRU", conn, tx);
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Adds the account to CONTURI when it is not there yet; a blank account is left alone.
        /// </summary>
        public static void EnsureCont(FbConnection conn, FbTransaction tx, string? cont, string? denumire, string? tip)
        {
            if (string.IsNullOrWhiteSpace(cont)) return;
            using var check = new FbCommand("SELECT COUNT(*) FROM CONTURI WHERE TRIM(CONT) = @CONT", conn, tx);
            check.Parameters.AddWithValue("@CONT", cont.Trim());
            if (Convert.ToInt32(check.ExecuteScalar()) > 0) return;
            using var insert = new FbCommand("INSERT INTO CONTURI (CONT, DENUMIRE, TIP) VALUES (@CONT, @DENUMIRE, @TIP)", conn, tx);
            insert.Parameters.AddWithValue("@CONT", cont.Trim());
            insert.Parameters.AddWithValue("@DENUMIRE", denumire ?? cont.Trim());
            insert.Parameters.AddWithValue("@TIP", tip ?? "");
            insert.ExecuteNonQuery();
        }
    }
}
