/*
 * Stand-in for what the XAML compiler generates for App.xaml (in the app: 001_RENRENOR/src/App.Main.cs,
 * with Main and the markup type info, which need the real Windows App SDK). On Linux there is no
 * markup to load, so InitializeComponent loads nothing.
 */
namespace RENRENOR;

public partial class App
{
    private void InitializeComponent() { }
}
