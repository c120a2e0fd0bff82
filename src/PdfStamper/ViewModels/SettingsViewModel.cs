/*
 * Backs the stamp settings editor: a list of document types that have stamp settings, a toolbar to
 * add or remove such types, and tabs with the two stamp view models of the selected type. All
 * settings live in one dictionary keyed by type name. That dictionary is loaded from the setting
 * value provider at start and written back in full on every change. Selecting a type rebuilds the
 * tabs from the dictionary, and tab edits call OnSettingsChanged, which turns the current tabs
 * back into models before saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;
using PdfStamper.Models;
using PdfStamper.Serializing;
using PdfStamper.SettingsToolbar;
using Ascon.Pilot.SDK.Controls.Commands;
using Ascon.Pilot.SDK.Controls.Converters;
using Ascon.Pilot.Theme;
using Ascon.Pilot.Theme.Controls;

namespace PdfStamper.ViewModels
{
    internal class SettingsViewModel : Ascon.Pilot.SDK.Controls.PropertyChangedBase, ISettingListener, IDisposable
    {
        private readonly ISettingValueProvider _settingValueProvider;
        private IEnumerable<IType> _documentTypes;
        private IType _selectedSettingType;
        /// <summary>
        /// Keyed by IType.Name; each list holds the stamp models saved for that type.
        /// </summary>
        private Dictionary<string, List<BaseSettingModel>> _settings = new Dictionary<string, List<BaseSettingModel>>();

        public ObservableCollection<IToolbarButtonItem> ToolbarItems { get; } = new ObservableCollection<IToolbarButtonItem>();
        public ObservableCollection<IType> SettingTypes { get; } = new ObservableCollection<IType>();
        public ObservableCollection<BaseSettingViewModel> StampsSettings { get; } = new ObservableCollection<BaseSettingViewModel>();

        public SettingsViewModel(ISettingValueProvider settingValueProvider, IObjectsRepository repository)
        {
            _settingValueProvider = settingValueProvider;

            // Where is deferred, so this filter runs again each time the sequence is enumerated.
            _documentTypes = repository.GetTypes().Where(x => !x.IsService && !x.IsDeleted && x.Kind != TypeKind.Folder && x.HasFiles);

            DeleteSetting = new DelegateCommand(DeleteSelectedSetting, CanDeleteSelectedSetting);

            // SettingTypes must be filled before the toolbar is built, so types that already have
            // settings stay out of the create menu.
            Initialize();
            ReFillToolbar();
        }

        private void Initialize()
        {
            var settingsValue = _settingValueProvider.GetValue();

            // With no stored value, the dictionary stays empty and no types are listed.
            if (settingsValue == null)
            {
                return;
            }
            _settings = Serializing.Serializer.DeserializeSettings(settingsValue);

            foreach (var resultSetting in _settings)
            {
                // Keys match types by exact Name. A key with no matching type stays in the
                // dictionary and is saved back, but it is not listed.
                var settingType = _documentTypes.FirstOrDefault(x => x.Name.Equals(resultSetting.Key));
                if (settingType != null)
                    SettingTypes.Add(settingType);
            }
        }

        private void ReFillTabControl(IType type)
        {
            ClearStampsSettings();
            if (type == null)
            {
                return;
            }
            SignatureSettingViewModel signatureView = null;
            IntoProductionSettingViewModel intoProductionView = null;

            // With a stored list, only the kinds present get a view model, and the last one wins
            // if a kind repeats. A missing kind stays null and is still added as a tab, for which
            // the template selector returns no template.
            if (_settings.TryGetValue(type.Name, out var value))
            {
                foreach (var stampSetting in value)
                {
                    if (stampSetting is SignatureSettingModel signatureModel)
                    {
                        signatureView = new SignatureSettingViewModel(this, signatureModel);
                    }
                    else if (stampSetting is IntoProductionSettingModel intoProductionModel)
                    {
                        intoProductionView = new IntoProductionSettingViewModel(this, intoProductionModel);
                    }
                }
            }
            else
            {
                // A type with no stored entry gets two default tabs, and nothing is stored until
                // OnSettingsChanged runs.
                signatureView = new SignatureSettingViewModel(this, null);
                intoProductionView = new IntoProductionSettingViewModel(this, null);
            }

            StampsSettings.Add(signatureView);
            StampsSettings.Add(intoProductionView);
        }

        /// <summary>
        /// Selecting the new type first builds its default tabs, which OnSettingsChanged then turns
        /// into models for the dictionary and the provider; without that order there would be no
        /// tabs to save. ReFillToolbar drops the type from the create menu.
        /// </summary>
        private void CreateSetting(IType type)
        {
            SettingTypes.Add(type);
            SelectedSettingType = type;

            ReFillToolbar();
            OnSettingsChanged();
        }

        private void DeleteSelectedSetting()
        {
            ClearStampsSettings();
            
            // The name is read before the selection is cleared. Clearing it then empties the tabs,
            // and OnSettingsChanged with no selection only saves the dictionary.
            _settings.Remove(SelectedSettingType.Name);
            SettingTypes.Remove(SelectedSettingType);
            SelectedSettingType = null;
            OnSettingsChanged();

            ReFillToolbar();
        }

        private void ClearStampsSettings()
        {
            // Tabs that implement IDisposable are disposed, and null tabs are skipped.
            foreach (var stampsSetting in StampsSettings)
            {
                (stampsSetting as IDisposable)?.Dispose();
            }
            StampsSettings.Clear();
        }

        private bool CanDeleteSelectedSetting()
        {
            return SelectedSettingType != null;
        }

        private void ReFillToolbar()
        {
            ToolbarItems.Clear();
            // Offers only types whose Name has no settings yet, so the menu cannot add a type
            // twice.
            var availableTypes = _documentTypes.Where(x => !SettingTypes.Select(y => y.Name).Contains(x.Name));

            var menuItems = new List<IToolbarButtonItem>();
            foreach (var type in availableTypes)
            {
                // Each item passes its own type to CreateSetting as the command parameter.
                var menuItem = new ToolbarButtonItem(type.Name)
                {
                    Header = type.Title,
                    Icon = type.SvgIcon.Convert(),
                    CommandParameter = type,
                    Command = new DelegateCommand<IType>(CreateSetting)
                };

                menuItems.Add(menuItem);
            }

            ToolbarItems.Add(
                new ToolbarMenuButtonItem("tbiCreate", menuItems)
                {
                    Header = Properties.Resources.CreateCommandHeader,
                    Icon = Icons.Instance.CreateIcon
                });

            ToolbarItems.Add(new ToolbarButtonItem("tbiDeleteItem")
            {
                Header = Properties.Resources.RemoveCommandHeader,
                Icon = Icons.Instance.RemoveIcon,
                Command = DeleteSetting
            });
        }

        public DelegateCommand DeleteSetting { get; }
        public IType SelectedSettingType
        {
            get => _selectedSettingType;
            set
            {
                // Reselecting the same type returns early, so the tabs are not rebuilt.
                if (_selectedSettingType == value)
                    return;

                _selectedSettingType = value;

                // The tabs are rebuilt before the change is announced, and the delete command is
                // enabled only while a type is selected.
                ReFillTabControl(value);

                NotifyOfPropertyChange(nameof(SelectedSettingType));
                DeleteSetting.RaiseCanExecuteChanged();
            }
        }

        public void OnSettingsChanged()
        {
            if (SelectedSettingType != null)
            {
                // int.Parse throws FormatException or OverflowException on tab text that is not an
                // int. The list for the selected type is replaced, not merged.
                var settings = new List<BaseSettingModel>();
                foreach (var stampsSetting in StampsSettings)
                {
                    if (stampsSetting is SignatureSettingViewModel signature)
                    {
                        var signatureModel = new SignatureSettingModel
                        {
                            Image = signature.Icon,
                            StampHeader = signature.StampHeader,
                            Position = signature.SelectedPosition,
                            OffsetX = int.Parse(signature.XOffsetStr),
                            OffsetY = int.Parse(signature.YOffsetStr),
                            IsOnLastPage = signature.IsOnLastPage,
                            PageNumber = int.Parse(signature.PageNumber),
                            OffsetPreviousX = int.Parse(signature.XOffsetStrPrevious),
                            OffsetPreviousY = int.Parse(signature.YOffsetStrPrevious),
                            PutStamp = signature.PutStamp
                        };
                        settings.Add(signatureModel);
                    }
                    else if (stampsSetting is IntoProductionSettingViewModel intoProduction)
                    {
                        var intoProductionModel = new IntoProductionSettingModel
                        {
                            ProductionRole = intoProduction.ProductionRole,
                            Position = intoProduction.SelectedPosition,
                            OffsetX = int.Parse(intoProduction.XOffsetStr),
                            OffsetY = int.Parse(intoProduction.YOffsetStr),
                            IsOnLastPage = intoProduction.IsOnLastPage,
                            PageNumber = int.Parse(intoProduction.PageNumber),
                            OffsetPreviousX = int.Parse(intoProduction.XOffsetStrPrevious),
                            OffsetPreviousY = int.Parse(intoProduction.YOffsetStrPrevious),
                            PutStamp = intoProduction.PutStamp
                        };
                        settings.Add(intoProductionModel);
                    }
                }

                _settings[SelectedSettingType.Name] = settings;
            }

            // This runs even with no selection, so the provider always receives the whole
            // dictionary.
            _settingValueProvider.SetValue(Serializing.Serializer.SerializeSettings(_settings));
        }
        /// <summary>
        /// Empties the type source and the toolbar and disposes the tabs; the dictionary and the
        /// stored value are kept.
        /// </summary>
        public void Dispose()
        {
            _documentTypes = Enumerable.Empty<IType>();
            ToolbarItems.Clear();
            ClearStampsSettings();
        }
    }
}
