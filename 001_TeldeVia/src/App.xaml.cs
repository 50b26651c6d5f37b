using System;
using System.Windows;

namespace TeldeVia
{
    /// <summary>
    /// Opens the main window in the first instance only; a second start asks the running instance to
    /// show itself and exits.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (!SingleInstance.Start())
            {
                SingleInstance.ActivateRunningInstance();
                Shutdown();
                return;
            }

            StartupUri = new Uri("mainwindow.xaml", UriKind.Relative);
            base.OnStartup(e);
        }
    }
}
