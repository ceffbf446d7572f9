using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Security.Permissions;

namespace Base
{
    /// <summary>
    /// логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// see MainWindow.xaml
        /// </summary>
        public MainWindow()
        {
            // Assigned before InitializeComponent so that work triggered while the window is being
            // built can already pump the dispatcher.
            config.DoEvents = new System.Action(DoEvents);
            InitializeComponent();

#pragma warning disable IDE0039
            Loaded += (a, b) =>
            {
                // Touching the referenced assemblies and creating a ZipFile loads the libraries at
                // start-up, so the cost is not paid at first use.
                Assembly.GetEntryAssembly()?.GetReferencedAssemblies();
                new Ionic.Zip.ZipFile().Dispose();
            };
#pragma warning restore IDE0039
        }
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void DoEvents()
        {
            try
            {
                DispatcherFrame frame = new DispatcherFrame();
                // Background priority runs after all pending higher-priority work, so PushFrame
                // returns once that queue has drained.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(OnEndOfInvokeStack), frame);
                Dispatcher.PushFrame(frame);
            }
            catch (System.Exception) { }
        }

        private object OnEndOfInvokeStack(object arg)
        {
            ((DispatcherFrame)arg).Continue = false;
            return null;
        }
    }
}
