// Stand-in for the Windows API Code Pack's common file dialog (Microsoft.WindowsAPICodePack.Shell):
// the folder-picker use only, shown as a WinForms FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult { None, Ok, Cancel }

	public class CommonOpenFileDialog
	{
		public string DefaultDirectory { get; set; }
		public bool IsFolderPicker { get; set; }
		public string FileName { get; private set; }

		public CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
		{
			using (FolderBrowserDialog d = new FolderBrowserDialog { SelectedPath = DefaultDirectory })
			{
				if (d.ShowDialog(Control.FromHandle(ownerWindowHandle)) != DialogResult.OK)
					return CommonFileDialogResult.Cancel;
				FileName = d.SelectedPath;
				return CommonFileDialogResult.Ok;
			}
		}
	}
}
