/*
 * Backs the age-restriction dialog, which shows either a "see the attendant" alert or a PIN and
 * operator-login path. The configured PIN override decides which panel is visible each time the
 * view loads. The operator button flags the shared login view model for an age-restriction login,
 * then asks the dialog host to show the login control with its own timeout. OK, Cancel and a
 * dialog timeout all send the same close notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using Service.Session;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
   
    public class AgeRestrictionsViewModel : ObservableObject
    {
        public ICommand OperatorCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand OkCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        private string seeTheAttendant;
        public string SeeTheAttendant
        {
            get { return seeTheAttendant; }
            set
            {
                seeTheAttendant = value;
                OnPropertyChanged("SeeTheAttendant");
            }
        }

        private string seeTheAttendantFrontDeskText;
        public string SeeTheAttendantFrontDeskText
        {
            get { return seeTheAttendantFrontDeskText; }
            set
            {
                seeTheAttendantFrontDeskText = value;
                OnPropertyChanged("SeeTheAttendantFrontDeskText");
            }
        }

        private string operatorText;
        public string OperatorText
        {
            get { return operatorText; }
            set
            {
                operatorText = value;
                OnPropertyChanged("OperatorText");
            }
        }
        
        private string okText;
        public string OkText
        {
            get { return okText; }
            set
            {
                okText = value;
                OnPropertyChanged("OkText");
            }
        }

        private string cancelText;

        public string CancelText
        {
            get { return cancelText; }
            set
            {
                cancelText = value;
                OnPropertyChanged("CancelText");
            }

        }

        /// <summary>
        /// Visibility of the alert panel. It and the PIN panel are always set together in
        /// ViewLoaded, so exactly one of them is visible.
        /// </summary>
        private Visibility restrictionAlertOnVisibility;
        public Visibility RestrictionAlertOnVisibility
        {
            get { return restrictionAlertOnVisibility; }
            set
            {
                restrictionAlertOnVisibility = value;
                OnPropertyChanged("RestrictionAlertOnVisibility");
            }
        }

        private Visibility restrictionPinOnVisibility;
        public Visibility RestrictionPinOnVisibility
        {
            get { return restrictionPinOnVisibility; }
            set
            {
                restrictionPinOnVisibility = value;
                OnPropertyChanged("RestrictionPinOnVisibility");
            }
        }
        
        ISessionService sessionService;
        ILanguageService languageService;
        IConfigurationService configurationService;

        public AgeRestrictionsViewModel(ISessionService sessionService, ILanguageService languageService, IConfigurationService configurationService)
        {
            this.sessionService = sessionService;
            this.languageService = languageService;
            this.configurationService = configurationService;

            OperatorCommand = new RelayCommand(Operator);
            CancelCommand = new RelayCommand(Cancel);
            OkCommand = new RelayCommand(OK);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);

            // Button and prompt texts are resolved once here. Only the panel visibility is
            // refreshed on load.
            OkText = this.languageService.GetValue("OK");
            CancelText = this.languageService.GetValue("CANCEL");
            SeeTheAttendant = this.languageService.GetValue("SEE_ATTENDANT");
            SeeTheAttendantFrontDeskText = this.languageService.GetValue("SEE_ATTENDANT_PURCHASE_FRONTDESK");
            OperatorText = this.languageService.GetValue("OPERATOR");
        }

        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
        }

        private void ViewLoaded()
        {
            // A timeout is handled as Cancel and runs on the dispatcher, because the message can
            // be sent off the UI thread.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => Application.Current.Dispatcher.Invoke(Cancel));
            var restrictionPinOverride = configurationService.GetValue(SettingNames.AGERESTRICTION_PIN_OVERRIDE, true);

            // When the override is on, the PIN path is hidden and only the attendant alert shows.
            // Otherwise the PIN panel shows and the alert is collapsed.
            if (restrictionPinOverride == true)
            {
                RestrictionPinOnVisibility = Visibility.Collapsed;
                RestrictionAlertOnVisibility = Visibility.Visible;
            }
            else
            {
                RestrictionPinOnVisibility = Visibility.Visible;
                RestrictionAlertOnVisibility = Visibility.Collapsed;
            }
        }

        private void Operator()
        {
            // The flag is set on the instance resolved from the container before the login control
            // appears, so the login view model can tell this login apart from a normal
            // operator-menu login. This works only if the container hands that control the same
            // instance.
            var viewModel = App.Current.Services.GetService<LogInViewModel>();
            viewModel.OperatorAgeRestrictionLogin = true;

            // The login dialog gets a 20000 ms (20 second) timeout under its own name, separate
            // from this dialog's timeout.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(LogInControl),
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Name = ("OpMenuLogin"),
                    Timeout = 20000
                },
                Notification = "LoginMenu"
            });
        }

        private void Cancel()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                Notification = "CloseAgeRestrictionDialogue"
            });
        }

        /// <summary>
        /// OK sends the same close notification as Cancel, so both buttons simply dismiss the
        /// dialog.
        /// </summary>
        private void OK()
        {

            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                Notification = "CloseAgeRestrictionDialogue"
            });
        }
    }
}
