/*
 * Application object; its constructor and startup are in 002_DORVORO/src/App.xaml.cs.
 * What the XAML compiler would generate is written here: Main, loading App.xaml and the type
 * information of RENRENOR_XamlTypeInfo for the markup.
 */
using Microsoft.UI.Xaml;

namespace RENRENOR
{
    public partial class App : Application, Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
    {
        private readonly RENRENOR_XamlTypeInfo.XamlTypeInfoProvider _typeInfo = new();

        [System.STAThread]
        private static void Main(string[] args)
        {
            WinRT.ComWrappersSupport.InitializeComWrappers();
            Application.Start(_ =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(
                    new Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread()));
                new App();
            });
        }

        private void InitializeComponent()
            => Application.LoadComponent(this, new System.Uri("ms-appx:///App.xaml"));

        public Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(System.Type type) => _typeInfo.GetXamlTypeByType(type);

        public Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(string fullName) => _typeInfo.GetXamlTypeByName(fullName);

        public Microsoft.UI.Xaml.Markup.XmlnsDefinition[] GetXmlnsDefinitions() => [];
    }
}
