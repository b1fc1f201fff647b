// Stand-in for DevExpress.Mvvm.DelegateCommand (DevExpress MVVM framework): compile-only, it runs nothing.
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public partial class DelegateCommand : ICommand
    {
        public DelegateCommand(Action execute) { }

        public DelegateCommand(Action execute, Func<bool> canExecute) { }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Always false here, so bound controls stay disabled; DevExpress asks the canExecute
        /// delegate, or gives true without one.
        /// </summary>
        public bool CanExecute(object parameter) => false;

        public void Execute(object parameter) { }
    }
}
