using System.Windows;

namespace EquipmentManager
{
    /// <summary>
    /// Asks the user to confirm an action; ShowDialog gives true on Yes or OK.
    /// </summary>
    public partial class ConfirmationWindow : Window
    {
        public ConfirmationWindow(string message, MessageBoxButton buttons)
        {
            InitializeComponent();

            this.txtMessage.Text = message;

            // Only the buttons asked for are shown
            this.btnYes.Visibility = (buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel) ? Visibility.Visible : Visibility.Collapsed;
            this.btnNo.Visibility = this.btnYes.Visibility;
            this.btnOk.Visibility = (buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel) ? Visibility.Visible : Visibility.Collapsed;
            this.btnCancel.Visibility = (buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
