/*
 * Help window that closes on Escape or on its button. Once loaded, it expands the about panel only
 * when IsUserReady is false, and for ready users it removes the render transform on userGrid. That
 * panel setup is queued on the dispatcher instead of running inside the Loaded handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace WelviZa.Cleaner
{
    public partial class HelpWindow : Window
    {
        /// <summary>
        /// Defaults to false, so the about section opens unless a caller sets this.
        /// </summary>
        public static readonly DependencyProperty IsUserReadyProperty =
                DependencyProperty.Register(nameof(IsUserReady), typeof(bool), typeof(HelpWindow), new PropertyMetadata(false));

        public HelpWindow()
        {
            InitializeComponent();
            // The preview event tunnels from the window down, so Escape closes the window even
            // when a child control has focus.
            PreviewKeyDown += OnPreviewKeyDown;
            Loaded += OnLoaded;
        }

        public bool IsUserReady
        {
            set { SetValue(IsUserReadyProperty, value); }
            get { return (bool)GetValue(IsUserReadyProperty); }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        void OnLoaded(object sender, RoutedEventArgs evt)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                RunPanel();
            }));
        }


        void RunPanel()
        {
            about.IsExpanded = !IsUserReady;
            if (IsUserReady)
                userGrid.RenderTransform = null;

        }

        // Закрыть окно
        void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

}
