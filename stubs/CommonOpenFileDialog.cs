// Stand-in for the Windows API Code Pack's folder picker: hands on to the Windows Forms folder dialog.
namespace Microsoft.WindowsAPICodePack.Dialogs;

public enum CommonFileDialogResult
{
    None,
    Ok,
    Cancel
}

public class CommonOpenFileDialog
{
    // Only folders are picked: the Windows Forms dialog behind it shows no files.
    public bool IsFolderPicker { get; set; }
    public string? Title { get; set; }
    public string FileName { get; private set; } = "";

    public CommonFileDialogResult ShowDialog()
    {
        using var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Title ?? "", UseDescriptionForTitle = true };
        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return CommonFileDialogResult.Cancel;
        FileName = dialog.SelectedPath;
        return CommonFileDialogResult.Ok;
    }
}
