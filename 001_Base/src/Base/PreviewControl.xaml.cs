using System.Windows;
using System.Windows.Controls;

namespace Base {
	/// <summary>
	/// PreviewControl.xaml 的交互逻辑
	/// </summary>
	public partial class PreviewControl : UserControl {
	}
}
