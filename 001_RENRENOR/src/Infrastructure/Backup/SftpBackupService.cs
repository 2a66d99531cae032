/*
 * Sends backup archives to the SFTP host of the settings (the "VPS") through SSH.NET and tests the
 * connection to it. Host, port, user, password or private key and remote folder come from the
 * settings page. Upload creates the remote folder when it is missing, writes under a ".part" name
 * and renames it when complete, then records the upload in CloudBackupIndex under the company key.
 * TestConnection never throws: it reports connected or the error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;

namespace RENRENOR.Infrastructure.Backup;

public sealed class VpsConnectionOptions
{
    public string Host { get; set; } = "";
    public int Port { get; set; } = 22;
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string PrivateKeyPath { get; set; } = "";
    public string RemotePath { get; set; } = "/backups/saga";
}

public static class SftpBackupService
{
    public static (bool Success, string Message) TestConnection(VpsConnectionOptions options)
    {
        try
        {
            using var client = Connect(options);
            var folder = EnsureRemoteFolder(client, options.RemotePath);
            return (true, $"Conectat la {options.Host}:{options.Port} · folderul {folder} este accesibil.");
        }
        catch (Exception ex)
        {
            return (false, "Conexiune eșuată: " + ex.Message);
        }
    }

    /// <summary>Returns the remote path of the uploaded archive; errors propagate.</summary>
    public static string Upload(VpsConnectionOptions options, string zipPath, string companyKey, Action<string>? log = null)
    {
        using var client = Connect(options);
        var folder = EnsureRemoteFolder(client, options.RemotePath);
        var remote = folder.TrimEnd('/') + "/" + Path.GetFileName(zipPath);
        log?.Invoke($"VPS: încărcare {Path.GetFileName(zipPath)} pe {options.Host}…");
        using (var input = File.OpenRead(zipPath))
        {
            client.UploadFile(input, remote + ".part", true);
        }

        if (client.Exists(remote))
        {
            client.DeleteFile(remote);
        }

        client.RenameFile(remote + ".part", remote);
        CloudBackupIndex.Record(companyKey, DateTime.Now, remote);
        log?.Invoke("VPS: arhivă încărcată — " + remote);
        return remote;
    }

    /// <summary>The private key, when set, is tried before the password.</summary>
    private static SftpClient Connect(VpsConnectionOptions o)
    {
        if (string.IsNullOrWhiteSpace(o.Host) || string.IsNullOrWhiteSpace(o.Username))
        {
            throw new InvalidOperationException("Completează host-ul și utilizatorul VPS în Setări.");
        }

        var user = o.Username.Trim();
        var methods = new List<AuthenticationMethod>();
        if (!string.IsNullOrWhiteSpace(o.PrivateKeyPath))
        {
            methods.Add(new PrivateKeyAuthenticationMethod(user, new PrivateKeyFile(o.PrivateKeyPath.Trim())));
        }

        if (!string.IsNullOrEmpty(o.Password))
        {
            methods.Add(new PasswordAuthenticationMethod(user, o.Password));
        }

        if (methods.Count == 0)
        {
            throw new InvalidOperationException("Completează parola sau cheia privată VPS în Setări.");
        }

        var info = new ConnectionInfo(o.Host.Trim(), o.Port > 0 ? o.Port : 22, user, methods.ToArray())
        {
            Timeout = TimeSpan.FromSeconds(15),
        };
        var client = new SftpClient(info);
        try
        {
            client.Connect();
            return client;
        }
        catch
        {
            client.Dispose();
            throw;
        }
    }

    /// <summary>Creates each missing folder of the path, like mkdir -p; blank means the login folder.</summary>
    private static string EnsureRemoteFolder(SftpClient client, string? remotePath)
    {
        var path = (remotePath ?? "").Trim().Replace('\\', '/');
        if (path.Length == 0)
        {
            return ".";
        }

        var current = path.StartsWith('/') ? "" : ".";
        foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            current += "/" + part;
            if (!client.Exists(current))
            {
                client.CreateDirectory(current);
            }
        }

        return current.Length == 0 ? "/" : current;
    }
}
