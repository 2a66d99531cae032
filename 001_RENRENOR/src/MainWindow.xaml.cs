/*
 * The main window: loads MainWindow.xaml and sets a MainViewModel, created here on the UI thread,
 * as the DataContext of its content. The navigation pane shows one page at a time (the page whose
 * Tag matches the item's); the window also hands the view model what only a window can give: the
 * password dialog for protected statements, the start-up notifications once the licence check is
 * done, and the Chat page when a chat toast is clicked.
 */
using System.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using RENRENOR.Infrastructure.Notifications;

namespace RENRENOR;

public sealed partial class MainWindow : Window
{
    public MainViewModel ViewModel { get; }
    private readonly NavigationView? _nav;
    private readonly Panel? _pages;

    public MainWindow()
    {
        Application.LoadComponent(this, new System.Uri("ms-appx:///MainWindow.xaml"));
        ViewModel = new MainViewModel { AskBankStatementPasswordAsync = AskBankStatementPasswordAsync };
        if (Content is FrameworkElement root)
        {
            root.DataContext = ViewModel;
            _nav = (NavigationView)root.FindName("Nav");
            _pages = (Panel)root.FindName("Pages");
            _nav.SelectionChanged += (_, e) => ShowPage((e.SelectedItem as FrameworkElement)?.Tag);
        }

        var ui = DispatcherQueue.GetForCurrentThread();
        AppToastService.NotificationActivated += (_, argument) =>
        {
            if (argument.StartsWith("conversation=", StringComparison.Ordinal))
                ui.TryEnqueue(() => OpenPage("chat"));
        };
        _ = ViewModel.StartChatAsync();

        // The start-up notifications read the licence state and the first company scan (done in the
        // view model's constructor), so they run once the licence check at start is over.
        if (ViewModel.LicenseBusy) ViewModel.PropertyChanged += OnLicenceChecked;
        else ViewModel.EvaluateStartupNotifications();
    }

    private void OnLicenceChecked(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(MainViewModel.LicenseBusy) || ViewModel.LicenseBusy) return;
        ViewModel.PropertyChanged -= OnLicenceChecked;
        ViewModel.EvaluateStartupNotifications();
    }

    private void OpenPage(string tag)
    {
        if (_nav is not null)
            _nav.SelectedItem = _nav.MenuItems.OfType<FrameworkElement>().First(item => Equals(item.Tag, tag));
    }

    private void ShowPage(object? tag)
    {
        foreach (var page in _pages!.Children.OfType<FrameworkElement>())
            page.Visibility = Equals(page.Tag, tag) ? Visibility.Visible : Visibility.Collapsed;
        if (Equals(tag, "bank")) ViewModel.PrepareBankStatementModule();
    }

    /// <summary>Asks for the password of a protected PDF statement; cancel gives ok false.</summary>
    private async Task<(bool ok, string pwd)> AskBankStatementPasswordAsync()
    {
        var box = new PasswordBox();
        var dialog = new ContentDialog
        {
            Title = "Extrasul PDF este protejat cu parolă",
            Content = box,
            PrimaryButtonText = "Deschide",
            CloseButtonText = "Renunță",
            XamlRoot = Content.XamlRoot,
        };
        return (await dialog.ShowAsync() == ContentDialogResult.Primary, box.Password);
    }
}
