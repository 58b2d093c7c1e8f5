/*
 * Modal email prompt. The constructor pre-fills the box with the given address and selects it. On
 * OK the text is trimmed and accepted only if it matches a loose pattern; it is then exposed
 * through EmailAddress with a true dialog result. Otherwise a warning is shown and the box is
 * refocused.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Windows.UserDialogs;

public partial class EmailInputDialog
{
    public string? EmailAddress { get; private set; }

    // Constructor that accepts an initial email address
    public EmailInputDialog(string initialEmail = "")
    {
        InitializeComponent();
        EmailTextBox.Text = initialEmail;
        EmailTextBox.Focus();
        EmailTextBox.SelectAll();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var email = EmailTextBox.Text.Trim();
            if (IsValidEmail(email))
            {
                EmailAddress = email;
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please enter a valid email address.", "Invalid Email",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                EmailTextBox.Focus();
            }
        }
        catch (Exception) { }
    }

    private bool IsValidEmail(string email)
    {
        try
        {
            // Simple email validation
            return System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
        catch (Exception) { return false; }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
