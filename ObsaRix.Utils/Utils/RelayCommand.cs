/*
 * Wraps an Action as an ICommand that can always execute and ignores the command parameter;
 * CanExecuteChanged is never raised.
 */
using System.Windows.Input;

namespace ObsaRix.Utils
{
    /// <summary>
    /// 把一个方法包装成 ICommand（用于托盘菜单、按钮绑定）
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action mExecute;

        public RelayCommand(Action execute)
        {
            mExecute = execute;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => mExecute();
    }
}
