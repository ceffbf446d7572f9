using System.Windows;
using System.Windows.Threading;
using FlibustaConfig;

namespace FParser
{
    /// <summary>
    /// The start of FParser: the settings and the UI context that FlibControl's view model needs
    /// are set up before its window is made.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            SettingsStore.Initialize();
            SettingsStore.UiSyncContext = new DispatcherSynchronizationContext(Dispatcher);
            base.OnStartup(e);
        }
    }
}
