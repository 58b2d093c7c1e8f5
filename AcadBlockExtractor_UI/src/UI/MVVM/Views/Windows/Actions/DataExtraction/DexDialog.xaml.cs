/*
 * Asks for a name that must be valid as a Windows file name, together with a choice to regenerate
 * IDs; the owner reads DexName and RegenerateIds once ShowDialog returns true.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using StringHelper;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.DataExtraction
{
    public partial class DexDialog : MetroWindow
    {
        internal string DexName { get; private set; } // to be read in by mother window
        internal bool RegenerateIds = false;
        
        StringHelp stringHelper = new StringHelp(); // using StringHelper.dll nuget package

        public DexDialog(string initialName = "")
        {
            InitializeComponent();
            // The initial name is preselected so typing replaces it.
            tbxDexName.Text = initialName;
            tbxDexName.Focus();
            tbxDexName.SelectAll();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Surrounding spaces are dropped before validation, so "  Plan A " is checked and
                // stored as "Plan A".
                string name = tbxDexName.Text.Trim();
                var (isValid, warningMessage) = stringHelper.ValidateWindowsFileName(name);

                if (isValid)
                {
                    DexName = name;
                    // A three-state checkbox left indeterminate reads as false.
                    RegenerateIds = chkRegenerateIds.IsChecked ?? false;
                    
                    // Setting DialogResult closes the dialog and makes ShowDialog return true;
                    // with an invalid name the dialog stays open and focus returns to the text
                    // box.
                    DialogResult = true;
                }
                else
                {
                    string message = "Please enter a valid name for file name usage.\n";
                    message += warningMessage;

                    MessageBox.Show(message, "Invalid Name", MessageBoxButton.OK, MessageBoxImage.Warning);
                    tbxDexName.Focus();
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
