/*
 * Stand-in for the Windows App SDK (WinUI 3) types that the view model and its converters use, so
 * that they build and run on Linux, where WinUI cannot: only the members the program's code-behind
 * and view model touch. There is no XAML and no window on screen: a window or the application only
 * holds its content, a thread's queue posts to that thread's message loop, and brushes, colours and
 * bitmaps are plain data. Not part of the app build (app/RENRENOR.csproj uses the real packages).
 */
using System.Runtime.InteropServices.WindowsRuntime;

// Namespaces the sources name in using directives and take nothing from.
namespace Windows.Devices.Sms { }
namespace Windows.Devices.Bluetooth.Advertisement { }
namespace Windows.UI.Core { }
namespace Windows.Foundation.Collections { }
namespace Microsoft.UI.Xaml.Documents { }
namespace Microsoft.UI.Xaml.Input { }
namespace Microsoft.UI.Xaml.Navigation { }
namespace Microsoft.UI.Xaml.Shapes { }
namespace Microsoft.UI.Text { }
namespace Microsoft.UI.Content { }

namespace Windows.UI
{
    public readonly record struct Color(byte A, byte R, byte G, byte B)
    {
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new(a, r, g, b);
    }
}

namespace Microsoft.UI.Xaml
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Right }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
        public XamlRoot? XamlRoot { get; set; }
    }
    public class FrameworkElement : UIElement
    {
        public object? DataContext { get; set; }
        public object? Tag { get; set; }
        /// <summary>No markup is loaded here, so no element has a name to be found by.</summary>
        public object? FindName(string name) => null;
    }
    public sealed class XamlRoot { }

    public sealed class LaunchActivatedEventArgs { }

    /// <summary>The application object; markup loading has nothing to load here.</summary>
    public class Application
    {
        protected virtual void OnLaunched(LaunchActivatedEventArgs args) { }
        public static void LoadComponent(object component, Uri resourceLocator) { }
    }

    /// <summary>A window that is never shown: it holds its content, and activating it shows nothing.</summary>
    public class Window
    {
        public UIElement? Content { get; set; }
        public void Activate() { }
    }
}

namespace Microsoft.UI.Xaml.Controls
{
    public class Panel : FrameworkElement
    {
        public IList<UIElement> Children { get; } = new List<UIElement>();
    }

    public sealed class NavigationViewSelectionChangedEventArgs(object? selectedItem)
    {
        public object? SelectedItem { get; } = selectedItem;
    }

    /// <summary>The navigation pane: selecting an item raises SelectionChanged, as the real one does.</summary>
    public class NavigationView : FrameworkElement
    {
        private object? _selectedItem;
        public IList<object> MenuItems { get; } = new List<object>();
        public event global::Windows.Foundation.TypedEventHandler<NavigationView, NavigationViewSelectionChangedEventArgs>? SelectionChanged;
        public object? SelectedItem
        {
            get => _selectedItem;
            set { if (!Equals(_selectedItem, value)) { _selectedItem = value; SelectionChanged?.Invoke(this, new(value)); } }
        }
    }

    public class PasswordBox : FrameworkElement
    {
        public string Password { get; set; } = "";
    }

    public enum ContentDialogResult { None, Primary, Secondary }

    /// <summary>A dialog that is never shown: it answers as if closed (None).</summary>
    public class ContentDialog : FrameworkElement
    {
        public object? Title { get; set; }
        public object? Content { get; set; }
        public string PrimaryButtonText { get; set; } = "";
        public string CloseButtonText { get; set; } = "";
        public Task<ContentDialogResult> ShowAsync() => Task.FromResult(ContentDialogResult.None);
    }
}

namespace Microsoft.UI.Xaml.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, string language);
        object ConvertBack(object value, Type targetType, object parameter, string language);
    }
}

namespace Microsoft.UI.Xaml.Media
{
    public sealed class SolidColorBrush(global::Windows.UI.Color color)
    {
        public global::Windows.UI.Color Color { get; } = color;
    }
    public class ImageSource { }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        byte[] Data { get; }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static Stream AsStream(this global::Windows.Storage.Streams.IBuffer source) => new MemoryStream(source.Data, writable: true);
    }
}

namespace Microsoft.UI.Xaml.Media.Imaging
{
    /// <summary>A bitmap kept as its BGRA8 pixel bytes.</summary>
    public sealed class WriteableBitmap(int pixelWidth, int pixelHeight) : ImageSource
    {
        private sealed record PixelBytes(byte[] Data) : global::Windows.Storage.Streams.IBuffer;

        public int PixelWidth { get; } = pixelWidth;
        public int PixelHeight { get; } = pixelHeight;
        public global::Windows.Storage.Streams.IBuffer PixelBuffer { get; } = new PixelBytes(new byte[pixelWidth * pixelHeight * 4]);
        public void Invalidate() { }
    }
}

namespace Microsoft.UI.Dispatching
{
    /// <summary>
    /// A thread's queue: it posts to the SynchronizationContext that the thread had when its queue
    /// was first asked for (the UI thread's message loop). A thread without one has no loop, and
    /// what is enqueued there runs at once.
    /// </summary>
    public sealed class DispatcherQueue
    {
        [ThreadStatic] private static DispatcherQueue? _current;
        private readonly int _threadId = Environment.CurrentManagedThreadId;
        private readonly SynchronizationContext? _loop = SynchronizationContext.Current;

        public static DispatcherQueue GetForCurrentThread() => _current ??= new();
        public bool HasThreadAccess => Environment.CurrentManagedThreadId == _threadId;

        public bool TryEnqueue(DispatcherQueueHandler callback)
        {
            if (_loop is null) callback();
            else _loop.Post(_ => callback(), null);
            return true;
        }
    }

    public delegate void DispatcherQueueHandler();
}
