// Stand-in for Ookii.Dialogs.Wpf's folder picker (not served by NuGet): the members this program
// calls, handed on to WPF's own Microsoft.Win32.OpenFolderDialog.
namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; }
        public bool UseDescriptionForTitle { get; set; }
        public string SelectedPath { get; set; }

        public bool? ShowDialog()
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog();
            if (UseDescriptionForTitle && !string.IsNullOrEmpty(Description))
            {
                dialog.Title = Description;
            }
            if (!string.IsNullOrEmpty(SelectedPath))
            {
                dialog.InitialDirectory = SelectedPath;
            }
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                SelectedPath = dialog.FolderName;
            }
            return result;
        }
    }
}
