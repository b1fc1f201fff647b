using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using auditAnalyzer;
using DevExpress.Xpf.Accordion;
using DevExpress.Xpf.Core;
using Framework.GUI.Controls;
using GUIToolbox.Handlers;
using NordaRa;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Ordnet den Parametern eines Bausteins Werte oder Referenzen zu: je Parameter ein aufklappbarer Eintrag mit
    /// Beschreibung und Editor (Listen-Parameter: ArrayEditor, sonst AssignmentEditor). Die Editoren ändern die
    /// Parameter direkt; Abbrechen stellt die Zuordnungen wieder her, die beim Öffnen galten.
    /// </summary>
    public class ParameterAssignmentDialog : ThemedWindow
    {
        public MainWindow ParentWindow { get; private set; }

        public AppNodeHandler NodeHandler { get; private set; }

        private readonly System.Windows.Controls.TreeView tvParameters = new System.Windows.Controls.TreeView();
        private readonly Dictionary<BaseParameterSignature, List<BaseAssignment>> _backup = new Dictionary<BaseParameterSignature, List<BaseAssignment>>();
        private readonly Dictionary<BaseParameterSignature, Image> _statusImages = new Dictionary<BaseParameterSignature, Image>();
        private bool _applied;

        public ParameterAssignmentDialog(MainWindow parent, AppNodeHandler nodeHandler)
        {
            ParentWindow = parent;
            NodeHandler = nodeHandler;
            DialogSetup.Place(this, parent);
            Width = 640;
            Height = 700;
            Title = Application.LanguageHandler.AllText.Dialogs.T_ParameterAssignmentDialog + " - " + nodeHandler.DisplayName;
            Icon = IconHandler.ImageSource("keyboard");

            StackPanel buttons = DialogSetup.OkCancelButtons(btnOK_Click, out _);

            DockPanel panel = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(tvParameters);
            Content = panel;

            // A frozen app shows its parameters read-only.
            bool enabled = !(nodeHandler.App?.IsFrozen ?? false);
            foreach (BaseParameterSignature parameter in nodeHandler.App.ParameterSignatures.Where(p => !p.IsHidden))
            {
                _backup[parameter] = parameter.Assignments?.Select(a => a.Clone()).ToList() ?? new List<BaseAssignment>();
                tvParameters.Items.Add(CreateItem(parameter, enabled));
            }

            DynamicSettings.RestoreDialogSettings(this);
            Closing += ParameterAssignmentDialog_Closing;
        }

        private AccordionItem CreateItem(BaseParameterSignature parameter, bool enabled)
        {
            Image status = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
            _statusImages[parameter] = status;
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(status);
            header.Children.Add(new TextBlock { Text = parameter.DisplayName, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center });

            AccordionItem item = new AccordionItem { Header = header, IsExpanded = true, Tag = parameter };
            // Item 0 is the description, item 1 the editor (ArrayEditor replaces item 1 when switching to a reference).
            item.Items.Add(new TextBlock { Text = parameter.DescriptionLocalized, TextWrapping = TextWrapping.Wrap, MaxWidth = 560, Margin = new Thickness(0, 0, 0, 4) });
            item.Items.Add(CreateEditor(parameter, item, enabled));
            UpdateStatus(parameter);
            return item;
        }

        private FrameworkElement CreateEditor(BaseParameterSignature parameter, AccordionItem item, bool enabled)
        {
            if (parameter.IsArray)
            {
                ArrayEditor arrayEditor = new ArrayEditor(NodeHandler, parameter, this, item, enabled) { MinWidth = 400 };
                arrayEditor.EditValueChanged += (s, e) => UpdateStatus(parameter);
                return arrayEditor;
            }
            return new AssignmentEditor(NodeHandler, parameter.Assignments?.FirstOrDefault(), parameter, this, item, false, enabled) { MinWidth = 400 };
        }

        /// <summary>
        /// Called by the editors after they changed a parameter's assignments.
        /// </summary>
        public void EditValueChanged(BaseParameterSignature parameter)
        {
            UpdateStatus(parameter);
        }

        private void UpdateStatus(BaseParameterSignature parameter)
        {
            if (!_statusImages.TryGetValue(parameter, out Image image)) return;
            ValidationStatus status = parameter.ValidateAssignments();
            bool valid = status.Code == ValidationStatus.ValidationCode.Valid || status.Code == ValidationStatus.ValidationCode.NotAssignedButOptional;
            image.Source = IconHandler.ImageSource(valid ? "ok" : "delete");
            image.ToolTip = valid ? null : status.Message;
        }

        /// <summary>
        /// Puts a new, empty editor in the place of the parameter's editor (after its assignments were removed).
        /// </summary>
        public void RemoveEditor(AppNodeHandler nodeHandler, BaseParameterSignature parameter, AccordionItem item)
        {
            Logging.TraceEnterMethods();
            while (item.Items.Count > 1)
                item.Items.RemoveAt(1);
            item.Items.Add(CreateEditor(parameter, item, true));
            UpdateStatus(parameter);
            Logging.TraceLeaveMethods();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Moving the focus lets an editor take over a value still being typed.
                ((UIElement)sender).Focus();
                _applied = true;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                ParentWindow?.DisplayException(ex, this);
            }
        }

        private void ParameterAssignmentDialog_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                DynamicSettings.SetDialogSettings(this);
                if (!_applied)
                {
                    // Cancel: the parameters get back the assignments they had when the dialog opened.
                    foreach (var entry in _backup)
                    {
                        entry.Key.Assignments.Clear();
                        entry.Key.Assignments.AddRange(entry.Value);
                    }
                }
                NodeHandler.UpdateAll();
            }
            catch (Exception ex)
            {
                ParentWindow?.DisplayException(ex, this);
            }
        }
    }
}
