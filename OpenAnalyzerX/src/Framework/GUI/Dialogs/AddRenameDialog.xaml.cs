/*
 * Two dialog modes with explicit values 1 and 2, so a default of zero names neither.
 */
namespace Framework.GUI.Dialogs {
    public enum AddRenameDialogMode {
        Add = 1,
        Rename = 2,
    }
}
