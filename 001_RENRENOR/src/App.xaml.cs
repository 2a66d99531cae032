/*
 * Application object whose constructor only loads the resources declared in App.xaml; no further
 * startup logic appears here.
 */
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using RENRENOR.Core.Models;
using RENRENOR.Core.Services;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Core;

namespace RENRENOR
{
    public partial class App : Application
    {
        public App()
        {
            // Must run first so resources declared in markup exist before any window or page looks
            // them up.
            InitializeComponent();
        }
    }
}
