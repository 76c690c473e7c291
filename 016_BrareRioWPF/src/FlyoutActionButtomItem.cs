/*
 * Holds a flyout button's tooltip, icon brush and click delegate, and wraps the delegate in an
 * ICommand that a WPF button can bind to. ClickCommand builds its proxy on first read and caches
 * it, so every later read returns the same command object.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace BrareRio.WPF
{
    /// <summary>
    /// Class for a simple action button item
    /// </summary>
    public class FlyoutActionButtonItem : IFlyoutActionButtonItem
    {
        private string _toolTip = string.Empty;
        public string ToolTip
        {
            get { return _toolTip; }
        }

        private ICommand _clickCommand;
        private Action _clickAction;
        public ICommand ClickCommand
        {
            // The proxy captures _clickAction as set by the constructor; a null action still
            // yields a command, and executing it does nothing because Execute uses a
            // null-conditional invoke.
            get { return _clickCommand ?? (_clickCommand = new FlyoutActionButtonCommandProxy(_clickAction)); }
        }

        private Brush _iconBrush = Brushes.Black;
        public Brush IconBrush
        {
            get { return _iconBrush; }
        }


        public FlyoutActionButtonItem(string tooltip, Action clickAction, Brush brush)
        {
            this._toolTip = tooltip;
            this._clickAction = clickAction;
            // A null brush keeps the black default, so IconBrush never returns null.
            if (brush != null) { _iconBrush = brush; }
        }
    }


    /// <summary>
    /// Class to translate an Action (delegate) to an ICommand (as needed for a WPF button)
    /// </summary>
    public class FlyoutActionButtonCommandProxy : ICommand
    {
        private Action _clickAction;

        public FlyoutActionButtonCommandProxy(Action clickAction)
        {
            _clickAction = clickAction;
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute on its
            // own input events; CanExecute returns true every time, so the button stays enabled.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _clickAction?.Invoke();
        }
    }
}
