/*
 * Stand-in for the Windows API Code Pack's folder dialog, which no package registry here serves.
 * It holds only the members that the installer calls, and picks a folder for real through
 * WinForms' FolderBrowserDialog.
 */
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0, Ok = 1, Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        public CommonOpenFileDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory ?? "" })
            {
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

namespace Microsoft.WindowsAPICodePack.Shell
{
    // The installer names this namespace in a using directive only; a namespace needs a type to exist.
    internal static class ShellObject
    {
    }
}
