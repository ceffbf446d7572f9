/*
 * Shows a worker's progress, with every public method marshalled onto the window's dispatcher.
 * Progress and BeginStore wait for the UI thread, while ShowWindow and close return at once. On
 * load the window centres itself inside the sizes rectangle, so sizes must be set before it is
 * shown. The stop button calls the Stop callback, and BeginStore swaps the button for a pulsing
 * storing message.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Base
{
    public partial class LoadProgressWindow : Window
    {
        private Action _stop;

        private Rect _sizes;

        public Action Stop
        {
            get { return _stop; }
            set { _stop = value; }
        }

        public Rect sizes
        {
            get { return _sizes; }
            set { _sizes = value; }
        }

        public LoadProgressWindow()
        {
            InitializeComponent();
            Height = Height + 2d;
            Loaded += (a, b) =>
             {
                 // Centring example: sizes Left 100 and Width 800 with ActualWidth 200 gives 100 +
                 // 400 - 100 = 400.
                 Left = sizes.Left + sizes.Width / 2d - ActualWidth / 2d;
                 Top = sizes.Top + sizes.Height / 2d - ActualHeight / 2d;
             };
        }

        public void Progress(int total, int current)
        {
            Dispatcher.Invoke(() =>
            {
                files.Text = current + " из " + total;
                // Integer division is avoided by the 100d factor; a total of 0 shows 0, since the
                // bar rejects NaN and infinity.
                progress.Value = total == 0 ? 0 : 100d * current / total;
                persent.Text = (int)progress.Value + " %";
            });
        }

        public void BeginStore()
        {
            Dispatcher.Invoke(() =>
            {
                store.Visibility = Visibility.Visible;
                stopButton.Visibility = Visibility.Collapsed;
                store.Text = "...идет запись прочитанных данных...";
                DoubleAnimation da = new DoubleAnimation(0.5, TimeSpan.FromMilliseconds(750));
                da.AutoReverse = true;
                da.RepeatBehavior = RepeatBehavior.Forever;
                store.BeginAnimation(OpacityProperty, da);
            });
        }

        public void ShowWindow()
        {
            // Topmost is set after Show inside the same queued action, and the caller does not
            // wait for either.
            Dispatcher.BeginInvoke(new Action(() => { Show(); Topmost = true; }));
        }

        public void close()
        {
            Dispatcher.BeginInvoke(new Action(() => { Close(); }));
        }

        private void stopButton_Click(object a, RoutedEventArgs b)
        {
            // If no Stop callback was set, a click does nothing.
            Stop?.Invoke();
        }
    }
}
