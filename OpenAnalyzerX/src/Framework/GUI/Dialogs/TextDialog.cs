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
    /// Zeigt einen längeren Text (z. B. Ausnahmeketten) schreibgeschützt an; der Text kann kopiert werden.
    /// </summary>
    public class TextDialog : ThemedWindow
    {
        public MainWindow ParentWindow { get; private set; }

        private readonly TextBox tbText = new TextBox
        {
            IsReadOnly = true,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            FontFamily = new System.Windows.Media.FontFamily("Consolas"),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };

        /// <param name="owner">Window the dialog is centred on.</param>
        /// <param name="title">Window title; without one the program name is shown.</param>
        /// <param name="iconName">Icon shown before the title (IconHandler name).</param>
        /// <param name="parentWindow">Main window for error display; taken from owner when that is the main window.</param>
        public TextDialog(string text, Window owner, string title = null, string iconName = null, MainWindow parentWindow = null)
        {
            ParentWindow = parentWindow ?? owner as MainWindow;
            DialogSetup.Place(this, owner);
            Title = string.IsNullOrWhiteSpace(title) ? Application.LanguageHandler.AllText.Dialogs.T_ApplicationName : title;
            Width = 700;
            Height = 500;
            if (!string.IsNullOrWhiteSpace(iconName))
                Icon = IconHandler.ImageSource(iconName);

            tbText.Text = text ?? string.Empty;

            SimpleButton btnCopy = new SimpleButton { Content = Application.LanguageHandler.AllText.Labels.T_Copy, MinWidth = 90, Glyph = IconHandler.ImageSource("copy") };
            btnCopy.Click += btnCopy_Click;
            SimpleButton btnClose = new SimpleButton { Content = Application.LanguageHandler.AllText.Labels.T_Close, MinWidth = 90, Margin = new Thickness(6, 0, 0, 0), IsCancel = true, IsDefault = true };
            btnClose.Click += (s, e) => Close();

            DockPanel buttons = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 8, 0, 0) };
            DockPanel.SetDock(btnCopy, Dock.Left);
            DockPanel.SetDock(btnClose, Dock.Right);
            buttons.Children.Add(btnCopy);
            buttons.Children.Add(btnClose);

            DialogSetup.Layout(this, null, buttons, tbText);
        }

        /// <summary>
        /// Switches line wrapping of the text on or off (off: long lines scroll sideways).
        /// </summary>
        public void SetTextWrap(bool state)
        {
            tbText.TextWrapping = state ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(tbText.Text ?? string.Empty);
            }
            catch (Exception ex)
            {
                ParentWindow?.DisplayException(ex, this);
            }
        }
    }
}
