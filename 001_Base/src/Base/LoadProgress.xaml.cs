/*
 * Shows load progress from counters that other code writes into the public fields. After the
 * window loads, a thread-pool timer fires every 500 ms and marshals onto the UI thread. There it
 * shows the counts, the percentage and a per-second rate. When RunStore is set, it switches the
 * window to a pulsing "storing" message. The stop button only sets IsStopped, and nothing here
 * reads that flag; the timer is disposed when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Base
{
    public partial class LoadProgress : Window
    {
        public int ExtractCount = 0;
        public int ProgressCount = 0;
        public bool RunStore = false;

        System.Threading.Timer timer;
        public bool IsStopped = false;

        public LoadProgress()
        {
            InitializeComponent();
            Height = Height + 2d;
            // Holds the time in milliseconds when ProgressCount was first seen above zero; -1
            // means that moment has not come yet, and it is also when the rate panel appears.
            double fps = -1;
            Loaded += (a, b) =>
            {
                timer = new System.Threading.Timer((x) =>
                 {
                     Dispatcher.Invoke(() =>
                     {
                         extractText.Text = ExtractCount.ToString();
                         progressText.Text = ProgressCount.ToString();
                         if (ProgressCount > 0)
                         {
                             if (fps == -1)
                             {
                                 fps = new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds;
                                 fpsPanel.Visibility = Visibility.Visible;
                             }
                             // Percentage of ExtractCount done, for example 25 of 200 gives 12.5,
                             // shown as "12 %".
                             progress.Value = 100 * ((double)ProgressCount / (double)ExtractCount);
                             persent.Text = (int)progress.Value + " %";
                             // Rate is items per second since the first progress tick, for example
                             // 300 items after 1500 ms gives 200; the ms > 0 check avoids dividing
                             // by zero on that first tick.
                             double ms = new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds - fps;
                             if (ms > 0)
                                 fpsText.Text = (int)(ProgressCount / (ms / 1000d)) + "";
                         }
                         if (RunStore)
                         {
                             // Clearing the flag first makes the switch happen once, and resetting
                             // ProgressCount keeps the count from starting above zero for the next
                             // phase.
                             RunStore = false;
                             ProgressCount = 0;
                             BeginStore();
                         }
                     });
                 }, null, 0, 500);
                // The window is enabled and focused only once it is loaded and the timer has
                // started.
                IsEnabled = true;
                Focus();
            };
            // The timer stops with the window.
            Closed += (a, b) => timer?.Dispose();
        }

        private void stopButton_Click(object a, RoutedEventArgs b)
        {
            IsStopped = true;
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
    }
}
