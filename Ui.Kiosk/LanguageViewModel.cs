/*
 * Backs the translation editor. It loads every language entry from the equipment repository and
 * shows either one language's entries or a search across all languages as LanguageModel rows.
 * Picker and search changes go to GetLanguageValues or EnterSearch, which rebuild
 * shownLanguageList, and DisplayList then turns that list into the bound LanguageValueList. Edits
 * come back from each row through SaveValueChanges, which updates shownLanguageList and sets
 * isValueChanged. Save writes the list and clears the flag, while Exit shows a warning instead of
 * closing as long as the flag is set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Enums = Service.Configuration.Enums;
using Service.Language;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class LanguageViewModel : ObservableObject
    {
        #region Commands
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand ReturnWelcome { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand OKCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        #endregion

        #region Properties & local variables
        private Enums.defaultLanguages defaultLanguage;
        private string languageSearchText;

        /// <summary>
        /// Only a real change reruns GetLanguageValues. That method rewrites the field from Select
        /// to English without notification, so assigning Select again later counts as a change and
        /// reloads the list.
        /// </summary>
        public Enums.defaultLanguages DefaultLanguage
        {
            get
            {
                return defaultLanguage;
            }
            set
            {
                if (value != defaultLanguage)
                {
                    defaultLanguage = value;
                    OnPropertyChanged(nameof(DefaultLanguage));
                    GetLanguageValues();
                }
            }
        }

        public string LanguageSearchText
        {
            get
            {
                return languageSearchText;
            }
            set
            {
                languageSearchText = value;
                OnPropertyChanged(nameof(LanguageSearchText));
                EnterSearch();
            }
        }
        private string languageModelKey;

        public string LanguageModelKey
        {
            get { return languageModelKey; }
            set
            {
                languageModelKey = value;
                OnPropertyChanged(nameof(LanguageModelKey));
            }
        }

        private string languageModelValue;

        public string LanguageModelValue
        {
            get { return languageModelValue; }
            set
            {
                languageModelValue = value;
                OnPropertyChanged(nameof(LanguageModelValue));
            }
        }


        private string _configNotSavedText;

        public string ConfigNotSavedText
        {
            get { return _configNotSavedText; }
            set
            {
                _configNotSavedText = value;
                OnPropertyChanged(nameof(ConfigNotSavedText));
            }
        }
        private string _okText;

        public string OKText
        {
            get { return _okText; }
            set
            {
                _okText = value;
                OnPropertyChanged(nameof(OKText));
            }
        }
        private string _cancelText;

        public string CancelText
        {
            get { return _cancelText; }
            set
            {
                _cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }

        private Visibility warningVisibility;

        public Visibility WarningVisibility
        {
            get { return warningVisibility; }
            set
            {
                warningVisibility = value;
                OnPropertyChanged(nameof(WarningVisibility));
            }
        }

        /// <summary>
        /// Lists every enum member, Select included, for the language picker.
        /// </summary>
        public IEnumerable<Enums.defaultLanguages> DefaultLanguages
        {
            get
            {
                return Enum.GetValues(typeof(Enums.defaultLanguages)).Cast<Enums.defaultLanguages>();
            }
        }

        private ObservableCollection<LanguageModel> languageValueList;

        public ObservableCollection<LanguageModel> LanguageValueList
        {
            get
            {
                return languageValueList;
            }
            set
            {
                languageValueList = value;
                OnPropertyChanged(nameof(LanguageValueList));
            }
        }
        #endregion
        public Type NextMenu { get; set; }
        private ILanguageService languageService;
        private IEquipmentRepository equipmentRepository;

        /// <summary>
        /// Every entry from the repository, with all language codes together; refreshed on each
        /// Loaded.
        /// </summary>
        private List<DataModel.Language> loadedLanguageList;
        /// <summary>
        /// Entries currently displayed; SaveValueChanges edits these and Save persists this list.
        /// </summary>
        private List<DataModel.Language> shownLanguageList;
        /// <summary>
        /// Set when an edit differs from the stored value; it makes Exit show the unsaved-changes
        /// warning.
        /// </summary>
        private bool isValueChanged;
        public LanguageViewModel(ILanguageService languageService, IEquipmentRepository equipmentRepository)
        {
            this.languageService = languageService;
            this.equipmentRepository = equipmentRepository;
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            ReturnWelcome = new RelayCommand(Exit);
            SaveCommand = new RelayCommand(Save);
            OKCommand = new RelayCommand(OK);
            CancelCommand = new RelayCommand(Cancel);
            LanguageValueList = new ObservableCollection<LanguageModel>();
        }

        private void Unloaded()
        {
            NextMenu = null;
        }

        /// <summary>
        /// The repository list is loaded before the search text is reset, because the empty search
        /// text triggers EnterSearch and so GetLanguageValues, which filters loadedLanguageList.
        /// The warning labels are fetched again on every load.
        /// </summary>
        private void Loaded()
        {
            DefaultLanguage = Enums.defaultLanguages.Select;
            loadedLanguageList = equipmentRepository.GetAllLanguages();
            isValueChanged = false;
            LanguageSearchText = string.Empty;
            shownLanguageList = new List<DataModel.Language>();
            GetLanguageValues();
            DisplayList();

            ConfigNotSavedText = languageService.GetValue("CONFIGURATION_CHANGES_NOT_SAVED");
            OKText = languageService.GetValue("OK");
            CancelText = languageService.GetValue("CANCEL");
            WarningVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Called by each LanguageModel row when its value is set. Every shown entry matching both
        /// key and code gets the new value. The flag is set only when the text actually differs, so
        /// rebuilding rows with unchanged values leaves it untouched.
        /// </summary>
        public void SaveValueChanges(string LanguageModelKey, string LanguageModelValue, string LanguageCode)
        {
            foreach (var item in shownLanguageList)
            {
                if(item.Key==LanguageModelKey && item.Code == LanguageCode && item.Value != LanguageModelValue)
                {
                    item.Value= LanguageModelValue;
                    isValueChanged = true;
                }
            }
        }

        private void EnterSearch()
        {
            // Searching starts at three characters. One or two characters leave the current list
            // as it is, and clearing the box returns to the selected language's list.
            if (LanguageSearchText.Length > 2)
            {
                // Resetting the picker may run GetLanguageValues first, but its result is replaced
                // by the search below, which spans all language codes.
                DefaultLanguage = Enums.defaultLanguages.Select;
                // Case-insensitive substring match on key or value, sorted by key; for example
                // "can" matches a CANCEL key in every language.
                var matches = loadedLanguageList.Where(x => x.Key.ToLower().Contains(LanguageSearchText.ToLower()) || x.Value.ToLower().Contains(LanguageSearchText.ToLower())).ToList();
                shownLanguageList = matches.OrderBy(x => x.Key).ToList();
                DisplayList();
            }
            else if(LanguageSearchText.Length == 0)
            {
                GetLanguageValues();
            }
        }

        private void GetLanguageValues()
        {
            var language = String.Empty;
            
                // Select means no choice yet and falls back to English. The field is written
                // directly, so the picker is not notified.
                if (defaultLanguage == Enums.defaultLanguages.Select)
                {
                    defaultLanguage = Enums.defaultLanguages.English;
                }
                // Any value without a case here leaves language empty, so only entries whose Code
                // is an empty string would match.
                switch (defaultLanguage)
                {
                    case Enums.defaultLanguages.English:
                        language = "en_us";
                        break;
                    case Enums.defaultLanguages.Spanish:
                        language = "es_es";
                        break;
                    case Enums.defaultLanguages.French:
                        language = "fr_fr";
                        break;
                }

                var languagesForCode = new List<DataModel.Language>();
                foreach (var item in loadedLanguageList)
                {
                    if (item.Code == language)
                    {
                        languagesForCode.Add(item);
                    }
                }

                shownLanguageList = languagesForCode;
                // A search of three or more characters narrows this language's entries further,
                // keeping repository order rather than sorting by key.
                if (LanguageSearchText.Length > 2)
                {
                    shownLanguageList = shownLanguageList.Where(x => x.Key.ToLower().Contains(LanguageSearchText.ToLower()) || x.Value.ToLower().Contains(LanguageSearchText.ToLower())).ToList();
                    DisplayList();
                }
                else
                {
                    DisplayList();
                }
            
        }

        /// <summary>
        /// Rebuilds the bound rows from shownLanguageList, one new LanguageModel per entry; a null
        /// list leaves the view empty.
        /// </summary>
        private void DisplayList()
        {
            LanguageValueList.Clear();
            if (shownLanguageList != null)
            {
                foreach (var item in shownLanguageList)
                {
                    var enumerable = new List<LanguageModel>();
                    // Initializing LanguageModelValue here already calls SaveValueChanges. The
                    // text equals item.Value and LanguageCode is not yet assigned, so no entry
                    // changes and isValueChanged keeps its current state.
                    var languageModel = new LanguageModel
                    {
                        LanguageModelKey = item.Key,
                        LanguageModelValue = item.Value,
                        LanguageCode = item.Code
                    };
                    enumerable.Add(languageModel);
                    enumerable.ToList().ForEach(x => LanguageValueList.Add(x));
                }
            }
        }

        /// <summary>
        /// Confirms the unsaved-changes warning by closing the dialog without saving.
        /// </summary>
        private void OK()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = null, Notification = "CloseDialog" });
        }

        private void Cancel()
        {
            WarningVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closes only when nothing is unsaved. Otherwise it reveals the warning, whose OK and
        /// Cancel commands either close the dialog or hide the warning.
        /// </summary>
        private void Exit()
        {
            if (isValueChanged)
            {
                WarningVisibility = Visibility.Visible;
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = null, Notification = "CloseDialog" });
            }
        }

        /// <summary>
        /// Persists the entries in the current shownLanguageList, then clears the flag so Exit
        /// closes directly.
        /// </summary>
        private void Save()
        {
            equipmentRepository.AddLanguages(shownLanguageList);
            isValueChanged = false;
        }
    }
}
