/*
 * Main window that restores its size and position from app settings on load and saves them on
 * close. It closes on Escape and offers an exit command that is enabled only while the cleaner
 * control reports it is free.
 */
using System;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AppConfigStore;

namespace WelviZa.Cleaner
{
	public partial class MainWindow : Window
	{
		public RelayCommand exitCommand { get; set; }

		public MainWindow()
		{
			exitCommand = new RelayCommand(ExecuteExit, CanExit);
			InitializeComponent();
			PreviewKeyDown += _FN_OnPreviewKeyDown;
			sGenres.init();
			Loaded += new RoutedEventHandler(OnLoaded);
			base.Closed += _OnClosed;
		}

		private void CloseWindow()
		{
			Close();
		}

		private void _OnClosed(object sender, EventArgs e)
		{
			AppSettings.SetValue("X", base.Width);
			AppSettings.SetValue("Y", base.Height);
			AppSettings.SetValue("LEFT", base.Left);
			AppSettings.SetValue("TOP", base.Top);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// NaN is the fallback when nothing is stored, which leaves WPF to size the window
			// automatically and use its default placement.
			base.Width = AppSettings.GetDouble("X", double.NaN);
			base.Height = AppSettings.GetDouble("Y", double.NaN);
			base.Left = AppSettings.GetDouble("LEFT", double.NaN);
			base.Top = AppSettings.GetDouble("TOP", double.NaN);
			AppSettings.SetExitHandler(DoEvents);
		}

		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		private void DoEvents()
		{
			try
			{
				// Pushes a nested dispatcher frame that ends when a Background-priority callback
				// runs, so queued higher-priority work is processed first; any exception is
				// swallowed.
				DispatcherFrame dispatcherFrame = new DispatcherFrame();
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (DispatcherOperationCallback)ExitFrame, dispatcherFrame);
				Dispatcher.PushFrame(dispatcherFrame);
			}
			catch (Exception)
			{
			}
		}

		private object ExitFrame(object x)
		{
			((DispatcherFrame)x).Continue = false;
			return null;
		}

		private void ExecuteExit()
		{
			CloseWindow();
		}

		private bool CanExit()
		{
			return cleaner.IsFree;
		}

		private void _FN_OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
		}
	}
}
