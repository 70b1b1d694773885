// Stand-in for the Windows API Code Pack's shell package (Microsoft.WindowsAPICodePack.Dialogs),
// which no registry here serves. Only the members Form1 calls; the folder picker hands on to
// WinForms' FolderBrowserDialog, opened at the current directory.
using System.IO;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = Directory.GetCurrentDirectory();
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
