/*
 * Shows the current INumber and, unless the window is read-only, passes the trimmed new entry to
 * the caller's callback. On success it closes with DialogResult true; on failure it shows an error
 * and stays open.
 */
using System;
using System.Windows;

namespace SingleFeeder
{
    /// <summary>
    /// Shows the database's INumber and stores a new one; DialogResult is true when it was stored.
    /// </summary>
    public partial class NumberWindow : Window
    {
        private readonly Func<string, bool> updateINumber;

        public NumberWindow(bool readOnly, bool topmost, Func<string> getINumber, Func<string, bool> updateINumber, Window owner)
        {
            InitializeComponent();
            this.updateINumber = updateINumber;
            Topmost = topmost;
            Owner = owner;
            // getINumber is called once, during construction, so the shown value is not refreshed
            // later.
            tbCurrentNumber.Text = getINumber();
            if (readOnly)
            {
                // In read-only mode the new-number label, the text box and the OK button are all
                // hidden, so the window can only show the number and be closed.
                lblNewNumber.Visibility = tbNewNumber.Visibility = btnOk.Visibility = Visibility.Collapsed;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (updateINumber(tbNewNumber.Text.Trim()))
            {
                // Setting DialogResult closes a window that was opened with ShowDialog.
                DialogResult = true;
            }
            else
            {
                FGMessageBox.Show(SharedTextResources.NumberWindow_MessageNotStored, SharedTextResources.ErrorHeader, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
