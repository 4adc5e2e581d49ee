/*
 * Adapts two delegates to WPF's ICommand: Execute runs CommandAction, and CanExecute asks
 * CanExecuteFunc, treating a missing one as always enabled.
 */
using System;
using System.Windows.Input;

namespace EquipmentManager
{
  public class DelegateCommand : ICommand
{
  public Action CommandAction { get; set; }
  public Func<bool> CanExecuteFunc { get; set; }

  public void Execute(object parameter)
  {
      CommandAction();
  }

  public bool CanExecute(object parameter)
  {
      return CanExecuteFunc == null  || CanExecuteFunc();
  }


  public event EventHandler CanExecuteChanged
  {
    // WPF re-queries CanExecute whenever CommandManager raises RequerySuggested.
    add { CommandManager.RequerySuggested += value; }
    remove { CommandManager.RequerySuggested -= value; }
  }
}
}
