// Stand-in for the Windows API Code Pack's folder picker (CommonOpenFileDialog), which is not
// served for .NET Framework here: it hands on to the Windows Forms dialogs.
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
		if (IsFolderPicker)
		{
			using var folder = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory };
			if (folder.ShowDialog() != DialogResult.OK)
				return CommonFileDialogResult.Cancel;
			FileName = folder.SelectedPath;
			return CommonFileDialogResult.Ok;
		}
		using var file = new OpenFileDialog { Title = Title, InitialDirectory = InitialDirectory, Multiselect = Multiselect, CheckFileExists = EnsureFileExists };
		if (file.ShowDialog() != DialogResult.OK)
			return CommonFileDialogResult.Cancel;
		FileName = file.FileName;
		return CommonFileDialogResult.Ok;
	}
}
