/*
 * The main window: loads MainWindow.xaml and sets a MainViewModel, created here on the UI thread,
 * as the DataContext of its content.
 */
using Microsoft.UI.Xaml;

namespace RENRENOR;

public sealed partial class MainWindow : Window
{
    public MainViewModel ViewModel { get; }

    public MainWindow()
    {
        Application.LoadComponent(this, new System.Uri("ms-appx:///MainWindow.xaml"));
        ViewModel = new MainViewModel();
        if (Content is FrameworkElement root)
            root.DataContext = ViewModel;
        // The chat panel has no page of its own in this window, so its connection starts here.
        _ = ViewModel.StartChatAsync();
    }
}
