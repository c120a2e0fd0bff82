/*
 * Backs one button of the settings toolbar as a bindable item: each setter stores its value and
 * raises a property-change notification so a bound view refreshes. Header, hint, icon and command
 * are set from outside after construction, while enabled state and caption visibility start true
 * and can only be changed inside the class. Changing the command parameter also asks the command
 * to re-evaluate whether it can run.
 */
using System.Windows.Input;
using System.Windows.Media;
using Ascon.Pilot.SDK.Controls;
using Ascon.Pilot.SDK.Controls.Commands;
using Ascon.Pilot.Theme.Controls;

namespace PdfStamper.SettingsToolbar
{
    public class ToolbarButtonItem : PropertyChangedBase, IToolbarButtonItem
    {
        private string _name;
        private object _header;

        private object _hint;

        private ImageSource _icon;

        private ICommand _command;

        private object _commandParameter;

        /// <summary>
        /// Starts true so a new button is usable without further setup.
        /// </summary>
        private bool? _isEnabled = true;

        private bool _showCaption = true;
        public ToolbarButtonItem(string name)
        {
            Name = name;
        }

        public object Header
        {
            get => _header;
            set
            {
                _header = value;
                // Names are passed as string literals, so renaming a property needs the literal
                // changed too or bindings stop updating.
                NotifyOfPropertyChange("Header");
            }
        }

        public object Hint
        {
            get => _hint;
            set
            {
                _hint = value;
                NotifyOfPropertyChange("Hint");
            }
        }

        public ImageSource Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                NotifyOfPropertyChange("Icon");
            }
        }

        public ICommand Command
        {
            get => _command;
            set
            {
                _command = value;
                NotifyOfPropertyChange("Command");
            }
        }

        /// <summary>
        /// The value is stored before the refresh so CanExecute sees the new parameter; only
        /// commands derived from DelegateCommandBase are refreshed, and a null command is skipped.
        /// </summary>
        public object CommandParameter
        {
            get => _commandParameter;
            set
            {
                _commandParameter = value;
                NotifyOfPropertyChange("CommandParameter");
                (Command as DelegateCommandBase)?.RaiseCanExecuteChanged();
            }
        }

        public bool? IsEnabled
        {
            get => _isEnabled;
            private set
            {
                _isEnabled = value;
                NotifyOfPropertyChange("IsEnabled");
            }
        }

        public bool ShowCaption
        {
            get => _showCaption;
            private set
            {
                _showCaption = value;
                NotifyOfPropertyChange("ShowCaption");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                // The expression form keeps the notified name in step with the property if it is
                // renamed.
                NotifyOfPropertyChange(() => Name);
            }
        }
    }
}
