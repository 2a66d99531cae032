/*
 * Small helpers that the handlers of every page share: running an update on the UI thread, and
 * the Win32 message and confirmation boxes over the main window.
 */
using System;

namespace RENRENOR;

public partial class MainViewModel
{
    /// <summary>Runs the action now when on the UI thread, else queues it there.</summary>
    private void RunOnUi(Action action)
    {
        if (_dispatcherQueue is not null && !_dispatcherQueue.HasThreadAccess)
            _dispatcherQueue.TryEnqueue(() => action());
        else
            action();
    }

    /// <summary>Shows a message box over the main window; returns the button that was pressed.</summary>
    private static int ShowMessage(string text, string caption, uint type)
    {
        var owner = App.MainWindow is null ? IntPtr.Zero : WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
        return MessageBoxW(owner, text, caption, type);
    }

    /// <summary>
    /// Asks before an operation that writes to a company database; true when the user says yes.
    /// </summary>
    private static bool ConfirmOperation(string title, string operation, string module, string? target)
    {
        const uint MbYesNoQuestion = 0x04 | 0x20;
        const int IdYes = 6;
        var text = $"{operation}: {module}\n{target}\n\nContinuați?";
        return ShowMessage(text, title, MbYesNoQuestion) == IdYes;
    }
}
