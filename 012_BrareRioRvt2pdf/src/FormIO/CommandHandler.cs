using System;
using System.Windows.Input;

namespace BrareRio.Rvt2pdf.FormIO
{
    /// <summary>
    /// Wraps an action as a command a WPF binding can call; canExecute is fixed when it is made.
    /// </summary>
    public class CommandHandler : ICommand
    {
        private readonly Action m_action;
        private readonly bool m_canExecute;

        public CommandHandler(Action action, bool canExecute)
        {
            m_action = action;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_canExecute;
        }

        public void Execute(object parameter)
        {
            m_action?.Invoke();
        }
    }
}
