namespace RENRENOR;

using RENRENOR.Infrastructure.Branding;
using RENRENOR.Infrastructure.Notifications;
using Microsoft.UI.Xaml;
using Saga.Manager.Data;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : Application
{
    public App()
    {
        // These steps run before InitializeComponent, and before OnLaunched creates the window.
        // The data of the earlier product name is carried over first, before settings are read;
        // then the runtime, branding and identity are in place before anything else starts.
        LegacyDataMigration.Run();
        FirebirdEmbeddedRuntime.EnsureRuntime();
        AppBranding.Refresh();
        AppIdentity.Apply();
        InitializeComponent();
        AppToastService.Register();
    }

    /// <summary>
    /// Invoked when the application is launched.
    /// </summary>
    /// <param name="args">Details about the launch request and process.</param>
    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        MainWindow = new MainWindow();
        MainWindow.Activate();
    }

    /// <summary>
    /// Null until OnLaunched assigns it.
    /// </summary>
    public static MainWindow MainWindow { get; private set; }
}
