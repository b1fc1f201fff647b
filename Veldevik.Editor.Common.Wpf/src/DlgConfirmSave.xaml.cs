/*
 * Asks whether to save a list of unsaved files. The constructor fills the list box with their
 * names, and each button sets DialogResult and Confirm before closing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Editor.Common.Wpf;

public partial class DlgConfirmSave : Window
{
    public DlgConfirmSave()
    {
        InitializeComponent();
    }

    public DlgConfirmSave(string title, IList<string> unsavedFiles)
        : this()
    {
        Title = title;

        lbUnsavedFiles.Items.Clear();
        foreach (var s in unsavedFiles)
        {
            lbUnsavedFiles.Items.Add(s);
        }
    }

    public bool Confirm { get; private set; }

    private void YesButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Confirm = true;
        this.Close();
    }

    private void NoButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        // No also sets Confirm to true, so Confirm is false only after Cancel. Callers tell Yes
        // from No by DialogResult.
        Confirm = true;
        this.Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Confirm = false;
        this.Close();
    }
}
