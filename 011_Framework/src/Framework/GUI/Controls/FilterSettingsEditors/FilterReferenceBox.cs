using System;
using System.Windows.Controls;
using ApplicationLogic;
using Framework.GUI.Controls.DataObjectEditors;
using Framework.GUI.Dialogs;

namespace Framework.GUI.Controls.FilterSettingsEditors
{
    /// <summary>
    /// The reference box (tbRef) of the filter settings editors: the display text of the reference goes in
    /// Text, and the reference itself is kept in Tag for UpdateSettings.
    /// </summary>
    internal static class FilterReferenceBox
    {
        public static void Show(TextBox tbRef, AppNodeReference reference, ColumnMappingEditor parent)
        {
            tbRef.Tag = reference;
            tbRef.Text = reference.ToString(parent.ParentDialog.MainWin.ProjectController.Project);
        }

        /// <summary>
        /// Lets the user pick an item of the given data object type; the current reference is passed to the
        /// dialog. On cancel, Tag and Text keep the earlier reference, or stay empty if there was none.
        /// </summary>
        public static void Pick(TextBox tbRef, ColumnMappingEditor parent, Type dataObjectType)
        {
            var dia = new ReferenceTreeDialog(parent.ParentDialog.MainWin, parent.ParentDialog.NodeHandler, dataObjectType, tbRef.Tag as ItemReference);
            if (dia.ShowDialog() == true)
            {
                Show(tbRef, dia.Reference, parent);
            }
        }
    }
}
