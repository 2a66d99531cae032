/*
 * Stand-in for the Windows App SDK toast notifications (Microsoft.Windows.AppNotifications) that
 * AppToastService uses, so that it runs on Linux. There is no notification centre here: a shown
 * notification goes nowhere and none is ever invoked. Only the members the program uses.
 */
namespace Microsoft.Windows.AppNotifications
{
    public sealed class AppNotification
    {
        public string Payload { get; init; } = "";
        public string Tag { get; set; } = "";
        public string Group { get; set; } = "";
    }

    public sealed class AppNotificationActivatedEventArgs
    {
        public string Argument { get; init; } = "";
        public IDictionary<string, string> Arguments { get; init; } = new Dictionary<string, string>();
    }

    public sealed class AppNotificationManager
    {
        public static AppNotificationManager Default { get; } = new();
        public event global::Windows.Foundation.TypedEventHandler<AppNotificationManager, AppNotificationActivatedEventArgs>? NotificationInvoked;
        public void Register() { }
        public void Show(AppNotification notification) { }
    }
}

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Microsoft.Windows.AppNotifications.Builder
{
    public enum AppNotificationScenario { Default, Reminder }
    public enum AppNotificationImageCrop { Default, Circle }

    /// <summary>Builds the notification's text, arguments and logo into its payload.</summary>
    public sealed class AppNotificationBuilder
    {
        private readonly List<string> _parts = [];

        public AppNotificationBuilder AddText(string text) { _parts.Add("text=" + text); return this; }
        public AppNotificationBuilder AddArgument(string key, string value) { _parts.Add(key + "=" + value); return this; }
        public AppNotificationBuilder SetScenario(AppNotificationScenario value) { _parts.Add("scenario=" + value); return this; }
        public AppNotificationBuilder SetAppLogoOverride(Uri imageUri, AppNotificationImageCrop crop) { _parts.Add("logo=" + imageUri); return this; }
        public AppNotification BuildNotification() => new() { Payload = string.Join("\n", _parts) };
    }
}
