/*
 * Hosts the application shell. It opens the database file named in the application properties,
 * loads the registered company and builds the web service connector from that company's key and
 * guid. It then shows the disclaimer page, the main menu or the company details page. Every page
 * change goes through Navigate, which can ask before leaving an edit page with unsaved changes,
 * resets the header and context buttons, and loads the chosen page into one of two frames. Pages
 * call back through the public members to reach the database, set notification text and toggle the
 * F1/F2 buttons. Keyboard commands and window drags are forwarded to the current page by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using EquipmentManager.Data;
using EquipmentManager.Helpers;
using EquipmentManager.Pages;

using System.Threading;
using EquipmentManager.Data.Models;

namespace EquipmentManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Parameterless signature for the unsaved-changes notification that child pages raise
        /// through RaiseEvent_OnChildPageDetailsChanged.
        /// </summary>
        public delegate void OnChildPageDetailsChangedHandler();

        private EMDataContext _dbConnection;
        private WebServiceConnector _webServiceConnector;

        /// <summary>
        /// Read only by the constructor: when _createDatabase is true, tables are created on the
        /// opened database, with sample data if _createSampleData is also true.
        /// </summary>
        private bool _createDatabase = false;
        private bool _createSampleData = false;

        /// <summary>
        /// Colour of the notification label as laid out in XAML, captured once so that plain
        /// notification text can return to it after a red message.
        /// </summary>
        private Brush _initialNotificationLabelColor;
        /// <summary>
        /// Holds the one-shot timer that clears a timed notification, so it isn't collected before
        /// it fires.
        /// </summary>
        private Timer _clearNotificationTimer;
        /// <summary>
        /// Buttons found in the context button panel; DisableContextCommands walks this list, so it
        /// must be filled before the first Navigate.
        /// </summary>
        private List<Control> _contextButtons;

        private Page_Startup _pageStartup;
        private Page_MainMenu _pageMainMenu;
        private Page_CompanyDetails _pageCompanyDetails;
        private Page_EditEquipment _pageEditEquipment;
        private Page_EquipmentList _pageEquipmentList;
        private Page_Feedback _pageFeedback;
        /// <summary>
        /// Page currently shown in either frame; context commands are routed to it and Navigate
        /// checks its type for the unsaved-changes prompt.
        /// </summary>
        private Page _selectedPage = null;

        /// <summary>
        /// True only while Navigate swaps pages, so context commands arriving in that window are
        /// dropped instead of reaching a page that is being replaced.
        /// </summary>
        private bool _isNavigating = false;
        private bool _childPageDetailsChanged = false;
        private bool _equipmentListActionRequired = false;

        private EquipmentManager.Data.ViewModels.CompanyDetails _registeredCompany;

        public EMDataContext DBConnection { get { return _dbConnection; } }
        public WebServiceConnector WebServiceConnector { get { return _webServiceConnector; } }
        public Page SelectedPage { get { return _selectedPage; } }
        public EquipmentManager.Data.ViewModels.CompanyDetails RegisteredCompany { get { return _registeredCompany; } set { _registeredCompany = value; } }

        /// <summary>
        /// Event raised when the user selects a different equipment item while they have unsaved changes to equipment details
        /// </summary>
        public event OnChildPageDetailsChangedHandler OnChildPageDetailsChanged;
        /// <summary>
        /// The null-conditional call lets pages raise this safely even with no subscribers; the
        /// constructor subscribes the window's own handler.
        /// </summary>
        public void RaiseEvent_OnChildPageDetailsChanged() { OnChildPageDetailsChanged?.Invoke(); }

        public MainWindow()
        {
            InitializeComponent();
            this.OnChildPageDetailsChanged += MainWindow_OnChildPageDetailsChanged;

            // If the property is missing the cast yields null, File.Exists returns false and the
            // else branch shows the error message.
            string databasePath = (string)App.Current.Properties["DatabasePath"];
            if (File.Exists(databasePath))
            {
                // When the file is missing none of the fields below are set and no page is
                // navigated to.
                _dbConnection = new EMDataContext(databasePath);
                if (_createDatabase)
                    _dbConnection.CreateTables(backupBeforeCreate: false, populateSampleData: _createSampleData);

                // The company must be loaded before the connector is built, because it supplies
                // the API key and company guid.
                using (CompanyRepository cr = new CompanyRepository(_dbConnection))
                    _registeredCompany = cr.GetCompanyDetails();
                _webServiceConnector = new WebServiceConnector(
                    apiKey: _registeredCompany.GetAPIKey(),
                    companyGuid: _registeredCompany.CompanyGuid,
                    dbConnectionString: databasePath);

                // Captured before the first Navigate, which clears the notification text using
                // this colour.
                _initialNotificationLabelColor = txtMainNotification.Foreground;
                // Matching uses the exact runtime type, so only plain Button instances inside
                // panels and bordered panels are collected.
                _contextButtons = WPFHelpers.EnumerateControlsInPanel(panelMainContextButtons, typeof(Button));

                // Initial state is the startup page if the user hasn't accepted the disclaimer before
                if (_dbConnection.GetSetting("USER_ACCEPTED_DISCLAIMER") == null)
                    Navigate(state: ApplicationStates.Startup, value: null);
                else
                {
                    // A user who accepted the disclaimer skips the startup page and goes to
                    // company details until the stored company is valid.
                    if (this.RegisteredCompany.IsValid)
                        Navigate(state: ApplicationStates.MainMenu, value: null);
                    else
                        Navigate(state: ApplicationStates.CompanyDetails, value: null);
                }
            }
            else
                MessageBox.Show(string.Format("Couldn't find database file at {0}", databasePath));
        }

        /// <summary>
        /// Stays true until the next completed Navigate, which then asks the user before leaving an
        /// edit page.
        /// </summary>
        private void MainWindow_OnChildPageDetailsChanged()
        {
            _childPageDetailsChanged = true;
        }


        /* ---------------------------------------------------------------------------------------------
         *                                  XAML EVENTS 
         * ---------------------------------------------------------------------------------------------*/
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // The current page is told about the drag before DragMove runs.
                RouteCommandToCurrentPage("WINDOW_MOVE");
                this.DragMove();
            }
        }
        private void tbGarteRiaLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.equipment-vendor.example");
            // Marking the event handled stops it bubbling further up the element tree.
            e.Handled = true;
        }
        private void tbViewDisclaimer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Navigate(ApplicationStates.Startup);
            e.Handled = true;
        }
        private void tbSendFeedback_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Navigate(ApplicationStates.UserFeedback);
            e.Handled = true;
        }
        private void CommandBinding_ContextEscape(object sender, ExecutedRoutedEventArgs e)
        {
            RouteCommandToCurrentPage("ESCAPE");
        }
        private void CommandBinding_ContextF1(object sender, ExecutedRoutedEventArgs e)
        {
            RouteCommandToCurrentPage("F1");
        }
        private void CommandBinding_ContextF2(object sender, ExecutedRoutedEventArgs e)
        {
            RouteCommandToCurrentPage("F2");
        }

        private void RouteCommandToCurrentPage(string command)
        {
            if (!this._isNavigating && _selectedPage != null)
            {
                // Looks up a public method by name on the page's runtime type. Pages that lack
                // HandleContextCommand silently ignore commands.
                MethodInfo methodHandleContextCommand = _selectedPage.GetType().GetMethod("HandleContextCommand");
                if (methodHandleContextCommand != null)
                {
                    object[] args = new object[] { command };
                    methodHandleContextCommand.Invoke(_selectedPage, args);
                }
            }
        }

        /// <summary>
        /// The value argument only matters for AddEquipment, where an Equipment switches the page
        /// to edit mode. Passing showWarning as false skips the unsaved-changes prompt.
        /// </summary>
        public void Navigate(ApplicationStates state, object value = null, bool showWarning = true)
        {
            // Give warning to user if the user changes a page while he has unsaved changes on his current page
            if (this._childPageDetailsChanged && showWarning && _selectedPage != null)
            {
                Type selectedPageType = this._selectedPage.GetType();
                // Only these two pages prompt. On No the method returns before any state changes,
                // so the changed flag stays set and the current page remains.
                if (selectedPageType == typeof(Page_EditEquipment) ||
                    selectedPageType == typeof(Page_CompanyDetails))
                {
                    string warning = "Are you sure you want to leave this page? Any changes you have made will be lost";
                    if (MessageBox.Show(this, warning, "Confirm Exit", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return;
                }
            }

            _isNavigating = true;
            // Cleared here because the page being left is discarded or reset, and the next page
            // starts without changes.
            _childPageDetailsChanged = false;

            gridStartup.Visibility = Visibility.Hidden;
            gridMain.Visibility = Visibility.Visible;

            // Each navigation clears any notification, including ACTION REQUIRED, with the default
            // colour and stamps today's date.
            this.SetMainNotificationText(string.Empty);
            this.SetMainNotificationDateText(DateTime.Now);

            // The startup page keeps the current button states because it hides the main grid that
            // holds them.
            if (state != ApplicationStates.Startup)
                DisableContextCommands();

            switch (state)
            {
                case ApplicationStates.Startup:
                    gridMain.Visibility = Visibility.Hidden;
                    gridStartup.Visibility = Visibility.Visible;

                    // Startup, main menu, company details and feedback pages are created once and
                    // reused. The edit and list pages get a fresh instance on each visit.
                    if (_pageStartup == null)
                        _pageStartup = new Page_Startup(this);

                    frameStartup.Navigate(_pageStartup);
                    _selectedPage = _pageStartup;
                    break;

                case ApplicationStates.MainMenu:
                    SetMainApplicationText("MAIN MENU");

                    if (_pageMainMenu == null)
                        _pageMainMenu = new Page_MainMenu(this);

                    frameMain.Navigate(_pageMainMenu);
                    _selectedPage = _pageMainMenu;
                    break;

                case ApplicationStates.AddEquipment:
                    // The exact type must be Equipment: null, any other type or a subclass falls
                    // through to create mode.
                    if (value != null && value.GetType() == typeof(EquipmentManager.Data.Models.Equipment))
                    {
                        // Switch EDIT Mode
                        SetMainApplicationText("EDIT EQUIPMENT");
                        _pageEditEquipment = new Page_EditEquipment(
                            parent: this,
                            editMode: EquipmentEditModes.Edit,
                            equipment: (Equipment)value);
                    }
                    else
                    {
                        // Switch to CREATE Mode
                        SetMainApplicationText("ADD EQUIPMENT");
                        _pageEditEquipment = new Page_EditEquipment(
                            parent: this,
                            editMode: EquipmentEditModes.Create,
                            equipment: null);
                    }
                    frameMain.Navigate(_pageEditEquipment);
                    _selectedPage = _pageEditEquipment;
                    break;

                case ApplicationStates.EquipmentList:
                    SetMainApplicationText("EQUIPMENT LIST");

                    _pageEquipmentList = new Page_EquipmentList(this);
                    frameMain.Navigate(_pageEquipmentList);
                    _selectedPage = _pageEquipmentList;
                    break;

                case ApplicationStates.CompanyDetails:
                    SetMainApplicationText("COMPANY DETAILS");

                    if (_pageCompanyDetails == null)
                        _pageCompanyDetails = new Page_CompanyDetails(this);

                    // The save button is re-enabled after DisableContextCommands hid it, so
                    // company details can always be saved with F1.
                    this.EnableContextSave(true);
                    frameMain.Navigate(_pageCompanyDetails);
                    _selectedPage = _pageCompanyDetails;
                    break;

                case ApplicationStates.UserFeedback:
                    SetMainApplicationText("FEEDBACK");

                    if (_pageFeedback == null)
                        _pageFeedback = new Page_Feedback(this);

                    frameMain.Navigate(_pageFeedback);
                    _selectedPage = _pageFeedback;
                    break;
            }

            // Runs for every handled state; focusing the page lets keyboard shortcuts work on the
            // new content.
            _selectedPage.Focus();
            _isNavigating = false;
        }
        /// <summary>
        /// Closes the window directly, without asking the user.
        /// </summary>
        public void PromptAndExitApplication()
        {
            this.Close();
        }

        public void NavigateFromStartup()
        {
            // Stores the text "True". The constructor only checks that this setting exists, so any
            // stored value skips the startup page next time.
            _dbConnection.UpdateSetting("USER_ACCEPTED_DISCLAIMER", true.ToString());

            if (this.RegisteredCompany.IsValid)
                Navigate(ApplicationStates.MainMenu, value: null);
            else
                Navigate(ApplicationStates.CompanyDetails, value: null);
        }

        public void SetMainApplicationText(string text)
        {
            txtApplicationState.Text = text;
        }
        public void SetMainNotificationText(string text)
        {
            SetMainNotificationText(text, _initialNotificationLabelColor);
        }
        public void SetMainNotificationText(string text, Brush color)
        {
            txtMainNotification.Foreground = color;
            txtMainNotification.Text = text;
        }
        /// <summary>
        /// The timeout is in milliseconds and the timer fires once because the period is Infinite.
        /// For example, 3000 clears the label about three seconds later, whatever text it shows
        /// then.
        /// </summary>
        public void SetMainNotificationText(string text, int timeout)
        {
            SetMainNotificationText(text);
            // Keeping the timer in a field holds a reference to it; each call replaces the
            // previous one.
            _clearNotificationTimer = new Timer(TimerCallback_ClearMainNotificationText, state: null, dueTime: timeout, period: Timeout.Infinite);
        }
        public void SetMainNotificationText(string text, Brush color, int timeout)
        {
            SetMainNotificationText(text, color);
            _clearNotificationTimer = new Timer(TimerCallback_ClearMainNotificationText, state: null, dueTime: timeout, period: Timeout.Infinite);
        }
        /// <summary>
        /// The flag set here lets ResetMainNotificationText restore the red message after hover
        /// text replaced it.
        /// </summary>
        public void SetMainNotificationTextActionRequired()
        {
            this.SetMainNotificationText("ACTION REQUIRED", Brushes.Red);
            _equipmentListActionRequired = true;
        }
        public void SetMainNotificationTextNoActionRequired()
        {
            this.SetMainNotificationText(string.Empty);
            _equipmentListActionRequired = false;
        }
        /// <summary>
        /// Called when the mouse leaves a context button, so hover labels such as SAVE give way to
        /// the previous state. The red message only returns while the equipment list is the current
        /// page.
        /// </summary>
        public void ResetMainNotificationText()
        {
            // The 'action required' message has priority
            if (_equipmentListActionRequired &&
                _selectedPage != null &&
                _selectedPage.GetType() == typeof(Page_EquipmentList))
                this.SetMainNotificationText("ACTION REQUIRED", Brushes.Red);
            else
                this.SetMainNotificationText(string.Empty);
        }
        /// <summary>
        /// Timer callbacks run on a thread-pool thread, so the label is updated through the
        /// dispatcher.
        /// </summary>
        private void TimerCallback_ClearMainNotificationText(object state)
        {
            // Switch to UI thread
            this.Dispatcher.Invoke(() =>
            {
                this.SetMainNotificationText(string.Empty);
            });
        }
        public void SetMainNotificationDateText(DateTime date)
        {
            // Formats with the current culture as the full weekday, the day without a leading
            // zero, the full month name and a four-digit year, then upper-cases the result.
            this.txtMainNotificationDate.Text = date.ToString("dddd d MMMM yyyy").ToUpper();
        }

        public void EnableContextSave(bool enable)
        {
            btnF1ContextSave.IsEnabled = enable;
            // Disabling collapses the button, so it takes no layout space.
            btnF1ContextSave.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
        }
        public void EnableContextDelete(bool enable)
        {
            btnF2ContextDelete.IsEnabled = enable;
            btnF2ContextDelete.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Enabled state and visibility are separate here, so a forward or back button can stay
        /// visible but greyed out at the end of a list.
        /// </summary>
        public void EnableContextListNavigationForward(bool enable, bool keepVisible)
        {
            btnF2ContextForward.IsEnabled = enable;
            btnF2ContextForward.Visibility = keepVisible ? Visibility.Visible : Visibility.Collapsed;
        }
        public void EnableContextListNavigationBack(bool enable, bool keepVisible)
        {
            btnF1ContextBack.IsEnabled = enable;
            btnF1ContextBack.Visibility = keepVisible ? Visibility.Visible : Visibility.Collapsed;
        }
        public void DisableContextCommands()
        {
            foreach (Control c in _contextButtons)
            {
                // The escape button is matched by name and is never disabled, so ESC always works.
                // The others are Hidden, keeping their layout space.
                if (c.Name != "btnESCContextEscape")
                {
                    c.IsEnabled = false;
                    c.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Reloads the company from the database so later IsValid checks and feedback uploads see
        /// saved changes.
        /// </summary>
        public void RefreshCompanyDetails()
        {
            using (CompanyRepository cr = new CompanyRepository(_dbConnection))
            {
                _registeredCompany = cr.GetCompanyDetails();
            }
        }

        private void btnESCContextEscape_MouseEnter(object sender, MouseEventArgs e)
        {
            SetMainNotificationText("EXIT");
        }
        private void btnF1ContextSave_MouseEnter(object sender, MouseEventArgs e)
        {
            SetMainNotificationText("SAVE");
        }
        private void btnF2ContextDelete_MouseEnter(object sender, MouseEventArgs e)
        {
            SetMainNotificationText("DELETE");
        }
        private void btnF1ContextBack_MouseEnter(object sender, MouseEventArgs e)
        {
            SetMainNotificationText("PREVIOUS PAGE");
        }
        private void btnF2ContextForward_MouseEnter(object sender, MouseEventArgs e)
        {
            SetMainNotificationText("NEXT PAGE");
        }
        /// <summary>
        /// Shared MouseLeave handler for the context buttons; it undoes the hover text set by the
        /// MouseEnter handlers above.
        /// </summary>
        private void btnContext_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetMainNotificationText();
        }

        /// <summary>
        /// Closes the main window directly, like PromptAndExitApplication.
        /// </summary>
        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void btnMinimizeWindow_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
