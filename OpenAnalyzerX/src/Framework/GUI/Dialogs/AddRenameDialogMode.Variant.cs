/*
 * Two modes numbered 1 and 2, so the default zero names neither.
 */
namespace Framework.GUI.Dialogs {

    public enum AddRenameDialogMode { Add = 1, Rename = 2 }
}
