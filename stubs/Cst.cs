// Stand-in for the Cleaner's hidden strings (Cst): the captions and messages are reached only
// through numbered names. Each gives back a placeholder made from its name, never a text.
using System.Runtime.CompilerServices;

namespace WelviZa.Cleaner;

internal static class Cst
{
	public static string cleaner => Placeholder();
	public static string str07 => Placeholder();
	public static string str75 => Placeholder();
	public static string str76 => Placeholder();
	public static string str77 => Placeholder();
	public static string str78 => Placeholder();
	public static string str79 => Placeholder();

	static string Placeholder([CallerMemberName] string name = null) => "[" + name + "]";
}
