/*
 * Main menu offering three screens: the equipment list, adding equipment and company details. Each
 * can be reached by a button click, by a shortcut command whose parameter names the key, or by a
 * command that acts on the button last hovered. Hovering records that choice in _selectedShortcut
 * and shows a label in the parent's notification text. Leaving a button resets the text but keeps
 * the choice. A promo image named by the application property "PromoImagePath" is shown and
 * reloaded whenever App raises OnPromoImageShouldChange. Escape asks the parent to prompt and
 * exit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace EquipmentManager.Pages
{
    /// <summary>
    /// Interaction logic for Page_MainMenu.xaml
    /// </summary>
    public partial class Page_MainMenu : System.Windows.Controls.Page
    {
        #region Enums

        /// <summary>
        /// None is the default value, so the execute command does nothing until a button has been
        /// hovered.
        /// </summary>
        private enum FnOptions
        {
            None,
            F1EquipmentList,
            F2AddEquipment,
            F3CompanyDetails
        }

        #endregion // Enums

        #region Private fields

        private MainWindow _parent;
        /// <summary>
        /// Not cleared on mouse leave, so the last hovered button remains the target of
        /// CommandBinding_MainMenuShortcutExecute.
        /// </summary>
        private FnOptions _selectedShortcut;

        #endregion // Private fields

        #region Class constructor

        public Page_MainMenu(MainWindow parent)
        {
            InitializeComponent();
            _parent = parent;

            // The image is set once here and again on each promo change event subscribed just
            // below.
            SetCurrentPromoImage();
            
            // Subscribe to the promo image changed event in App
            (Application.Current as App).OnPromoImageShouldChange += new App.OnPromoImageShouldChangeHandler(OnPromoImageShouldChange);
        }

        #endregion // Class Constructor

        #region Class Methods

        /// <summary>
        /// Off the UI thread, it posts itself back through the Dispatcher and returns. The posted
        /// call then passes CheckAccess and updates the image. BeginInvoke does not wait, so the
        /// calling thread isn't blocked.
        /// </summary>
        private void OnPromoImageShouldChange()
        {
            // This method is triggered *only* from a timer thread
            if (!this.Dispatcher.CheckAccess())
            {
                // Reset on the main UI thread
                this.Dispatcher.BeginInvoke(new App.OnPromoImageShouldChangeHandler(OnPromoImageShouldChange), new object[] { });
                return;
            }

            SetCurrentPromoImage();
        }

        public void HandleContextCommand(String command)
        {
            const String ESCAPE = "ESCAPE";
            // Uppercased so that "escape" also matches. A null command would throw here.
            String cmd = command.ToUpper();
            switch (cmd)
            {
                case ESCAPE:
                    _parent.PromptAndExitApplication();
                    break;
            }
        }

        public void SetCurrentPromoImage()
        {
            try
            {
                String currentPromoImagePath = (String)Application.Current.Properties["PromoImagePath"];
                // With no stored path, a fixed default name is used and written to the database
                // setting. Application.Current.Properties itself is not updated here.
                if (String.IsNullOrEmpty(currentPromoImagePath))
                {
                    currentPromoImagePath = "_BPRIAEM";
                    _parent.DBConnection.UpdateSetting("PROMO_IMAGE_CURRENT_V2", currentPromoImagePath);
                }
                // Builds a relative pack URI to a .jpg resource in the EquipmentManager assembly's
                // BGE folder. Any exception in this block is logged through the database
                // connection instead of propagating, and the image source is then left unchanged.
                BitmapImage promoImage = new BitmapImage(new Uri(String.Format("/EquipmentManager;component/BGE/{0}.jpg", currentPromoImagePath), UriKind.Relative));
                imgMainMenuPromotion.Source = promoImage;
            }
            catch (Exception ex)
            {
                _parent.DBConnection.LogGeneralException(ex);
            }
        }

        private void btnF1EquipmentList_Click(object sender, RoutedEventArgs e)
        {
            _parent.Navigate(ApplicationStates.EquipmentList, null, true);
        }

        private void btnF2AddEquipment_Click(object sender, RoutedEventArgs e)
        {
            _parent.Navigate(ApplicationStates.AddEquipment, null, true);
        }

        private void btnF3CompanyDetails_Click(object sender, RoutedEventArgs e)
        {
            _parent.Navigate(ApplicationStates.CompanyDetails, null, true);
        }

        /// <summary>
        /// A null or non-string parameter becomes empty and matches no case, so nothing happens.
        /// </summary>
        private void CommandBinding_MainMenuShortcut(object sender, ExecutedRoutedEventArgs e)
        {
            const String F1 = "F1";
            const String F2 = "F2";
            const String F3 = "F3";

            String command = e.Parameter as String ?? String.Empty;
            switch (command)
            {
                case F1:
                    _parent.Navigate(ApplicationStates.EquipmentList, null, true);
                    break;
                case F2:
                    _parent.Navigate(ApplicationStates.AddEquipment, null, true);
                    break;
                case F3:
                    _parent.Navigate(ApplicationStates.CompanyDetails, null, true);
                    break;
            }
        }

        /// <summary>
        /// Acts on whichever button was last hovered rather than on a command parameter.
        /// </summary>
        private void CommandBinding_MainMenuShortcutExecute(object sender, ExecutedRoutedEventArgs e)
        {
            switch (_selectedShortcut)
            {
                case FnOptions.None:
                    break;
                case FnOptions.F1EquipmentList:
                    _parent.Navigate(ApplicationStates.EquipmentList, null, true);
                    break;
                case FnOptions.F2AddEquipment:
                    _parent.Navigate(ApplicationStates.AddEquipment, null, true);
                    break;
                case FnOptions.F3CompanyDetails:
                    _parent.Navigate(ApplicationStates.CompanyDetails, null, true);
                    break;
            }
        }

        private void btnF1EquipmentList_MouseEnter(object sender, MouseEventArgs e)
        {
            _selectedShortcut = FnOptions.F1EquipmentList;
            _parent.SetMainNotificationText("VIEW EQUIPMENT LIST");
        }

        private void btnF2AddEquipment_MouseEnter(object sender, MouseEventArgs e)
        {
            _selectedShortcut = FnOptions.F2AddEquipment;
            _parent.SetMainNotificationText("ADD EQUIPMENT");
        }

        private void btnF3CompanyDetails_MouseEnter(object sender, MouseEventArgs e)
        {
            _selectedShortcut = FnOptions.F3CompanyDetails;
            _parent.SetMainNotificationText("COMPANY DETAILS");
        }

        private void btnMainMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            _parent.ResetMainNotificationText();
        }

        #endregion // Class Methods
    }
}
