/*
 * Passes through the Firebird client path that FirebirdEmbeddedRuntime.GetFbClientPath returns.
 */
using Saga.Manager.Data;

namespace DORVORO.SAGA.Wpf.Services
{
    public static class FirebirdClientLocator
    {
        public static string GetFbClientPath()
        {
            return FirebirdEmbeddedRuntime.GetFbClientPath();
        }
    }
}
