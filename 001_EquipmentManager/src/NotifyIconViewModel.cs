/*
 * Supplies the tray icon's commands for showing and closing the main window, opening and closing
 * the reminder window, and shutting the application down. Each getter builds a fresh
 * DelegateCommand whose enable rule reads application-wide state: whether
 * Application.Current.MainWindow is set, or the boolean stored under NotificationWindowOpen in
 * Application.Properties.
 */
using System.Windows.Input;

namespace EquipmentManager
{
  public class NotifyIconViewModel
  {
    public ICommand ShowWindowCommand
    {
      get
      {
        return new DelegateCommand
        {
          CanExecuteFunc = () => System.Windows.Application.Current.MainWindow == null,
          CommandAction = () =>
          {
            // A new MainWindow is created each time, because this command is only enabled while no
            // main window exists.
            System.Windows.Application.Current.MainWindow = new MainWindow();
            System.Windows.Application.Current.MainWindow.Show();
          }
        };
      }
    }

    public ICommand HideWindowCommand
    {
      get
      {
        return new DelegateCommand
        {
          CommandAction = () => System.Windows.Application.Current.MainWindow.Close(),
          CanExecuteFunc = () => System.Windows.Application.Current.MainWindow != null
        };
      }
    }

    public ICommand ShowRemindersCommand
    {
      get
      {
        return new DelegateCommand
        {
          CanExecuteFunc = () => !(bool)System.Windows.Application.Current.Properties["NotificationWindowOpen"],
          CommandAction = () => (System.Windows.Application.Current as App).CheckAndShowNotifyWindow()
        };
      }
    }

    public ICommand HideRemindersCommand
    {
      get
      {
        return new DelegateCommand
        {
          CanExecuteFunc = () => (bool)System.Windows.Application.Current.Properties["NotificationWindowOpen"],
          CommandAction = () => (System.Windows.Application.Current as App).CloseNotifyWindow()
        };
      }
    }

    public ICommand ExitApplicationCommand
    {
      get
      {
        // Having no CanExecuteFunc, exit is always enabled.
        return new DelegateCommand { CommandAction = () => System.Windows.Application.Current.Shutdown() };
      }
    }
  }
}
