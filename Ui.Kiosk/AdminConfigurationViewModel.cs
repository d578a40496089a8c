/*
 * Edits each setting against a saved copy of its value. ViewLoaded reads every setting name from
 * the SettingNames constants along with its current value. Edits change only the in-memory copies,
 * Save writes the changed ones and moves their saved copies up, and ViewUnloaded empties the list.
 * Back compares current values with saved ones to choose between the not-saved dialog and the main
 * menu, and it reaches both by messages.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Ui.Kiosk
{
    // The admin configuration screen: every setting the kiosk knows (SettingNames) edited in place, the age restriction
    // PIN apart; Save stores the changed ones in the database, Back warns first when changes are not saved.
    public class AdminConfigurationViewModel : ObservableObject
    {
        private readonly IConfigurationService configurationService;
        private readonly ILanguageService languageService;
        private string ageRestrictionPin;
        /// <summary>
        /// Holds the PIN as last read or saved; comparing against it tells whether the PIN field
        /// was edited.
        /// </summary>
        private string savedAgeRestrictionPin;
        private string titleText;
        private string ageRestrictionPinText;
        private string saveText;
        private string backText;

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand BackCommand { get; private set; }

        public ObservableCollection<AdminConfigurationSetting> Settings { get; } = new ObservableCollection<AdminConfigurationSetting>();

        public string AgeRestrictionPin
        {
            get => ageRestrictionPin;
            set => SetProperty(ref ageRestrictionPin, value);
        }

        public string TitleText
        {
            get => titleText;
            set => SetProperty(ref titleText, value);
        }

        public string AgeRestrictionPinText
        {
            get => ageRestrictionPinText;
            set => SetProperty(ref ageRestrictionPinText, value);
        }

        public string SaveText
        {
            get => saveText;
            set => SetProperty(ref saveText, value);
        }

        public string BackText
        {
            get => backText;
            set => SetProperty(ref backText, value);
        }

        /// <summary>
        /// True when the PIN or any listed setting differs from its saved copy; a value edited back
        /// to what it was counts as unchanged.
        /// </summary>
        private bool HasChanges => AgeRestrictionPin != savedAgeRestrictionPin || Settings.Any(s => s.Changed);

        public AdminConfigurationViewModel(IConfigurationService configurationService, ILanguageService languageService)
        {
            this.configurationService = configurationService;
            this.languageService = languageService;

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            SaveCommand = new RelayCommand(Save);
            BackCommand = new RelayCommand(Back);
        }

        private void ViewLoaded()
        {
            TitleText = languageService.GetValue("CONFIGURATION");
            AgeRestrictionPinText = languageService.GetValue("AGE_RESTRICTION_PIN");
            SaveText = languageService.GetValue("SAVE");
            BackText = languageService.GetValue("BACK");

            // Every public const field of SettingNames is taken as a setting name and sorted by
            // name, so a new constant appears here with no other change.
            foreach (string name in typeof(SettingNames).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral).Select(f => (string)f.GetRawConstantValue()).Where(n => n != SettingNames.AGERESTRICTION_PIN).OrderBy(n => n))
            {
                // A setting with no stored value is shown as empty; if it is left empty it stays
                // unchanged and is not saved.
                Settings.Add(new AdminConfigurationSetting(name, configurationService.GetValue(name) ?? string.Empty));
            }

            // Both copies start equal, so the PIN counts as unchanged until it is edited.
            AgeRestrictionPin = savedAgeRestrictionPin = configurationService.GetValue(SettingNames.AGERESTRICTION_PIN) ?? string.Empty;
        }

        // Leaving the screen drops what was not saved.
        private void ViewUnloaded()
        {
            // ViewLoaded adds without clearing, so this clear keeps the next visit from listing
            // every setting twice.
            Settings.Clear();
        }

        private void Save()
        {
            foreach (AdminConfigurationSetting setting in Settings.Where(s => s.Changed))
            {
                configurationService.SaveToDB(setting.Name, setting.Value);
                // Moving the saved copy up after the write resets Changed, so the next Save or
                // Back does not see the setting again.
                setting.Saved();
            }

            if (AgeRestrictionPin != savedAgeRestrictionPin)
            {
                configurationService.SaveToDB(SettingNames.AGERESTRICTION_PIN, AgeRestrictionPin);
                savedAgeRestrictionPin = AgeRestrictionPin;
            }
        }

        private void Back()
        {
            if (HasChanges)
            {
                // The dialog's view model gets the admin main menu as NextMenu before the dialog
                // message goes out.
                App.Current.Services.GetService<AdminChangesNotSavedViewModel>().NextMenu = typeof(AdminMainMenuControl);
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = typeof(AdminChangesNotSavedControl), Notification = "ConfigurationNotSaved" });
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new AdministrativeMenuMessage { UserControlType = typeof(AdminMainMenuControl), Notification = "GotoMainMenu" });
            }
        }
    }

    /// <summary>
    /// Represents one editable setting: its name, the value being edited, and the value last loaded
    /// or saved; Changed is true when the two differ.
    /// </summary>
    public class AdminConfigurationSetting : ObservableObject
    {
        private string value;
        private string savedValue;

        public string Name { get; }

        public string Value
        {
            get => value;
            set => SetProperty(ref this.value, value);
        }

        public bool Changed => value != savedValue;

        public AdminConfigurationSetting(string name, string value)
        {
            Name = name;
            this.value = savedValue = value;
        }

        /// <summary>
        /// Called after the value is written, making the current value the saved one; it raises no
        /// change notification.
        /// </summary>
        public void Saved()
        {
            savedValue = value;
        }
    }
}
