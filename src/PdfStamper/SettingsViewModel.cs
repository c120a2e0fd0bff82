/*
 * Keeps the editable list of stamp settings, at most one per document type when created from the
 * toolbar, and saves them through ISettingValueProvider. Document types that are not service, not
 * deleted, not system kind and have files are the candidates. Initialize loads the saved settings
 * and keeps those whose type name matches a candidate. Afterwards, as ISettingListener, this class
 * reserializes the whole list whenever any item reports a change. The toolbar is rebuilt after
 * each create and delete, so the Create menu offers only types that have no setting yet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Controls;
using Ascon.Pilot.SDK.Controls.Commands;
using Ascon.Pilot.SDK.Controls.Converters;
using Ascon.Pilot.Theme;
using Ascon.Pilot.Theme.Controls;
using PdfStamper.Models;
using PdfStamper.SettingsToolbar;

namespace PdfStamper
{
    internal class SettingsViewModel : PropertyChangedBase, ISettingListener, IDisposable
    {
        private readonly ISettingValueProvider _settingValueProvider;
        /// <summary>
        /// A deferred LINQ query, so the filter runs again each time it is enumerated. Dispose
        /// swaps it for an empty sequence.
        /// </summary>
        private IEnumerable<IType> _documentTypes;
        private SettingItemViewModel _selectedSetting;

        public ObservableCollection<IToolbarButtonItem> ToolbarItems { get; } = new ObservableCollection<IToolbarButtonItem>();
        public ObservableCollection<SettingItemViewModel> Settings { get; } = new ObservableCollection<SettingItemViewModel>();

        public SettingsViewModel(ISettingValueProvider settingValueProvider, IObjectsRepository repository)
        {
            _settingValueProvider = settingValueProvider;
            _documentTypes = repository
               .GetTypes()
               .Where(x => !x.IsService
                    && !x.IsDeleted
                    && x.Kind != TypeKind.System
                    && x.HasFiles);

            // The command must exist before ReFillToolbar, which puts it on the delete button.
            DeleteSetting = new DelegateCommand(DeleteSelectedSetting, CanDeleteSelectedSetting);
            Initialize();
            ReFillToolbar();
        }

        private void CreateSetting(IType type)
        {
            // No model is passed, so the new item starts from the default values.
            var setting = new SettingItemViewModel(type, this);
            Settings.Add(setting);
            SelectedSetting = setting;
            ReFillToolbar();
            // Saves at once, so the new setting is stored even if it is never edited.
            OnSettingsChanged();
        }

        private void DeleteSelectedSetting()
        {
            // The item is disposed before removal, and the selection is cleared so the delete
            // command becomes disabled.
            SelectedSetting.Dispose();
            Settings.Remove(SelectedSetting);
            SelectedSetting = null;
            OnSettingsChanged();
            ReFillToolbar();
        }

        private bool CanDeleteSelectedSetting()
        {
            return SelectedSetting != null;
        }

        private void ReFillToolbar()
        {
            ToolbarItems.Clear();
            // Types are matched by Name. A type is offered only when no existing setting has a
            // type with the same name.
            var availableTypes = _documentTypes.Where(x => !Settings.Select(y => y.DocType.Name).Contains(x.Name));
            var createItems = new List<IToolbarButtonItem>();
            foreach (var type in availableTypes)
            {
                var item = new ToolbarButtonItem(type.Name)
                {
                    Header = type.Title,
                    Icon = ByteImageConverter.Convert(type.SvgIcon),
                    CommandParameter = type,
                    Command = new DelegateCommand<IType>(CreateSetting)
                };

                createItems.Add(item);
            }

            ToolbarItems
                .Add(new ToolbarMenuButtonItem("tbiCreate", createItems)
                {
                    Header = Properties.Resources.CreateCommandHeader,
                    Icon = Icons.Instance.CreateIcon
                });

            ToolbarItems
                .Add(new ToolbarButtonItem("tbiDeleteItem")
                {
                    Header = Properties.Resources.RemoveCommandHeader,
                    Icon = Icons.Instance.RemoveIcon,
                    Command = DeleteSetting
                });
        }

        private void Initialize()
        {
            var value = _settingValueProvider.GetValue();
            // A null value means nothing has been saved yet, and the list starts empty.
            if (value == null)
            {
                return;
            }

            Serializer
                .DeserializeSettings(value)
                .Where(m => _documentTypes.Any(t => t.Name == m.TypeName))
                .ToList()
                .ForEach(m => Settings.Add(new SettingItemViewModel(_documentTypes.First(t => t.Name == m.TypeName), this, m)));
        }

        public DelegateCommand DeleteSetting { get; }

        public SettingItemViewModel SelectedSetting
        {
            get { return _selectedSetting; }
            set
            {
                if (_selectedSetting == value) return;
                _selectedSetting = value;
                NotifyOfPropertyChange(nameof(SelectedSetting));
                // Makes the delete button re-check CanDeleteSelectedSetting.
                DeleteSetting.RaiseCanExecuteChanged();
            }
        }

        public void OnSettingsChanged()
        {
            // Every setting is serialized, not only the one that changed.
            var values = Settings.Select(v => GetSettingItemModel(v));
            _settingValueProvider.SetValue(Serializer.SerializeSettings(values));
        }

        /// <summary>
        /// int.Parse throws FormatException for text that is not a whole number, such as "" or
        /// "1.5", and the exception leaves OnSettingsChanged and the property setter that called
        /// it.
        /// </summary>
        public SettingItemModel GetSettingItemModel(SettingItemViewModel vm)
        {
            return new SettingItemModel
            {
                TypeName = vm.DocType.Name,
                Image = vm.Icon,
                StampHeader = vm.StampHeader,
                ProductionRole = vm.ProductionRole,
                Position = vm.SelectedPosition,
                OffsetX = int.Parse(vm.XOffsetStr),
                OffsetY = int.Parse(vm.YOffsetStr),
                IsOnLastPage = vm.IsOnLastPage,
                PageNumber = int.Parse(vm.PageNumber),
                OffsetPreviousX = int.Parse(vm.XOffsetStrPrevious),
                OffsetPreviousY = int.Parse(vm.YOffsetStrPrevious),
            };
        }

        /// <summary>
        /// The selected item is also in Settings, so it is disposed twice;
        /// SettingItemViewModel.Dispose allows this because it clears its bitmap.
        /// </summary>
        public void Dispose()
        {
            _documentTypes = Enumerable.Empty<IType>();

            ToolbarItems.Clear();
            SelectedSetting?.Dispose();
            SelectedSetting = null;
            foreach (var setting in Settings)
                setting.Dispose();
            Settings.Clear();
        }
    }
}
