// Stand-in for the shell's "Open with" dialog that Base's OpenWithWindow hosts (a Windows shell
// dialog): it asks the shell to show its "Open with" list for the file.
using System.Diagnostics;

namespace Base;

internal static class OpenWithDialog
{
	public static void Show(string fileName, object owner, object options) =>
		Process.Start(new ProcessStartInfo("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + fileName));
}
