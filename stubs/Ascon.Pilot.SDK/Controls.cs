// Stand-in for the Pilot SDK's controls (Ascon.Pilot.SDK.Controls): property change and commands
// for the settings page's view-models.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media;

namespace Ascon.Pilot.SDK.Controls
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyOfPropertyChange<T>(Expression<Func<T>> property)
        {
            NotifyOfPropertyChange(((MemberExpression)property.Body).Member.Name);
        }
    }
}

namespace Ascon.Pilot.SDK.Controls.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;
        public override void Execute(object parameter) => _execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public override bool CanExecute(object parameter) => true;
        public override void Execute(object parameter) => _execute((T)parameter);
    }
}

namespace Ascon.Pilot.SDK.Controls.Converters
{
    // Pilot's SVG renderer is not here: the stand-in gives no image, and the toolbar shows the item's text.
    public static class ByteImageConverter
    {
        public static ImageSource Convert(this byte[] svg) => null;
    }
}
