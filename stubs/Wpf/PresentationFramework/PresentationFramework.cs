// Stand-in for the WPF types of PresentationFramework that the library's logic names, for the
// tests under Mono, which has no WPF. No window is shown: nobody answers a message box here. The
// controls are empty types, named so that the classes that hold them load.
namespace System.Windows
{
	public enum MessageBoxButton { OK, OKCancel, YesNoCancel, YesNo }
	public enum MessageBoxImage { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }
	public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

	public static class MessageBox
	{
		/// <summary>Nobody answers, so the box gives back its default result.</summary>
		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) => defaultResult;
		public static MessageBoxResult Show(string text, string caption) => MessageBoxResult.None;
		public static MessageBoxResult Show(string text) => MessageBoxResult.None;
	}

	public class Window { }
}

namespace System.Windows.Controls
{
	public class UserControl { }
	public class TextBlock { }
	public class FlowDocumentReader { }
	public class FlowDocumentScrollViewer { }
}

namespace System.Windows.Documents
{
	public class FlowDocument { }
	public class Section { }
}
