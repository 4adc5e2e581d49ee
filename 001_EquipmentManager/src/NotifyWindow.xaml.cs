/*
 * Shows a draggable reminder window listing equipment that is due, where each row can be dismissed
 * for a year, snoozed through a combo box, or opened to read its notes. ShowDialog must be called
 * first: it stores the database path and binds the caller's equipment collection, which the
 * handlers then search by Id and shrink. Each dismiss or snooze writes the changed record through
 * a new EMDataContext, removes the item from that shared collection, and closes the window once it
 * is empty. The reminder list and notes panels share the window and are swapped by toggling their
 * visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using EquipmentManager.Data;
using EquipmentManager.Data.Models;

namespace EquipmentManager
{
  public partial class NotifyWindow : Window
  {
    private EMDataContext _dbConnection;

    /// <summary>
    /// Win32 imports for reading and writing a window's style word; GWL_STYLE selects that word and
    /// WS_SYSMENU is its system-menu bit.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    const int GWL_STYLE = -16;
    const int WS_SYSMENU = 0x80000;

    private string _dbpath;


    /// <summary>
    /// A snooze choice shown in the combo box; Title is also the key used to find the choice when a
    /// selection is made.
    /// </summary>
    struct Reminder
    {
      public string Title { get; set; }
      public int Minutes { get; set; }
    }

    private List<Reminder> ReminderOptions = new List<Reminder>();
    private ObservableCollection<Equipment> _equipment = new ObservableCollection<Equipment>();

    public NotifyWindow()
    {
      InitializeComponent();

      // Index 0 is a placeholder that the selection handler ignores.
      ReminderOptions.Add(new Reminder() { Title = "REMIND ME LATER", Minutes = 0 });
      ReminderOptions.Add(new Reminder() { Title = "IN 30 MINUTES", Minutes = 30 });
      ReminderOptions.Add(new Reminder() { Title = "IN 1 HOUR", Minutes = 60 });
      ReminderOptions.Add(new Reminder() { Title = "IN 2 HOURS", Minutes = 120 });
      ReminderOptions.Add(new Reminder() { Title = "IN 4 HOURS", Minutes = 240 });
      ReminderOptions.Add(new Reminder() { Title = "TOMORROW", Minutes = 1440 });

      gridNotes.Visibility = Visibility.Collapsed;
      gridReminderList.Visibility = Visibility.Visible;
    }

    internal void ShowDialog(ObservableCollection<Equipment> equipment, string dbPath)
    {
      _dbpath = dbPath;
      _equipment = equipment;
      // Items must be empty before ItemsSource is set, or WPF throws.
      lvEquipment.Items.Clear();
      lvEquipment.ItemsSource = equipment;
      this.Show();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // DragMove only works while the left button is held down.
      if (e.ChangedButton == MouseButton.Left)
        DragMove();
    }

    private void CommandBinding_DismissSelectedEquipment(object sender, ExecutedRoutedEventArgs e)
    {
      var id = (e.OriginalSource as Button).Tag;
      var o = _equipment.Where(x => x.Id == (string)id).SingleOrDefault();
      if (o != null)
      {
        // Dismissing pushes ReminderDate exactly one year ahead, unlike snoozing, which sets
        // SystemReminderDate instead.
        o.ReminderDate = o.ReminderDate.AddYears(1);

        using (_dbConnection = new EMDataContext(_dbpath))
          _dbConnection.UpdateRecord(o);
        _equipment.Remove(o);

        if (_equipment.Count == 0)
          this.Close();
      }
    }

    private void CommandBinding_ViewNotes(object sender, ExecutedRoutedEventArgs e)
    {
      var id = (e.OriginalSource as Button).Tag;
      var o = _equipment.Where(x => x.Id == (string)id).SingleOrDefault();
      if (o != null)
      {
        vwNotes.Content = o.ReminderNotes;
        lblType.Content = !string.IsNullOrEmpty(o.Type) ? o.Type.ToUpper() : string.Empty;
        lblSerialNo.Content = String.Format("SERIAL: {0}", !string.IsNullOrEmpty(o.SerialNumber) ? o.SerialNumber.ToUpper() : string.Empty);
        gridReminderList.Visibility = Visibility.Collapsed;
        gridNotes.Visibility = Visibility.Visible;
      }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      gridNotes.Visibility = Visibility.Collapsed;
    }

    private void RemindMe_Loaded(object sender, RoutedEventArgs e)
    {
      List<string> items = new List<string>();
      foreach(var item in ReminderOptions)
      {
        items.Add(item.Title);
      }
      
      (sender as ComboBox).ItemsSource = items;
      (sender as ComboBox).SelectedIndex = 0;
    }

    private void RemindMe_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var cb = sender as ComboBox;
      var item = cb.SelectedItem as string;
      
      // Skips index 0, which RemindMe_Loaded selects at load, so only a real choice saves
      // anything.
      if (cb.SelectedIndex > 0)
      {
        var now = DateTime.Now;
        var reminderOption = ReminderOptions.Where(o => o.Title == item).SingleOrDefault();

        // Example: at 15:20, IN 2 HOURS adds 120 minutes to give 17:20, while TOMORROW ignores its
        // Minutes and gives the next day at 09:00.
        if (reminderOption.Title != "TOMORROW")
        {
          now = now.AddMinutes(reminderOption.Minutes);
        }
        else
        {
          now = now.AddDays(1);
          now = new DateTime(now.Year, now.Month, now.Day, 9, 0, 0);
        }

        // The combo box's Tag carries the Id of the equipment row it belongs to.
        string id = (string)cb.Tag;
        var o = _equipment.Where(x => x.Id == id).SingleOrDefault();
        if (o != null)
        {
          o.SystemReminderDate = now;

          using (_dbConnection = new EMDataContext(_dbpath))
            _dbConnection.UpdateRecord(o);

          _equipment.Remove(o);

          if (_equipment.Count == 0)
            this.Close();
        }
      }

    }

    private void btnBack_Click(object sender, RoutedEventArgs e)
    {
      gridNotes.Visibility = Visibility.Collapsed;
      gridReminderList.Visibility = Visibility.Visible;
    }

    private void cbRemindMeLater_MouseEnter(object sender, MouseEventArgs e)
    {

    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      // Passes a long and a short interval to App.ChangeNotificationTimer before closing the
      // window.
      int longInterval = 7200000;
      int shortInterval = 60000;
      (System.Windows.Application.Current as App).ChangeNotificationTimer(longInterval, shortInterval);
      this.Close();
    }
  }
}
