using System;
using System.Windows;
using System.Windows.Controls;
using auditAnalyzer;
using DevExpress.Xpf.Core;
using GUIToolbox.Handlers;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Fragt einen Namen ab, zum Hinzufügen oder Umbenennen eines Elements. Result hält den eingegebenen Namen
    /// (ohne führende und folgende Leerzeichen); OK ist nur mit einem nicht leeren Namen möglich. Verdeckt fragt
    /// er ein Passwort ab, das Result unverändert hält.
    /// </summary>
    public class SimpleAddRenameDialog : ThemedWindow
    {
        public MainWindow ParentWindow { get; private set; }

        public AddRenameDialogMode Mode { get; private set; }

        public string Result { get; private set; }

        private readonly TextBox tbName = new TextBox { MinWidth = 300, Margin = new Thickness(0, 4, 0, 0) };

        private readonly PasswordBox pbPassword = new PasswordBox { MinWidth = 300, Margin = new Thickness(0, 4, 0, 0) };

        /// <param name="itemTypeName">What is added or renamed (e.g. "Baustein"), shown in the title.</param>
        /// <param name="placementTarget">Element the dialog opens under (e.g. the selected row); null: centred on the main window.</param>
        /// <param name="selectText">Selects the given name, so typing replaces it.</param>
        /// <param name="label">Text above the input; null: the name label.</param>
        /// <param name="isPassword">Hidden input (a password); Result keeps it as typed.</param>
        public SimpleAddRenameDialog(MainWindow parent, string itemTypeName, string value, AddRenameDialogMode mode, FrameworkElement placementTarget = null, bool selectText = false,
            string label = null, bool isPassword = false)
        {
            var labels = Application.LanguageHandler.AllText.Labels;
            ParentWindow = parent;
            Mode = mode;
            DialogSetup.Place(this, parent);
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            Title = (mode == AddRenameDialogMode.Rename ? labels.T_Rename : labels.T_Add) + (string.IsNullOrWhiteSpace(itemTypeName) ? string.Empty : ": " + itemTypeName);
            Icon = IconHandler.ImageSource(mode == AddRenameDialogMode.Rename ? "tool_pencil" : "add");

            // Opens under the placement target instead of centred.
            if (placementTarget != null && placementTarget.IsVisible)
            {
                Point pos = placementTarget.PointToScreen(new Point(0, placementTarget.ActualHeight));
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = pos.X;
                Top = pos.Y;
            }

            tbName.Text = value ?? string.Empty;
            StackPanel buttons = DialogSetup.OkCancelButtons(btnOK_Click, out SimpleButton btnOK);
            btnOK.IsEnabled = !string.IsNullOrWhiteSpace(tbName.Text);
            tbName.TextChanged += (s, e) => btnOK.IsEnabled = !string.IsNullOrWhiteSpace(tbName.Text);
            pbPassword.PasswordChanged += (s, e) => btnOK.IsEnabled = pbPassword.Password.Length > 0;
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = label ?? labels.T_Name + ":" });
            panel.Children.Add(isPassword ? pbPassword : tbName);
            panel.Children.Add(buttons);
            Content = panel;

            Loaded += (s, e) =>
            {
                if (isPassword)
                {
                    pbPassword.Focus();
                    return;
                }
                tbName.Focus();
                if (selectText) tbName.SelectAll();
                else tbName.CaretIndex = tbName.Text.Length;
            };
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (pbPassword.Password.Length > 0)
                {
                    Result = pbPassword.Password;
                    DialogResult = true;
                    return;
                }
                if (string.IsNullOrWhiteSpace(tbName.Text)) return;
                Result = tbName.Text.Trim();
                DialogResult = true;
            }
            catch (Exception ex)
            {
                ParentWindow?.DisplayException(ex, this);
            }
        }
    }
}
