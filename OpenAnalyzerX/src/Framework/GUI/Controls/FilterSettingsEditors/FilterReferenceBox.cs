using System;
using System.Windows.Controls;
using ApplicationLogic;
using ApplicationLogic.Assignments;
using DevExpress.Xpf.Core;
using Framework.GUI.Controls.DataObjectEditors;
using Framework.GUI.Dialogs;
using GUIToolbox.Handlers;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Controls.FilterSettingsEditors
{
    /// <summary>
    /// The reference box (tbRef) of the filter settings editors: the display text of the reference goes in
    /// Text, and the reference itself is kept in Tag for UpdateSettings. Also the captions, the value and
    /// reference buttons and the handlers the editors share.
    /// </summary>
    internal static class FilterReferenceBox
    {
        /// <summary>
        /// Captions, tooltips and icons of an editor; btnVal is null where no value is typed.
        /// </summary>
        public static void Setup(TextBlock txtCriterium, TextBlock txtCompareValue1, SimpleButton btnVal, SimpleButton btnRef)
        {
            var text = Application.LanguageHandler.AllText;
            txtCriterium.Text = text.Labels.T_FilterCriterium;
            txtCompareValue1.Text = text.Labels.T_CompareValue;
            btnRef.ToolTip = text.ToolTips.T_ReferenceValue;
            btnRef.Glyph = IconHandler.ImageSource("link", IconHandler.ImageSizes.Small);
            if (btnVal == null) return;
            btnVal.ToolTip = text.ToolTips.T_SetValue;
            btnVal.Glyph = IconHandler.ImageSource("keyboard", IconHandler.ImageSizes.Small);
        }

        /// <summary>
        /// Restores the mode of the assignment: a reference is shown in tbRef and checks btnRef, anything
        /// else checks btnVal. Returns false for a value, which the editor then shows itself.
        /// </summary>
        public static bool Restore(TextBox tbRef, BaseAssignment assignment, SimpleButton btnVal, SimpleButton btnRef, ColumnMappingEditor parent)
        {
            bool isReference = assignment is ReferenceAssignment;
            if (isReference)
                Show(tbRef, ((ReferenceAssignment)assignment).Reference, parent);
            btnRef.IsChecked = isReference;
            btnVal.IsChecked = !isReference;
            return isReference;
        }

        /// <summary>
        /// Runs a handler of an editor; an error is shown by the main window.
        /// </summary>
        public static void Handle(ColumnMappingEditor parent, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                parent.ParentDialog.MainWin.DisplayException(ex);
            }
        }

        /// <summary>
        /// btnRef: reference mode, then the user picks an item of the given data object type (see Pick).
        /// </summary>
        public static void ReferenceMode(TextBox tbRef, SimpleButton btnVal, SimpleButton btnRef, Action showValueInput, ColumnMappingEditor parent, Type dataObjectType)
        {
            btnRef.IsChecked = true;
            btnVal.IsChecked = false;
            showValueInput();
            Pick(tbRef, parent, dataObjectType);
        }

        /// <summary>
        /// btnVal: value mode. Clearing Tag is what makes UpdateSettings store a typed value.
        /// </summary>
        public static void ValueMode(TextBox tbRef, SimpleButton btnVal, SimpleButton btnRef, Action showValueInput)
        {
            btnRef.IsChecked = false;
            btnVal.IsChecked = true;
            tbRef.Text = null;
            tbRef.Tag = null;
            showValueInput();
        }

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
