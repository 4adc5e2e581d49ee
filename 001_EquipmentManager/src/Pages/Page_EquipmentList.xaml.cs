/*
 * Lists the equipment from the parent's database connection, ordered by expiry date, and colours
 * each row by how soon it expires. It sets the main notification text depending on whether any
 * item needs action. With more than ten items, the list is split into pages of ten. The parent
 * forwards F1 and F2 as context commands, and these move back and forward between the pages.
 * _chunkIndex tracks the visible page, and the parent's back and forward navigation controls are
 * enabled to match. Escape returns to the main menu, and the edit command opens the equipment form
 * for the item last selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using EquipmentManager.Data.Models;
using EquipmentManager.Data.ViewModels;

namespace EquipmentManager.Pages
{
    /// <summary>
    /// Interaction logic for Page_EquipmentList.xaml
    /// </summary>
    public partial class Page_EquipmentList : System.Windows.Controls.Page
    {

        #region Private Fields

        private MainWindow _parent;
        private EquipmentViewModel _selectedEquipment;
        private Boolean _isChunked = false;
        private Int32 _chunkIndex;
        /// <summary>
        /// Pages of at most ten items. This is only built when there are more than ten items and is
        /// null otherwise, so every later use is guarded by _isChunked.
        /// </summary>
        private List<List<EquipmentViewModel>> equipmentListChunks;

        #endregion // Private Fields


        #region Class Constructor

        public Page_EquipmentList(MainWindow parent)
        {
            _parent = parent;
            InitializeComponent();

            List<EquipmentViewModel> equipmentList = PopulateEquipmentViewModels();
            lvEquipment.Items.Clear();

            // With ten or fewer items the whole list is bound directly and no pages are built, so
            // 10 items shows all 10.
            if (equipmentList.Count < 11) //only show first 10 records if there are more than 10
            {
                lvEquipment.ItemsSource = equipmentList;
            }
            else
            {
                equipmentListChunks = new List<List<EquipmentViewModel>>();
                _isChunked = true;
                // For example, 23 items gives the ranges (0,10), (10,10) and (20,3), which makes
                // three pages with the remainder in the last. Math.Min stops GetRange from running
                // past the end.
                for (int i = 0; i < equipmentList.Count; i += 10)
                {
                    equipmentListChunks.Add(equipmentList.GetRange(i, Math.Min(10, equipmentList.Count - i)));
                }
                lvEquipment.ItemsSource = equipmentListChunks[0];
            }

            // Select the first record if there is at least 1
            if (lvEquipment.Items.Count > 0)
            {
                lvEquipment.SelectedItem = lvEquipment.Items[0];
            }

            // The navigation controls are only enabled here when paging is in use. _chunkIndex
            // starts at its default of 0, so only forward makes sense.
            if (equipmentList.Count > 10)
            {
                //navigating back will do nothing as we are starting from the begining
                _parent.EnableContextListNavigationBack(false, true);

                //but we can still page down to view the remaining records
                _parent.EnableContextListNavigationForward(true, true);
            }

            // ActionRequired was set in PopulateEquipmentViewModels for items expiring within four
            // weeks.
            if (equipmentList.Where(o => o.ActionRequired).ToList().Count > 0)
            {
                _parent.SetMainNotificationTextActionRequired();
            }
            else
            {
                _parent.SetMainNotificationTextNoActionRequired();
            }
        }

        #endregion // Class Constructor


        #region Class Methods

        /// <summary>
        /// Commands are matched case-sensitively here. Any other command is ignored.
        /// </summary>
        public void HandleContextCommand(string command)
        {
            const String ESCAPE = "ESCAPE";
            const String F1 = "F1";
            const String F2 = "F2";

            switch (command)
            {
                case ESCAPE:
                    _parent.Navigate(ApplicationStates.MainMenu, null, true);
                    break;
                case F1:
                    DoListNavigationBack();
                    break;
                case F2:
                    DoListNavigationForward();
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the list isn't paged. On the first page the index stays put, but the
        /// navigation state is still refreshed.
        /// </summary>
        private void DoListNavigationBack()
        {
            if (_isChunked)
            {
                if (_chunkIndex > 0)
                {
                    _chunkIndex -= 1;
                    lvEquipment.ItemsSource = equipmentListChunks[_chunkIndex];
                }
                ConditionallyEnableListNavigation();
            }
        }

        private void DoListNavigationForward()
        {
            if (_isChunked)
            {
                if (_chunkIndex < equipmentListChunks.Count - 1)
                {
                    _chunkIndex += 1;
                    lvEquipment.ItemsSource = equipmentListChunks[_chunkIndex];
                }
                ConditionallyEnableListNavigation();
            }
        }

        /// <summary>
        /// Called after each page move. It relies on equipmentListChunks existing, which holds
        /// because both callers first check _isChunked.
        /// </summary>
        private void ConditionallyEnableListNavigation()
        {
            _parent.EnableContextListNavigationBack(_chunkIndex > 0, true);
            _parent.EnableContextListNavigationForward(_chunkIndex < equipmentListChunks.Count - 1, true);
        }

        /// <summary>
        /// Passes the underlying Equipment model, not the view model, to the AddEquipment screen.
        /// Nothing happens when no item is selected.
        /// </summary>
        private void CommandBinding_EditSelectedEquipment(object sender, ExecutedRoutedEventArgs e)
        {
            if (_selectedEquipment != null)
            {
                _parent.Navigate(ApplicationStates.AddEquipment, _selectedEquipment.Equipment, true);
            }
        }

        private void lvEquipment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection, or any item that isn't an EquipmentViewModel, drops the stored
            // selection and blanks the notification text.
            if (e.AddedItems.Count > 0 && e.AddedItems[0].GetType() == typeof(EquipmentViewModel))
            {
                _selectedEquipment = (EquipmentViewModel)e.AddedItems[0];
            }
            else
            {
                _selectedEquipment = null;
                _parent.SetMainNotificationText(String.Empty);
            }
        }

        private List<EquipmentViewModel> PopulateEquipmentViewModels()
        {
            List<EquipmentViewModel> evmList = new List<EquipmentViewModel>();

            // Get the list of equipment
            List<Equipment> eList = _parent.DBConnection.GetEquipment();

            var yellow = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFFD100"));
            var lightGray = Brushes.LightGray;
            var red = Brushes.Red;

            // Thresholds are counted from today at midnight and compared against ExpiryDate.Date,
            // so the time of day is ignored. With expiry 5 days away the row is red, 20 days away
            // it is yellow, and 28 or more days away it is light gray. Past expiry dates are also
            // red.
            DateTime _4WeekReminderDate = DateTime.Today.AddDays(28);
            DateTime _1WeekReminderDate = DateTime.Today.AddDays(7);

            // Add them to the view model
            foreach (Equipment equipment in eList)
            {
                EquipmentViewModel equipVM = new EquipmentViewModel() { Equipment = equipment, Foreground = lightGray };
                if (equipment.ExpiryDate.Date < _1WeekReminderDate)
                {
                    // set red and action required
                    equipVM.Foreground = red;
                    equipVM.ActionRequired = true;
                }
                else if (equipment.ExpiryDate.Date < _4WeekReminderDate)
                {
                    // set yellow and action required
                    equipVM.Foreground = yellow;
                    equipVM.ActionRequired = true;
                }
                evmList.Add(equipVM);
            }
            // Sorted ascending by expiry, so the most urgent items come first and land on the
            // first page.
            return evmList.OrderBy(o => o.Equipment.ExpiryDate).ToList();
        }

        #endregion // Class Methods
    }
}
