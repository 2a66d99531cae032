/*
 * Gives the process a fixed application identity so that Windows shows the app's name and icon for
 * it; the toast service uses this before it registers. Apply sets the explicit AppUserModelID for
 * the process, then writes the display name and an icon path under the per-user registry key named
 * after that ID. It runs at most once per process, and the errors of each step are ignored
 * independently.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RENRENOR.Infrastructure.Branding;

/// <summary>
/// Numele afisat in Task Manager (Startup apps) si in notificari.
/// </summary>
public static class AppIdentity
{
    public const string DisplayName = "RENRENOR";
    public const string ShortName = "RENRENOR";
    public const string Publisher = "Beltarel Development";
    public const string AppUserModelId = "Beltarel.Renrenor";

    private static bool _applied;

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string appID);

    public static void Apply()
    {
        if (_applied)
        {
            return;
        }

        // The flag is set before the work, so a failed attempt is not retried.
        _applied = true;

        try
        {
            SetCurrentProcessExplicitAppUserModelID(AppUserModelId);
        }
        catch
        {
            /* ignore */
        }

        try
        {
            using var key = Registry.CurrentUser.CreateSubKey($@"Software\Classes\AppUserModelId\{AppUserModelId}");
            if (key is null)
            {
                return;
            }

            key.SetValue("DisplayName", DisplayName, RegistryValueKind.String);
            // Re-resolves the branding paths so that an icon added since startup is found. The
            // .ico file is preferred; the PNG logo is used only when no icon exists, and then
            // without the transparent background value.
            AppBranding.Refresh();

            if (!string.IsNullOrEmpty(AppBranding.IconPath) && File.Exists(AppBranding.IconPath))
            {
                key.SetValue("IconUri", AppBranding.IconPath, RegistryValueKind.String);
                // Remove white corner padding on toast logos (WinUI ApplicationIcon can draw a light box behind .ico)
                key.SetValue("IconBackgroundColor", "Transparent", RegistryValueKind.String);
            }
            else if (!string.IsNullOrEmpty(AppBranding.LogoPath) && File.Exists(AppBranding.LogoPath))
            {
                key.SetValue("IconUri", AppBranding.LogoPath, RegistryValueKind.String);
            }
        }
        catch
        {
            /* ignore */
        }
    }
}
