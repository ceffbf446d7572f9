/*
 * A WPF window that the owner controls through delegates for showing, hiding, closing, full screen
 * and some keys, with its position, size and state kept in a ConfigFile. On load it reads its
 * placement from config, and while closing it writes the placement back. Escape hides the window
 * unless IsClosing is set, Ctrl+Enter switches a borderless maximized full-screen mode on or off,
 * and F5 and Ctrl+S go to F5Action. Bringing the window forward also starts a second focus pass
 * that runs after a short delay on a worker thread.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;

namespace Base
{
    public partial class BookInWindow : Window
    {
        public Action hideAction { get; set; }
        /// <summary>
        /// If this returns true, it consumes Escape, and the window is neither hidden nor closed.
        /// </summary>
        public Func<bool> EscapeHandled { get; set; }

        public ConfigFile config { get; set; }

        /// <summary>
        /// While false, Escape only hides the window, so the same instance can be shown again.
        /// </summary>
        public bool IsClosing { get; set; }
        public HistoryItem hitem { get; set; }
        /// <summary>
        /// Gets the window and a key: F5 for F5, S for Ctrl+S, and A for Ctrl+Shift+S.
        /// </summary>
        public Action<BookInWindow, Key> F5Action { get; set; }
        public Action closeAction { get; set; }

        public BookInWindow()
        {
            InitializeComponent();

            Loaded += BookInWindow_Loaded;
            Closing += BookInWindow_SavePlacement;
            Closed += BookInWindow_Closed;
            IsVisibleChanged += BookInWindow_IsVisibleChanged;
            KeyDown += BookInWindow_KeyDown;
        }

        public void ShowToFront()
        {
            Show();
            Activate();
            Focus();

            // The delayed focus pass clears Topmost after about 300 ms, so full-screen mode stays
            // topmost only briefly.
            Task.Run(new Action(onceFocus));
        }

        private void BookInWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                if (EscapeHandled != null && EscapeHandled())
                    return;

                if (IsClosing)
                    Close();
                else
                    Hide();
            }

            if (e.Key == Key.Return && (Keyboard.Modifiers & ModifierKeys.Control) > 0)
            {
                // Ctrl+Enter is ignored while the content is a FlowBase with a tool open.
                if ((this.Content as FlowBase)?.IsToolOpen ?? false) return;

                fullScreenClick();
                e.Handled = true;
            }
            if (e.Key == Key.F5)
            {
                F5Action?.Invoke(this, e.Key);
            }

            if (e.Key == Key.S && (Keyboard.Modifiers & ModifierKeys.Control) > 0)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                {
                    F5Action?.Invoke(this, Key.A);
                }
                else
                    F5Action?.Invoke(this, e.Key);

                // The window is activated again after the handler runs, but only when a handler is
                // set.
                if (F5Action != null)
                    Activate();
            }
        }

        public void fullScreenClick()
        {
            if (IsFullScreen)
            {
                change_ToWidow();
            }
            else
            {
                change_ToFulls();
            }
        }

        private void change_ToFulls()
        {
            // Saved so that leaving full screen returns to the earlier state, e.g. Normal rather
            // than Maximized.
            _lastWindowState = WindowState;

            IsFullScreen = true;
            this.WindowStyle = WindowStyle.None;

            this.ResizeMode = ResizeMode.NoResize;
            this.WindowState = WindowState.Maximized;
            this.Topmost = true;
            this.ShowToFront();
        }

        private void change_ToWidow()
        {
            IsFullScreen = false;
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.WindowState = _lastWindowState;

            this.ResizeMode = ResizeMode.CanResize;
            this.Topmost = false;
        }

        public bool IsFullScreen { get; set; }

        private WindowState _lastWindowState;


        private void BookInWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsClosing)
                e.Cancel = true;

            Hide();
        }

        private void BookInWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // NaN is the fallback when a key is missing, and it leaves WPF's default position and
            // Auto size.
            this.Left = this.config.GetDouble($@"window\left", Double.NaN);
            this.Top = this.config.GetDouble($@"window\top", Double.NaN);
            this.Width = this.config.GetDouble($@"window\width", Double.NaN);
            this.Height = this.config.GetDouble($@"window\height", Double.NaN);
            try
            {
                // "FullScreen" is a stored marker, not a WindowState name, so it is checked first;
                // the catch swallows a state that is missing or can't be parsed, and the window
                // keeps its default state.
                string ss = this.config.GetString($@"window\state");
                if (ss == "FullScreen")
                {
                    change_ToFulls();
                }
                else
                    this.WindowState = (WindowState)Enum.Parse(typeof(WindowState), ss);
            }
            catch { }
        }

        private void BookInWindow_Closed(object sender, EventArgs e)
        {
            //窗口关闭
            closeAction?.Invoke();
        }

        private void BookInWindow_SavePlacement(object sender, CancelEventArgs e)
        {
            // RestoreBounds holds the normal-state bounds, so a maximized or full-screen window
            // still saves its restored size.
            var rect = this.RestoreBounds;
            this.DataContext = null;

            // Nothing is saved when the window is no wider than MinWidth.
            if (this.ActualWidth <= this.MinWidth)
                return;

            this.config.SetData($@"window\left", rect.Left);
            this.config.SetData($@"window\top", rect.Top);
            this.config.SetData($@"window\width", rect.Width);
            this.config.SetData($@"window\height", rect.Height);

            if (IsFullScreen)
            {
                this.config.SetData($@"window\state", "FullScreen");
            }
            else
                this.config.SetData($@"window\state", this.WindowState);
        }

        private void BookInWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // hideAction runs each time the window becomes visible, but not when it is hidden.
            if (this.IsVisible == true)
            {
                hideAction?.Invoke();
            }
        }

        private void onceFocus()
        {
            Thread.Sleep(300);
            // This method runs on a thread-pool thread, so FocusOnce is marshalled to the UI
            // thread, which owns the window.
            this.Dispatcher.Invoke(new Action(FocusOnce), null);
        }

        private void FocusOnce()
        {
            this.Topmost = false;
            Activate();
            Focus();
            Keyboard.Focus(this.Content as IInputElement);
        }
    }
}
