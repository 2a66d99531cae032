/*
 * Copies per-user data from the app's earlier product name into the current locations: one local
 * app data folder, one roaming folder and one registry key under the current user. Existing files
 * and registry values are never overwritten, so repeated runs only fill gaps. The whole run is a
 * single try block, so an exception in an earlier step skips the later ones.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace RENRENOR.Infrastructure.Branding;

/// <summary>
/// Copies AppData/registry values from the pre-rebrand SagaManager name into RENRENOR without overwriting existing ones.
/// </summary>
public static class LegacyDataMigration
{
    public static void Run()
    {
        try
        {
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            CopyDirectory(Path.Combine(localAppData, "SAGA-MANAGER"), Path.Combine(localAppData, "RENRENOR"));

            var roamingAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            CopyDirectory(
                Path.Combine(roamingAppData, "Beltarel", "SagaManager"),
                Path.Combine(roamingAppData, "Beltarel", "Renrenor"));

            CopyRegistryValues(
                @"Software\Beltarel\SagaManager",
                @"Software\Beltarel\Renrenor");
        }
        catch
        {
            /* best-effort migration */
        }
    }

    /// <summary>
    /// Recreates the directory tree first, then copies each file whose target is missing; a missing
    /// source does nothing. Target paths are built by swapping the source prefix: for a source
    /// ...\OLD and a file ...\OLD\sub\a.json, the target is destination + \sub\a.json.
    /// </summary>
    private static void CopyDirectory(string source, string destination)
    {
        if (!Directory.Exists(source))
        {
            return;
        }

        foreach (var dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(destination + dir[source.Length..]);
        }

        // Ensures the root folder exists even when the source has no subfolders.
        Directory.CreateDirectory(destination);
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var target = destination + file[source.Length..];
            if (!File.Exists(target))
            {
                File.Copy(file, target, overwrite: false);
            }
        }
    }

    /// <summary>
    /// Copies only the key's own values, not its subkeys, and keeps each value's registry kind. A
    /// value already present in the destination is left as it is. A missing source key returns
    /// before the destination key is created.
    /// </summary>
    private static void CopyRegistryValues(string sourcePath, string destinationPath)
    {
        using var source = Registry.CurrentUser.OpenSubKey(sourcePath);
        if (source is null)
        {
            return;
        }

        using var destination = Registry.CurrentUser.CreateSubKey(destinationPath);
        if (destination is null)
        {
            return;
        }

        foreach (var valueName in source.GetValueNames())
        {
            if (destination.GetValue(valueName) is null)
            {
                destination.SetValue(valueName, source.GetValue(valueName)!, source.GetValueKind(valueName));
            }
        }
    }
}
