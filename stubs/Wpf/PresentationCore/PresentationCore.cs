// Stand-in for the WPF types of PresentationCore that the library's logic names, for the tests
// under Mono, which has no WPF: empty types, named so that the classes that use them load.
namespace System.Windows.Input
{
	public class MouseButtonEventArgs { }
}

namespace System.Windows.Media.Imaging
{
	public class BitmapImage { }
}
