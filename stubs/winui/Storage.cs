/*
 * Stand-in for the Windows App SDK / WinRT file pickers, storage items, window interop and
 * clipboard that the view model uses, so that it runs on Linux. There is no dialog to show: a
 * picker answers with the next path that FilePickerStandIn.Enqueue was given (what the user would
 * have chosen), or null when none is waiting (the user cancelled). Only the members the program uses.
 */
namespace Windows.Storage
{
    public sealed class StorageFile(string path)
    {
        public string Path { get; } = path;
    }

    public sealed class StorageFolder(string path)
    {
        public string Path { get; } = path;
    }
}

namespace Windows.Storage.Pickers
{
    /// <summary>What the user picks next: one path per dialog, taken in order.</summary>
    public static class FilePickerStandIn
    {
        private static readonly System.Collections.Concurrent.ConcurrentQueue<string> Answers = new();

        public static void Enqueue(string path) => Answers.Enqueue(path);
        internal static string? Next() => Answers.TryDequeue(out var path) ? path : null;
    }

    public enum PickerLocationId { ComputerFolder }

    public sealed class FileSavePicker
    {
        public IDictionary<string, IList<string>> FileTypeChoices { get; } = new Dictionary<string, IList<string>>();
        public string SuggestedFileName { get; set; } = "";
        public Task<StorageFile?> PickSaveFileAsync()
            => Task.FromResult(FilePickerStandIn.Next() is { } path ? new StorageFile(path) : null);
    }

    public sealed class FileOpenPicker
    {
        public IList<string> FileTypeFilter { get; } = new List<string>();
        public Task<StorageFile?> PickSingleFileAsync()
            => Task.FromResult(FilePickerStandIn.Next() is { } path ? new StorageFile(path) : null);
    }

    public sealed class FolderPicker
    {
        public IList<string> FileTypeFilter { get; } = new List<string>();
        public PickerLocationId SuggestedStartLocation { get; set; }
        public Task<StorageFolder?> PickSingleFolderAsync()
            => Task.FromResult(FilePickerStandIn.Next() is { } path ? new StorageFolder(path) : null);
    }
}

namespace WinRT.Interop
{
    /// <summary>No native windows here: every window's handle is zero, and owning a dialog is a no-op.</summary>
    public static class WindowNative
    {
        public static IntPtr GetWindowHandle(object target) => IntPtr.Zero;
    }

    public static class InitializeWithWindow
    {
        public static void Initialize(object target, IntPtr hwnd) { }
    }
}

namespace Windows.ApplicationModel.DataTransfer
{
    public sealed class DataPackage
    {
        public string? Text { get; private set; }
        public void SetText(string value) => Text = value;
    }

    /// <summary>The clipboard holds the last package set on it, inside this process.</summary>
    public static class Clipboard
    {
        public static DataPackage? Content { get; private set; }
        public static void SetContent(DataPackage content) => Content = content;
    }
}
