using System;
using System.Runtime.CompilerServices;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    // The module initializer is the single point that makes the runtime
    // available before any other code of the assembly runs.
    internal class AutoInitialize
    {
        /// <summary>
        /// Running as a module initializer means the runtime base directory and loading happen
        /// before any type in this assembly is touched; moving this into Main could let WinUI types
        /// load first.
        /// </summary>
        [ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // Point the runtime base directory at the application's own folder.
            Environment.SetEnvironmentVariable(
                "MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY",
                AppContext.BaseDirectory);  // Based on current app.

            // Must follow the environment variable, since the load reads the base directory set
            // just above.
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal static class NativeMethods
    {
        /// <summary>Loads the self-contained Windows App SDK runtime that ships beside the program.</summary>
        [global::System.Runtime.InteropServices.DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = global::System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
