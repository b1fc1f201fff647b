/*
 * Shows a list of strings to translate and asks for a source and a target language code, then
 * hands the checked codes back through ResultFrom and ResultTo. The constructor links the dialog
 * to its parent window. SetupDialog then fills in the localized labels, pre-fills the language
 * boxes in upper case and wraps each string in a DeepLTranslateItemContainer for the list box. OK
 * checks the input, stores the results and closes the dialog with true, and Cancel closes it with
 * false.
 */
using ApplicationLogic;
using DevExpress.Xpf.Core;
using GUIToolbox.Handlers;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Application = ApplicationLogic.Application;

namespace Framework.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for DeepLTranslateDialog.xaml
    /// </summary>
    public partial class DeepLTranslateDialog: ThemedWindow
    {
        LocalizationTableDialog _parent;
        /// <summary>
        /// Matches exactly two ASCII letters, so "de" and "EN" pass but "EN-US" or "d" fail.
        /// </summary>
        private Regex rx_langID = new Regex(@"^[A-Za-z]{2}$");

        /// <summary>
        /// Null when the source box was left blank, otherwise the trimmed upper-case code; set only
        /// when OK passes validation.
        /// </summary>
        public string? ResultFrom { get; set; }

        public string? ResultTo { get; set; }

        public DeepLTranslateDialog(List<string> items, string langFrom, string langTo, LocalizationTableDialog parent)
        {
            InitializeComponent();

            // The parent is kept so that its ParentWindow can show errors and exceptions on top of
            // this dialog.
            _parent = parent;
            this.Owner = _parent;

            SetupDialog(items, langFrom, langTo);
        }

        private void SetupDialog(List<string> items, string langFrom, string langTo)
        {
            this.Title = Application.LanguageHandler.AllText.Labels.T_DeepLTranslateDialogTitle;

            txtDialogName.Text = Application.LanguageHandler.AllText.Labels.T_DeepLTranslateDialogTitle;
            imgDialog.Source = IconHandler.ImageSource("dictionary_open", GUIToolbox.Handlers.IconHandler.ImageSizes.Size32px);

            txtFrom.Text = Application.LanguageHandler.AllText.Labels.T_DeepLTranslateDialogFrom + ":";
            txtTo.Text = Application.LanguageHandler.AllText.Labels.T_DeepLTranslateDialogTo + ":";
            txtLangID.Text = Application.LanguageHandler.AllText.Labels.T_DeepLTranslateLangID;
            txtItemList.Text = Application.LanguageHandler.AllText.Labels.T_DeepLTranslateDialogItemList + ":";

            btnOk.Content = Application.LanguageHandler.AllText.Labels.T_OK;
            btnCancel.Content = Application.LanguageHandler.AllText.Labels.T_Cancel;

            // Blank arguments leave the box as it is; otherwise " de " becomes "DE".
            if (!string.IsNullOrWhiteSpace(langFrom))
                tbFrom.Text = langFrom.Trim().ToUpper();

            if (!string.IsNullOrWhiteSpace(langTo))
                tbTo.Text = langTo.Trim().ToUpper();

            // Builds one container per input string in the same order; an empty list gives an
            // empty list box.
            List<DeepLTranslateItemContainer> containers = new List<DeepLTranslateItemContainer>();
            foreach (string item in items)
            {
                containers.Add(new DeepLTranslateItemContainer() { ItemText = item });
            }

            lbItems.ItemsSource = containers;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                _parent.ParentWindow.DisplayException(ex, this);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The source language is optional: blank text passes, but any non-blank text must
                // be two letters after trimming.
                if (!string.IsNullOrWhiteSpace(tbFrom.Text) && !rx_langID.IsMatch(tbFrom.Text.Trim()))
                {
                    _parent.ParentWindow.DisplayErrorMessage(
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DeepLTranslateErrorInvalidValue,
                        Application.LanguageHandler.AllText.Labels.T_DeepLTranslateDialogFrom), this);
                    return;
                }

                // The target language is required and must match the same two-letter pattern.
                if (string.IsNullOrWhiteSpace(tbTo.Text) || !rx_langID.IsMatch(tbTo.Text.Trim()))
                {
                    _parent.ParentWindow.DisplayErrorMessage(
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DeepLTranslateErrorInvalidValue,
                        Application.LanguageHandler.AllText.Labels.T_DeepLTranslateDialogTo), this);
                    return;
                }

                if (string.IsNullOrWhiteSpace(tbFrom.Text))
                    tbFrom.Text = string.Empty;

                if (!string.IsNullOrWhiteSpace(tbFrom.Text))
                    ResultFrom = tbFrom.Text.Trim().ToUpper();
                else
                    ResultFrom = null;

                ResultTo = tbTo.Text.Trim().ToUpper();
                // If the window was not opened with ShowDialog, WPF throws here, and the catch
                // below reports that exception.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                _parent.ParentWindow.DisplayException(ex, this);
            }
        }
    }

    /// <summary>
    /// Wraps one string for list binding, giving a one-line display form and a full-text tooltip.
    /// </summary>
    public class DeepLTranslateItemContainer
    {
        /// <summary>
        /// Gets or sets the display text.
        /// </summary>
        public string? ItemText { get; set; }

        /// <summary>
        /// Collapses every run of whitespace, including line breaks, into a single space, so "a\n\n
        /// b" becomes "a b"; blank text gives null.
        /// </summary>
        public string? ItemTextOneLine
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(ItemText))
                    return Regex.Replace(ItemText, @"\s+", " ").Trim();
                else
                    return null;
            }
        }

        /// <summary>
        /// Keeps inner line breaks so the tooltip shows the text as entered, removing only leading
        /// and trailing whitespace.
        /// </summary>
        public string? Tooltip
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(ItemText))
                    return ItemText.Trim();
                else
                    return null;
            }
        }
    }
}
