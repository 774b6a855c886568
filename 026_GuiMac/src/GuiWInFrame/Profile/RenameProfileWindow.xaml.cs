/*
 * Builds a dialog that edits an existing profile name, shown prefilled and fully selected, and
 * passes the new name to the owning ProfileSettingsWindow. As the name changes, it applies the
 * same character filter and 24-character limit used when creating a profile.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace GuiWInFrame.Profile
{
  
    /// <summary>
    /// Interaction logic for RenameProfileWindow.xaml
    /// </summary>
    public partial class RenameProfileWindow : Window
    {
        private readonly string _currentProfileName;
        private string _filterRegexPattern = @"[^\w\.\-_ ]";
        private int _stringMaxLength = 24;
        public RenameProfileWindow(string currentProfileName)
        {
            InitializeComponent();

            _currentProfileName = currentProfileName;
            ProfileNameTextBox.Text = currentProfileName;
            // Selects the whole name so that typing replaces it.
            ProfileNameTextBox.Select(0,currentProfileName.Length);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ProfileNameTextBox.Text))
            {
                MessageBox.Show("Profile name missing");
                return;
            }

            var parentWindow = Owner as ProfileSettingsWindow;
            // Owner must be a ProfileSettingsWindow; it receives the edited text as the new name.
            parentWindow.InvokeRenameProfile(ProfileNameTextBox.Text);
            Close();
        }

        private void ProfileNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_filterRegexPattern))
            {

                string orginalText = ProfileNameTextBox.Text;
                string filteredText = Regex.Replace(ProfileNameTextBox.Text, _filterRegexPattern, "");

                if (filteredText.Length > _stringMaxLength)
                {
                    filteredText = filteredText.Substring(0, _stringMaxLength);

                }

                if (orginalText.Length != filteredText.Length)
                {
                    // The caret shift is the number of removed characters, clamped at zero; e.g. a
                    // 30-character name assigned in the constructor with the caret at 0 gives 0 -
                    // 6 = -6, so the caret goes to 0.
                    int selectionIndex = ProfileNameTextBox.SelectionStart - (orginalText.Length - filteredText.Length);
                    if (selectionIndex < 0)
                        selectionIndex = 0;

                    ProfileNameTextBox.Text = filteredText;
                    ProfileNameTextBox.SelectionStart = selectionIndex;
                }
            }         
        }
    }
}
