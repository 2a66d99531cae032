/*
 * Shows Windows toast notifications and turns clicks on them into a single string event. Register
 * sets the process identity, hooks the click handler and registers with the notification manager
 * once, under a lock; every Show variant calls it first, so callers need not. Chat toasts carry
 * action and conversation arguments, which OnNotificationInvoked maps back to a
 * "conversation=<id>" string; other toasts carry action openApp. All notification errors are
 * swallowed, so a system that cannot show notifications just gets no toasts.
 */
using System;
using RENRENOR.Infrastructure.Branding;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;

namespace RENRENOR.Infrastructure.Notifications;

/// <summary>
/// Toast-uri Windows (App Notifications API). Mesajele nu apar in fereastra RENRENOR.
/// </summary>
public static class AppToastService
{
    /// <summary>
    /// Guards _registered so that concurrent first calls register only once.
    /// </summary>
    private static readonly object Sync = new();
    private static bool _registered;

    /// <summary>Raised when a toast is clicked; the argument carries the toast's target (e.g. conversation=...).</summary>
    public static event EventHandler<string>? NotificationActivated;

    public static void Register()
    {
        lock (Sync)
        {
            if (_registered)
            {
                return;
            }

            try
            {
                AppIdentity.Apply();
                // Removing the handler before adding it keeps exactly one handler attached if this
                // block runs again.
                AppNotificationManager.Default.NotificationInvoked -= OnNotificationInvoked;
                AppNotificationManager.Default.NotificationInvoked += OnNotificationInvoked;
                AppNotificationManager.Default.Register();
                _registered = true;
            }
            catch
            {
                // A failed registration is still marked done, so later calls do not retry it.
                _registered = true;
            }
        }
    }

    /// <summary>
    /// Builds the event argument. A non-blank conversation argument wins, so a toast from ShowChat
    /// with id 42 yields "conversation=42". Failing that, an empty raw argument with action
    /// openChat yields "conversation=global". Otherwise the raw argument passes through, or an
    /// empty string if there is none. Subscribers receive a null sender.
    /// </summary>
    private static void OnNotificationInvoked(AppNotificationManager sender, AppNotificationActivatedEventArgs args)
    {
        try
        {
            var argument = args?.Argument ?? "";
            if (args?.Arguments != null
                && args.Arguments.TryGetValue("conversation", out var conv)
                && !string.IsNullOrWhiteSpace(conv))
            {
                argument = "conversation=" + conv;
            }
            else if (string.IsNullOrWhiteSpace(argument)
                && args?.Arguments != null
                && args.Arguments.TryGetValue("action", out var action)
                && string.Equals(action, "openChat", StringComparison.OrdinalIgnoreCase))
            {
                argument = "conversation=global";
            }

            NotificationActivated?.Invoke(null, argument ?? "");
        }
        catch
        {
            /* ignore */
        }
    }

    public static void Show(string title, string body)
    {
        ShowInternal(title, body, null);
    }

    /// <summary>Toast with conversation target.</summary>
    public static void ShowChat(string title, string body, string? conversationId)
    {
        ShowInternal(title, body, conversationId);
    }

    private static void ShowInternal(string title, string body, string? conversationId)
    {
        // A toast with neither a title nor a body is dropped; a blank title alone falls back to
        // the app name below.
        if (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(body))
        {
            return;
        }

        Register();
        try
        {
            var builder = new AppNotificationBuilder()
                .AddText(string.IsNullOrWhiteSpace(title) ? "RENRENOR" : title.Trim())
                .AddText(body ?? string.Empty);

            // Only chat toasts get the Reminder scenario, tag and group. Plain toasts carry only
            // action openApp, and OnNotificationInvoked forwards their raw argument string.
            if (!string.IsNullOrWhiteSpace(conversationId))
            {
                builder.AddArgument("action", "openChat");
                builder.AddArgument("conversation", conversationId!);
                builder.SetScenario(AppNotificationScenario.Reminder);
            }
            else
            {
                builder.AddArgument("action", "openApp");
            }

            // A logo that cannot be turned into a URI or applied is skipped, and the toast still
            // shows.
            if (AppBranding.HasLogo)
            {
                try
                {
                    builder.SetAppLogoOverride(
                        new Uri(AppBranding.LogoPath!),
                        AppNotificationImageCrop.Default);
                }
                catch
                {
                }
            }

            var notification = builder.BuildNotification();
            // Tag/group deduplication: unread count updates replace the same chat toast
            // instead of stacking separate notifications in Action Center.
            if (!string.IsNullOrWhiteSpace(conversationId))
            {
                notification.Tag = "chat";
                notification.Group = "chat";
            }

            AppNotificationManager.Default.Show(notification);
        }
        catch
        {
            /* notificarile sunt optionale */
        }
    }

    /// <summary>
    /// Success and info toasts look the same; only the warning changes the title.
    /// </summary>
    public static void ShowInfo(string body) => Show("RENRENOR", body);
    public static void ShowWarning(string body) => Show("RENRENOR — atenție", body);
    public static void ShowSuccess(string body) => Show("RENRENOR", body);
}
