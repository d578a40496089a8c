/*
 * Drives a kiosk header that shows a live clock, a language picker and a hidden tap target for
 * operator login. A one-second timer rewrites the time and date strings, and it runs only between
 * the view's loaded and unloaded commands. Choosing a language maps the picker code to an ISO 639
 * value, switches the language service, broadcasts a ChangeLanguageMessage so other views can
 * refresh, and then re-reads this view's own localized text. Five taps on the login target within
 * a five-second window mark the login view model as an operator-menu login and open the login
 * dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class TimeAndWeatherViewModel : ObservableObject
    {
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand OpMenuLoginCommand { get; private set; }
        public ICommand ChangeLanguageCommand { get; private set; }

        private string currentTime;
        public string CurrentTime
        {
            get { return currentTime; }
            set { currentTime = value; OnPropertyChanged("CurrentTime"); }
        }
        private string currentDate;
        public string CurrentDate
        {
            get { return currentDate; }
            set { currentDate = value; OnPropertyChanged("CurrentDate"); }
        }

        private string _languageText;
        public string LanguageText
        {
            get { return _languageText; }
            set { _languageText = value; OnPropertyChanged("LanguageText"); }
        }

        private GridLength _multiLanguageGridLength;
        public GridLength MultiLanguageGridLength
        {
            get { return _multiLanguageGridLength; }
            set { _multiLanguageGridLength = value; OnPropertyChanged("MultiLanguageGridLength"); }
        }

        /// <summary>
        /// Picker codes are matched as exact strings in ChangeLanguage, so any new entry here needs
        /// a matching case there or it falls back to English.
        /// </summary>
        private List<string> languageList;
        public List<string> LanguageList
        {
            get { return languageList; }
            set { languageList = value; OnPropertyChanged("LanguageList"); }
        }

        private string selectedLanguage;
        public string SelectedLanguage
        {
            get { return selectedLanguage; }
            set
            {
                // The guard means re-selecting the current code does nothing: no language switch
                // and no broadcast.
                if (value != selectedLanguage)
                {
                    selectedLanguage = value;
                    OnPropertyChanged("SelectedLanguage");
                    ChangeLanguage();
                }
            }
        }

        /// <summary>
        /// Fires every 1000 ms to refresh CurrentTime and CurrentDate; it is started on load and
        /// stopped on unload.
        /// </summary>
        private Timer clockTimer;
        /// <summary>
        /// Bounds the operator-login tap window to 5000 ms, counted from the first tap of a burst
        /// rather than from the latest tap.
        /// </summary>
        private Timer waitTimer;
        /// <summary>
        /// Taps counted in the current window; it is cleared when the window expires or when the
        /// fifth tap opens the login dialog.
        /// </summary>
        private int clicks = 0;
        private IConfigurationService configurationService;
        private ILanguageService languageService;

        public TimeAndWeatherViewModel(IConfigurationService configurationService, ILanguageService languageService)
        {
            this.configurationService = configurationService;
            this.languageService = languageService;
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            OpMenuLoginCommand = new RelayCommand(Clicked);
            ChangeLanguageCommand = new RelayCommand(ChangeLanguage);

            CurrentTime = DateTime.Now.ToShortDateString();
            clockTimer = new Timer(1000);
            clockTimer.Elapsed += ClockTimer_Elapsed;

            waitTimer = new Timer(5000);
            waitTimer.Elapsed += WaitTimer_Elapsed;

            LanguageList = new List<string>
            {
                "En","Fr","Es"
            };
        }

        /// <summary>
        /// DetectLanguage runs first, so the label and column width are set even when the
        /// assignment below changes nothing. On the first load selectedLanguage is null, so
        /// assigning "En" differs and triggers ChangeLanguage. On a later load where "En" is still
        /// selected, the setter skips and no language switch or message happens.
        /// </summary>
        private void Loaded()
        {
            DetectLanguage();
            clockTimer.Start();
            SelectedLanguage = LanguageList[0];
        }

        private void Unloaded()
        {
            clockTimer.Stop();
        }

        private void ChangeLanguage()
        {
            // A null or unknown selection falls to the default and is treated as English.
            Iso639languages iso;
            switch (SelectedLanguage)
            {
                case "En":
                    iso = Iso639languages.en;
                    break;

                case "Fr":
                    iso = Iso639languages.fr;
                    break;

                case "Es":
                    iso = Iso639languages.es;
                    break;

                default:
                    iso = Iso639languages.en;
                    break;
            }

            languageService.ChangeLanguage(iso);

            // Sent after the service has switched, so receivers read the new language when they
            // reload their text.
            WeakReferenceMessenger.Default.Send(new ChangeLanguageMessage());

            // Re-reads LANGUAGE so this view's own label follows the switch, along with the
            // multi-language setting.
            DetectLanguage();
        }

        private void DetectLanguage()
        {
            if (configurationService.GetValue(SettingNames.MULTILANGUAGEENABLED, false))
            {
                // A 0.5* width gives the language column half the share of a 1* column; 0* below
                // collapses it so the picker takes no space.
                MultiLanguageGridLength = new GridLength(0.5, GridUnitType.Star);
            }
            else
            {
                MultiLanguageGridLength = new GridLength(0, GridUnitType.Star);
            }

            LanguageText = languageService.GetValue("LANGUAGE");
        }

        private void WaitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            waitTimer.Stop();
            clicks = 0;
        }

        private void ClockTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CurrentTime = DateTime.Now.ToLongTimeString();
            CurrentDate = DateTime.Now.ToShortDateString();
        }

        /// <summary>
        /// Trace: the first tap starts the window and sets clicks to 1. Taps two to four only
        /// count. If the fifth tap lands before the 5000 ms Elapsed handler resets the count, the
        /// window stops, the count clears and the login dialog opens. Otherwise counting starts
        /// over.
        /// </summary>
        private void Clicked()
        {
            if (!waitTimer.Enabled)
            {
                waitTimer.Start();
            }

            clicks++;

            if (clicks >= 5)
            {
                waitTimer.Stop();
                clicks = 0;

                // The flag is set before the dialog message is sent, so the login view sees
                // operator mode when it opens.
                App.Current.Services.GetService<LogInViewModel>().OperatorMenuLogin = true;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(LogInControl),
                    Notification = "LogInControl"
                });

            }
        }
    }
}
