/*
 * Sets process-wide networking and shared flags when the WPF application starts, then lets
 * command-line arguments end the run early.
 */
using System.Net;
using System.Windows;
using CYVETO.DownloadAgent;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e) {
            // Requests send their body at once instead of first waiting for a 100-Continue reply.
            System.Net.ServicePointManager.Expect100Continue = false;
            // The default proxy authenticates with the logged-on user's credentials.
            System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
            
            Utils.IsWPF = true;
            Utils.OnlyWcf = true;
            winMessageBox.mainThreadDispatcher = this.Dispatcher;

            base.OnStartup(e);
            if (Utils.ProcessCommandLineArguments(e.Args)) { MainUserControl.ExitApplication(); }

        }
    }
}
