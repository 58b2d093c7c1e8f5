/*
 * Modal name prompt. The constructor pre-fills the box with the given text and selects it. On OK
 * the text is trimmed and accepted only if the string helper's Windows file-name check passes; it
 * is then exposed through EpmName with a true dialog result. Otherwise the helper's error is shown
 * and the dialog stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.ElevPointMapping;

public partial class EpmDialog
{
    internal string? EpmName { get; private set; }

    private StringHelper.StringHelp stringHelper = new StringHelper.StringHelp();

    // Constructor that accepts an initial name
    public EpmDialog(string initialName = "")
    {
        InitializeComponent();
        tbxEpmName.Text = initialName;
        tbxEpmName.Focus();
        tbxEpmName.SelectAll();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string epmName = tbxEpmName.Text.Trim();
            // The `is var result` pattern keeps the validation result in scope, so the else branch
            // can still append result.Error to the warning.
            if (stringHelper.ValidateWindowsFileName(epmName) is var result && result.IsValid)
            {
                EpmName = epmName;
                DialogResult = true;
            }
            else
            {
                string message = "Please enter a valid name for file name usage.\n";
                message += result.Error;

                MessageBox.Show(message, "Invalid Name", MessageBoxButton.OK, MessageBoxImage.Warning);
                tbxEpmName.Focus();
            }
        }
        catch (Exception) { }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
