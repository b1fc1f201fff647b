using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Framework.GUI.Controls;
using GUIToolbox.Handlers;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Hält einen AssignmentEditor in einem eigenen Fenster (z. B. für ein Element eines Listen-Parameters).
    /// Der Editor schreibt seine Änderungen selbst in die Parameter-Signatur; Editor.Assignment ist das Ergebnis.
    /// </summary>
    public class AssignmentEditorDialog : ThemedWindow
    {
        public AssignmentEditor Editor { get; private set; }

        public ParameterAssignmentDialog ParentDialog { get; private set; }

        public AssignmentEditorDialog(AssignmentEditor editor, ParameterAssignmentDialog parentDialog)
        {
            var labels = Application.LanguageHandler.AllText.Labels;
            Editor = editor;
            ParentDialog = parentDialog;
            DialogSetup.Place(this, parentDialog);
            Width = 480;
            SizeToContent = SizeToContent.Height;
            Title = Application.LanguageHandler.AllText.Dialogs.T_AssignmentEditorDialog + " - " + editor.ParameterSignature.DisplayName;
            Icon = IconHandler.ImageSource("tool_pencil");

            SimpleButton btnClose = new SimpleButton { Content = labels.T_OK, MinWidth = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            // Moving the focus to the button first lets a typed value be taken over by the editor.
            btnClose.Click += (s, e) => { btnClose.Focus(); DialogResult = true; };

            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(editor);
            panel.Children.Add(btnClose);
            Content = panel;
        }
    }
}
