/*
 * A WPF page for creating a new equipment record or editing an existing one, bound to a single
 * Equipment object through its DataContext. The host MainWindow sends keyboard or menu commands to
 * HandleContextCommand. F1 checks the dates and the model, then saves on a background thread and
 * uploads the record to a web service. ESCAPE leaves the page, and F2 marks an edited record
 * deleted. Change handlers on the text boxes, combo boxes and date pickers tell the parent once
 * that there are unsaved details. They only count after the Loaded event, so values filled in
 * while the page builds are ignored.
 */
namespace EquipmentManager.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using Data.Models;

    /// <summary>
    /// Interaction logic for Page_EditEquipment.xaml
    /// </summary>
    public partial class Page_EditEquipment : Page
    {
        /// <summary>
        /// Host window; supplies the database connection, web service connector, navigation, status
        /// text and context-menu switches.
        /// </summary>
        private MainWindow _parent = null;
        private EquipmentEditModes _editMode;
        private List<string> _equipmentTypes { get; set; }
        private Equipment _equipment = null;
        /// <summary>
        /// Set only by date changes made after load; while false, ValidateDates skips every check
        /// and returns true.
        /// </summary>
        private bool _datesChanged = false;
        /// <summary>
        /// Latches true after the first change is reported to the parent, so the parent is notified
        /// only once per load.
        /// </summary>
        private bool _detailsChanged = false;
        /// <summary>
        /// Stays false until the Loaded event, so events fired while bindings fill the controls are
        /// not counted as user changes.
        /// </summary>
        private bool _pageLoaded = false;

        private List<DatePicker> _datePickers = null;
        private List<TextBox> _textBoxes = null;
        private List<ComboBox> _comboBoxes = null;


        public Equipment SelectedEquipment
        {
            get { return this._equipment; }
            set { this._equipment = value; }
        }

        /// <summary>
        /// Raised from the save worker thread, not the UI thread, so any handler that touches
        /// controls must marshal to the Dispatcher.
        /// </summary>
        public delegate void OnSaveEquipmentSucceededHandler();
        public event OnSaveEquipmentSucceededHandler OnSaveEquipmentSucceeded;

        /// <summary>
        /// Does nothing when there are no subscribers; the page subscribes itself in the
        /// constructor, so in practice at least one handler runs.
        /// </summary>
        public void RaiseEvent_OnSaveEquipmentSucceeded()
        {
            if (OnSaveEquipmentSucceeded != null)
            {
                OnSaveEquipmentSucceeded();
            }
        }

        public delegate void OnUploadEquipmentSucceededHandler();
        public event OnUploadEquipmentSucceededHandler OnUploadEquipmentSucceeded;

        /// <summary>
        /// Called on the worker thread after a successful post or put to the web service.
        /// </summary>
        public void RaiseEvent_OnUploadEquipmentSucceeded()
        {
            if (OnUploadEquipmentSucceeded != null)
            {
                OnUploadEquipmentSucceeded();
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Page_EditEquipment(MainWindow parent, EquipmentEditModes editMode, Equipment equipment = null)
        {
            InitializeComponent();

            this._parent = parent;
            this._editMode = editMode;

            // Only Edit mode with a supplied record reuses it; in Create mode, or in Edit mode
            // with null, a fresh record gets a new GUID Id and the parent's company GUID, while
            // _editMode keeps the value passed in.
            if (editMode == EquipmentEditModes.Edit && equipment != null)
            {
                this._equipment = equipment;
            }
            else
            {
                this._equipment = new Equipment
                                      {
                                          Id = Guid.NewGuid().ToString(), CompanyGuid = this._parent.RegisteredCompany.CompanyGuid
                                      };
            }

            // add the current type if it isn't one of the listed types
            var items = this.cbEquipmentType.Items.OfType<ComboBoxItem>();

            // Matching compares ComboBoxItem content as a case-sensitive string; the missing type
            // is added as a plain string, not a ComboBoxItem, so cbEquipmentType_SelectionChanged
            // ignores it.
            if (!string.IsNullOrEmpty(_equipment.Type) && items.FirstOrDefault(o => o.Content as string == this._equipment.Type) == null)
            {
                this.cbEquipmentType.Items.Add(_equipment.Type);
            }

            // set the dataContext
            this.DataContext = this._equipment;

            // context menu
            if (editMode == EquipmentEditModes.Edit)
            {
                // Delete is offered only for existing records, while save is enabled in both
                // modes.
                this._parent.EnableContextDelete(true);
            }

            this._parent.EnableContextSave(true);

            // Loaded event
            this.Loaded += new RoutedEventHandler(Page_EditEquipment_Loaded);

            #region ChildPage change events

            // saving new equipment result
            this.OnSaveEquipmentSucceeded += new Page_EditEquipment.OnSaveEquipmentSucceededHandler(Page_EditEquipment_OnSaveEquipmentSucceeded);

            #endregion

            // initialise controls
            this._datePickers = new List<DatePicker>();
            // These lists let the handlers below act on every picker, text box or combo box at
            // once; WINDOW_MOVE and dp_CalendarOpened walk _datePickers.
            this._textBoxes = new List<TextBox>();
            this._comboBoxes = new List<ComboBox>();

            // define relevant controls
            this._datePickers.AddRange(new List<DatePicker>(){ this.dpEquipmentCalibrationDate, this.dpEquipmentExpiryDate, this.dpEquipmentReminderDate });
            this._textBoxes.AddRange(
                new List<TextBox>()
                    {
                        this.tbEquipmentManufacturer, this.tbEquipmentModel, this.tbEquipmentSerialNumber, this.tbEquipmentCertificateNumber,
                        this.tbReminder1_Name, this.tbReminder1_Email, this.tbReminder2_Name, this.tbReminder2_Email, this.tbReminderNotes
                    });
            this._comboBoxes.AddRange(new List<ComboBox>(){ this.cbEquipmentType, this.cbEquipmentReminderType });

            // hook events
            // text fields
            this._textBoxes.ForEach(tb => tb.TextChanged += new TextChangedEventHandler(tb_TextChanged));
            // combo boxes
            this._comboBoxes.ForEach(cb => cb.SelectionChanged += new SelectionChangedEventHandler(cb_SelectionChanged));
        }

        #region Events
        /// <summary>
        /// Handler for combo box selections being changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The type combo also has cbEquipmentType_SelectionChanged; both respond to the same
            // selection.
            this.CheckAndRaiseDetailsChangedEvent();
        }

        /// <summary>
        /// Handler for text fields being changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.CheckAndRaiseDetailsChangedEvent();
        }

        /// <summary>
        /// Page_EditEquipment_OnSaveEquipmentSucceeded
        /// </summary>
        private void Page_EditEquipment_OnSaveEquipmentSucceeded()
        {
            // The save event arrives on the worker thread, so the handler requeues itself on the
            // UI thread and returns; the second call passes CheckAccess and navigates.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Page_EditEquipment.OnSaveEquipmentSucceededHandler(Page_EditEquipment_OnSaveEquipmentSucceeded));
                return;
            }

            // navigate back to equipment list; the changes are saved, so no unsaved-changes warning
            this._parent.Navigate(ApplicationStates.EquipmentList, null, showWarning: false);
        }

        /// <summary>
        /// Page_EditEquipment_Loaded
        /// </summary>
        private void Page_EditEquipment_Loaded(object sender, RoutedEventArgs e)
        {
            // From here on control changes count as user edits; _detailsChanged is cleared so the
            // next edit is reported again after a reload.
            this._pageLoaded = true;
            this._detailsChanged = false;
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Checks if Details have been changed and raises the event
        /// </summary>
        private void CheckAndRaiseDetailsChangedEvent()
        {
            // Example: three keystrokes after load raise the parent event on the first one only;
            // keystrokes before Loaded raise nothing.
            if (this._pageLoaded == true && this._detailsChanged == false)
            {
                this._parent.RaiseEvent_OnChildPageDetailsChanged();
                this._detailsChanged = true;
            }
        }

        #endregion

        #region PageCommands

        /// <summary>
        /// InterChange HandleContextCommand
        /// </summary>
        /// <param name="command"></param>
        public void HandleContextCommand(string command)
        {
            // Focusing the page moves focus off the control being edited, which can push a pending
            // text binding into _equipment before the command reads it.
            this.Focus();

            switch (command)
            {
                case "ESCAPE":
                    // Both exits pass showWarning true, so the parent can warn about unsaved
                    // changes; edits go back to the list, while creation goes back to the main
                    // menu.
                    if (this._editMode == EquipmentEditModes.Edit)
                    {
                        this._parent.Navigate(ApplicationStates.EquipmentList, null, showWarning: true);
                        return;
                    }

                    this._parent.Navigate(ApplicationStates.MainMenu, null, showWarning: true);
                    break;
                case "F1":
                    // save
                    bool datesValid = this.ValidateDates();
                    // Both checks run before either result is tested, so the date pickers are
                    // always coloured. When both fail, both messages are sent in turn, with DATA
                    // MISSING last.
                    bool equipmentValid = this._equipment.IsValid;

                    // valid?
                    if (equipmentValid && datesValid)
                    {
                        // show progress indicator and save on a different thread
                        this._parent.SetMainNotificationText("SAVING...");

                        // The save runs off the UI thread, so the page stays responsive; the
                        // worker reports back through Dispatcher.BeginInvoke and the save event.
                        Thread saveThread = new Thread(Thread_SaveEquipmentDetails);
                        saveThread.Start();
                    }
                    else
                    {
                        if (datesValid == false)
                        {
                            this._parent.SetMainNotificationText("DATE RANGE ERROR", Brushes.Red, 2000);
                        }

                        if (equipmentValid == false)
                        {
                            this._parent.SetMainNotificationText("DATA MISSING", Brushes.Red, 2000);
                        }
                    }
                    break;
                case "F2":
                    // delete?
                    if (this._editMode == EquipmentEditModes.Edit)
                    {
                        ConfirmationWindow window = new ConfirmationWindow("DELETE REMINDER?", MessageBoxButton.YesNo);
                        window.Owner = Window.GetWindow(this);

                        // A confirmed delete is a soft delete: DeletedAt is stamped and the record
                        // updated rather than removed, and the UpdateRecord result is not checked
                        // before navigating away.
                        if (window.ShowDialog() == true)
                        {
                            this._equipment.DeletedAt = DateTime.Now;
                            this._parent.DBConnection.UpdateRecord(this._equipment);

                            this._parent.Navigate(ApplicationStates.EquipmentList, null, showWarning: true);
                            return;
                        }
                    }
                    break;
                case "WINDOW_MOVE":
                    // Closes any open calendar popup so it is not left floating where the window
                    // used to be.
                    this._datePickers.ForEach(dp => dp.IsDropDownOpen = false);
                    break;
            }
        }

        /// <summary>
        /// Worker - save equipment details
        /// </summary>
        private void Thread_SaveEquipmentDetails()
        {
            int result;
            switch (this._editMode)
            {
                case EquipmentEditModes.Create:
                    this._equipment.CreatedAt = DateTime.Now;
                    // The record as bound at this moment is written; the UI thread can still edit
                    // _equipment while this runs.
                    result = this._parent.DBConnection.InsertRecord(this._equipment);
                    break;
                // Every mode other than Create updates the existing record and stamps UpdatedAt.
                default:
                    this._equipment.UpdatedAt = DateTime.Now;
                    result = this._parent.DBConnection.UpdateRecord(this._equipment);
                    break;
            }

            // A failed save (-1) is reported on the UI thread and the page stays open with its changes
            if (result == -1)
            {
                this.Dispatcher.BeginInvoke((Action)(() => this._parent.SetMainNotificationText("SAVE FAILED", Brushes.Red, 2000)));
                return;
            }

            // notify an equipment item has been saved
            this.RaiseEvent_OnSaveEquipmentSucceeded();

            // Web Service
            bool webServiceSuccess = false;
            // existing at web service?
            if (_equipment.BackedUpAt != null)
            {
                if (this._parent.WebServiceConnector.PutEquipmentDetails(_equipment))
                {
                    webServiceSuccess = true;
                }
            }
            else
            {
                if (this._parent.WebServiceConnector.PostEquipmentDetails(_equipment))
                {
                    webServiceSuccess = true;
                }
            }

            // Only a successful upload writes a log entry and raises OnUploadEquipmentSucceeded.
            if (webServiceSuccess)
            {
                // A failed upload is silent: no event, no log entry and no status text, and the
                // local save still stands.
                this.RaiseEvent_OnUploadEquipmentSucceeded();
                this._parent.DBConnection.Log("WebServiceConnection", string.Format("Upload of equipment item {0} ({1}) succeeded", _equipment.Type, _equipment.Id));
            }
        }

        #endregion

        #region ComboBox methods

        /// <summary>
        /// CbEquipmentType_OnSelectionChanged
        /// </summary>
        private void cbEquipmentType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only real ComboBoxItem entries are checked, not the plain string the constructor may
            // add.
            if (e.AddedItems.Count > 0 && e.AddedItems[0].GetType() == typeof(ComboBoxItem))
            {
                ComboBoxItem added = e.AddedItems[0] as ComboBoxItem;

                // Picking "Other" in any letter case makes the combo editable so a custom type can
                // be typed in; nothing here switches it back to a fixed list.
                if (!string.IsNullOrEmpty(added.Content as string) && (added.Content as string).ToUpper() == "OTHER")
                {
                    ((ComboBox)sender).IsEditable = true;
                }
            }
        }

        #endregion

        #region DatePickers

        /// <summary>
        /// Checks the valid equipment dates setting the colours accordingly
        /// </summary>
        /// <returns></returns>
        private bool ValidateDates()
        {
            // The default foreground is reapplied to all three pickers before checking, so a date
            // fixed since the last run loses its red mark.
            SolidColorBrush colourDefault = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFD100");

            bool dateRangeOk = true;
            // Until a date has been changed after load, this returns true without checking, so an
            // edited record with untouched past dates still saves.
            if (this._pageLoaded == true && this._datesChanged == true)
            {
                this.dpEquipmentCalibrationDate.Foreground = colourDefault;
                this.dpEquipmentExpiryDate.Foreground = colourDefault;
                this.dpEquipmentReminderDate.Foreground = colourDefault;

                // check calibration date
                if (this.dpEquipmentCalibrationDate.SelectedDate.HasValue == true)
                {
                    // check for future dates
                    if (this.dpEquipmentCalibrationDate.SelectedDate.Value > DateTime.Today)
                    {
                        this.dpEquipmentCalibrationDate.Foreground = new SolidColorBrush(Colors.Red);
                        dateRangeOk = false;
                    }
                }

                // check expiry date is set and not in the past
                if (this.dpEquipmentExpiryDate.SelectedDate.HasValue == false || this.dpEquipmentExpiryDate.SelectedDate.Value < DateTime.Today)
                {
                    this.dpEquipmentExpiryDate.Foreground = new SolidColorBrush(Colors.Red);
                    dateRangeOk = false;
                }

                // check reminder date is set and not in the past
                if (this.dpEquipmentReminderDate.SelectedDate.HasValue == false || this.dpEquipmentReminderDate.SelectedDate.Value < DateTime.Today)
                {
                    this.dpEquipmentReminderDate.Foreground = new SolidColorBrush(Colors.Red);
                    dateRangeOk = false;
                }
            }

            return dateRangeOk;
        }

        /// <summary>
        /// dpDatePicker_OnSelectedDateChanged
        /// </summary>
        private void dpDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flag is set before ValidateDates runs, so the first user change is already
            // checked and coloured. Marking the event handled stops it bubbling to ancestor
            // handlers.
            if (this._pageLoaded == true)
            {
                this._datesChanged = true;
                e.Handled = true;
            }

            // Before load this still runs but returns true without colouring, because
            // _datesChanged is still false.
            this.ValidateDates();
            this.CheckAndRaiseDetailsChangedEvent();
        }

        /// <summary>
        /// DatePicker_MouseLeftButtonDown
        /// </summary>
        private void DatePicker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The exact type check means a click on a subclass of DatePicker does not open it. A
            // click anywhere on a picker opens its calendar, not just a click on its button.
            if (sender.GetType() == typeof(DatePicker))
            {
                DatePicker dp = ((DatePicker)sender);
                dp.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// dp_CalendarOpened
        /// </summary>
        private void dp_CalendarOpened(object sender, RoutedEventArgs e)
        {
            // close all of the other calendars
            foreach (DatePicker datepicker in this._datePickers)
            {
                // Keeps at most one calendar open at a time.
                if (datepicker != (DatePicker)sender)
                {
                    datepicker.IsDropDownOpen = false;
                }
            }

            // Just opening a calendar after load counts as a change, even if no date is then
            // picked.
            this.CheckAndRaiseDetailsChangedEvent();
        }

        /// <summary>
        /// dp_LostFocus
        /// </summary>
        private void dp_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        #endregion
    }
}
