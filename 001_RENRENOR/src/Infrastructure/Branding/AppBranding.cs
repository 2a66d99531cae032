/*
 * Finds the icon and logo image files near the running app and exposes their full paths. The
 * static constructor runs Refresh on first use, and Refresh can be called again to re-resolve all
 * three paths after files appear or move; AppIdentity does so before it registers icons. Both
 * searches use the same candidate order over the app base directory and return the first file that
 * exists, or null. HasLogo re-checks the file on every read, so a logo deleted after Refresh reads
 * as absent.
 */
namespace RENRENOR.Infrastructure.Branding;

/// <summary>
/// Locates window/taskbar icon and optional logo file.
/// </summary>
public static class AppBranding
{
    public const string LogoFileName = "db2.png";
    public const string IconFileName = "db2.ico";

    public static string? LogoPath { get; private set; }
    public static string? IconPath { get; private set; }
    public static string? ExecutablePath { get; private set; }

    public static bool HasLogo => !string.IsNullOrEmpty(LogoPath) && System.IO.File.Exists(LogoPath);

    static AppBranding()
    {
        Refresh();
    }

    public static void Refresh()
    {
        ExecutablePath = ResolveExecutablePath();
        LogoPath = FindLogoPath();
        IconPath = FindIconPath();
    }

    /// <summary>Per-user writable directory for branding files, created on demand.</summary>
    public static string GetWritableBrandDir()
    {
        // The path is returned even when creating the directory failed, so callers must expect
        // that it may not exist.
        var root = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "RENRENOR",
            "branding");
        try
        {
            System.IO.Directory.CreateDirectory(root);
        }
        catch
        {
            /* ignore */
        }

        return root;
    }

    /// <summary>
    /// Tries the process path, then the executing assembly's file, using each only if that file
    /// exists. The last fallback returns the base directory, which is a folder rather than a file.
    /// </summary>
    private static string ResolveExecutablePath()
    {
        try
        {
            var process = System.Environment.ProcessPath;
            if (!string.IsNullOrWhiteSpace(process) && System.IO.File.Exists(process))
            {
                return System.IO.Path.GetFullPath(process);
            }
        }
        catch
        {
            /* ignore */
        }

        try
        {
            var location = System.Reflection.Assembly.GetExecutingAssembly().Location;
            if (!string.IsNullOrWhiteSpace(location) && System.IO.File.Exists(location))
            {
                return System.IO.Path.GetFullPath(location);
            }
        }
        catch
        {
            /* ignore */
        }

        return GetBaseDirectory();
    }

    private static string GetBaseDirectory()
    {
        // An empty base directory falls back to the assembly's folder, and to the current
        // directory "." when that is null too.
        var baseDir = System.AppContext.BaseDirectory;
        if (string.IsNullOrWhiteSpace(baseDir))
        {
            baseDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? ".";
        }

        return baseDir;
    }

    private static string? FindLogoPath()
    {
        var baseDir = GetBaseDirectory();
        // The candidates are checked in order: an assets subfolder, the base directory itself,
        // then assets folders four and three levels above it. GetFullPath collapses the ".."
        // segments, so the returned path is absolute.
        var candidates = new[]
        {
            System.IO.Path.Combine(baseDir, "assets", LogoFileName),
            System.IO.Path.Combine(baseDir, LogoFileName),
            System.IO.Path.GetFullPath(
                System.IO.Path.Combine(baseDir, "..", "..", "..", "..", "assets", LogoFileName)),
            System.IO.Path.GetFullPath(
                System.IO.Path.Combine(baseDir, "..", "..", "..", "assets", LogoFileName)),
        };

        foreach (var path in candidates)
        {
            // A path that throws during the lookup is skipped rather than ending the search.
            try
            {
                if (System.IO.File.Exists(path))
                {
                    return System.IO.Path.GetFullPath(path);
                }
            }
            catch
            {
                /* ignore */
            }
        }

        return null;
    }

    /// <summary>
    /// Runs the same search as FindLogoPath, but for the icon file name.
    /// </summary>
    private static string? FindIconPath()
    {
        var baseDir = GetBaseDirectory();
        var candidates = new[]
        {
            System.IO.Path.Combine(baseDir, "assets", IconFileName),
            System.IO.Path.Combine(baseDir, IconFileName),
            System.IO.Path.GetFullPath(
                System.IO.Path.Combine(baseDir, "..", "..", "..", "..", "assets", IconFileName)),
            System.IO.Path.GetFullPath(
                System.IO.Path.Combine(baseDir, "..", "..", "..", "assets", IconFileName)),
        };

        foreach (var path in candidates)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    return System.IO.Path.GetFullPath(path);
                }
            }
            catch
            {
                /* ignore */
            }
        }

        return null;
    }
}
