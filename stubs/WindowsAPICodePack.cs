// Stand-in for the Windows API Code Pack's folder picker (CommonOpenFileDialog), which is not
// served for .NET Framework here: it hands on to the Windows Forms folder dialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs;

public enum CommonFileDialogResult { None, Ok, Cancel }

public class CommonOpenFileDialog
{
	public bool IsFolderPicker { get; set; }
	public bool EnsureFileExists { get; set; }
	public bool Multiselect { get; set; }
	public string Title { get; set; }
	public string InitialDirectory { get; set; }
	public string FileName { get; private set; }

	public CommonFileDialogResult ShowDialog()
	{
		using var folder = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory };
		if (folder.ShowDialog() != DialogResult.OK)
			return CommonFileDialogResult.Cancel;
		FileName = folder.SelectedPath;
		return CommonFileDialogResult.Ok;
	}
}
