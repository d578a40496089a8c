/*
 * Drives a numeric keypad dialog that checks an entered code in one of three modes, chosen by the
 * OperatorMenuLogin and OperatorAgeRestrictionLogin flags: operator password, age-restriction PIN,
 * or administrative password when both flags are false. Digits build up in password while
 * MaskedPassword shows one asterisk per digit. Login compares the entry with the matching
 * configuration setting, then either sends a navigation or close message or logs a warning through
 * the equipment repository. The flags must be set before the view loads, since Loaded picks the
 * button label from them. Unloaded resets the flags, the entry and the attempt count, and drops
 * the timeout subscription that Loaded registers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class LogInViewModel : ObservableObject
    {
        #region Commands
        public ICommand LoginCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand EnterNumberCommand { get; private set; }
        public ICommand ClearCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        #endregion

        #region Properties & local variables
        private string maskedPassword;
        public string MaskedPassword
        {
            get
            {
                return maskedPassword;
            }
            set
            {
                maskedPassword = value;
                OnPropertyChanged(nameof(MaskedPassword));
            }
        }

        private string clearText;
        public string ClearText
        {
            get 
            { 
                return clearText;
            }
            set 
            { 
                clearText = value;
                OnPropertyChanged(nameof(ClearText));
            }
        }
        private string deleteText;

        public string DeleteText
        {
            get { return deleteText; }
            set 
            { 
                deleteText = value;
                OnPropertyChanged(nameof(DeleteText));
            }
        }
        private string loginText;

        public string LoginText
        {
            get { return loginText; }
            set 
            { 
                loginText = value;
                OnPropertyChanged(nameof(LoginText));
            }
        }
        private string cancelText;

        public string CancelText
        {
            get { return cancelText; }
            set
            { 
                cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }

        /// <summary>
        /// Set by the caller before the view loads. Together with the next flag it selects the
        /// check CheckPassword runs; when both are true no branch matches and Login does nothing.
        /// </summary>
        public bool OperatorMenuLogin { get; set; }
        public bool OperatorAgeRestrictionLogin { get; set; }

        private string password;
        /// <summary>
        /// Wrong age-restriction PINs since the view loaded; reset to zero on Unloaded and after
        /// the failure screen.
        /// </summary>
        private int entryAttempts;
        /// <summary>
        /// Set true after a correct age-restriction PIN; this class sets it false only in the
        /// constructor.
        /// </summary>
        public bool isAgeRestrictionPinSuccess;
        private ILanguageService languageService;
        private IEquipmentRepository equipmentRepository;
        private IConfigurationService configurationService;
        #endregion

        public LogInViewModel(ILanguageService languageService, IEquipmentRepository equipmentRepository, IConfigurationService configurationService)
        {
            this.languageService = languageService;
            this.equipmentRepository = equipmentRepository; 
            this.configurationService = configurationService;
            LoginCommand = new RelayCommand(Login);
            CancelCommand = new RelayCommand(Cancel);
            EnterNumberCommand = new RelayCommand<string>(EnterNumber);
            ClearCommand = new RelayCommand(Clear);
            DeleteCommand = new RelayCommand(Delete);
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);

            isAgeRestrictionPinSuccess = false;

        }


        private void Loaded()
        {
            // Registering on each load pairs with the Unregister in Unloaded, so a timeout reaches
            // this view model only while its view is shown.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r,m) =>
            {
                DialogueTimedOut(m);
            });
            ClearText = languageService.GetValue("CLEAR");
            DeleteText = languageService.GetValue("DELETE_SHORT");
            LoginText = languageService.GetValue("LOGIN");
            CancelText = languageService.GetValue("CANCEL");

            // In age-restriction mode the login button is relabelled as a verify button.
            if (OperatorMenuLogin == false && OperatorAgeRestrictionLogin == true)
            {
                LoginText = languageService.GetValue("VERIFY");
            }
            else
            {
                LoginText = languageService.GetValue("LOGIN");
            }

            // Only the raw entry is cleared here; MaskedPassword is cleared in Unloaded.
            password = string.Empty;
        }

        private void Unloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            password = string.Empty;
            MaskedPassword = string.Empty;
            
            OperatorMenuLogin = false;
            OperatorAgeRestrictionLogin = false;

            //Reset count for confirming PIN for age restriction
            entryAttempts = 0;
        }

        private void Login()
        {
            CheckPassword();
        }

        private void Cancel()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage { Notification = "CloseAccountPage" });
        }

        /// <summary>
        /// Each keypad press appends its digit string; no length limit is applied here.
        /// </summary>
        private void EnterNumber(string digit)
        {
            password += digit;
            DisplayPasswordChars();
        }

        private void Clear()
        {
            password = string.Empty;
            DisplayPasswordChars();
        }

        /// <summary>
        /// Drops the last digit; an entry of one or zero digits becomes empty.
        /// </summary>
        private void Delete()
        {
            if (password.Length > 1)
            {
                password = password.Remove(password.Length - 1, 1);
            }
            else
            {
                password = string.Empty;
            }
            DisplayPasswordChars();
        }

        /// <summary>
        /// Shows one asterisk per entered digit; for example, an entry of 4821 displays as ****.
        /// </summary>
        private void DisplayPasswordChars()
        {
            MaskedPassword = string.Empty;

            foreach (var c in password.ToCharArray())
            {
                MaskedPassword += "*";
            }
        }

        private void CheckPassword()
        {
            //Enter operator pin
            if (OperatorMenuLogin == true && OperatorAgeRestrictionLogin == false)
            {
                // A wrong operator password only logs a warning; the entry stays for Delete or
                // Clear.
                if (password == configurationService.GetValue(SettingNames.PASSWORD))
                {
                    WeakReferenceMessenger.Default.Send(new OperatorMenuMessage { Notification = "GotoOpMenu" });
                }
                else
                {
                    equipmentRepository.AddMessage(MessageTypes.Warning, null, "OperatorMenuLoginFailure", "", null);
                }
            }
            //Enter age restriction pin
            else if(OperatorMenuLogin == false && OperatorAgeRestrictionLogin == true)
            {
                // Two wrong PINs are allowed. Each one raises entryAttempts and clears the entry.
                // Once the count reaches 2, the next Login shows the failure screen without
                // checking the entry and restarts the count at 0.
                if (!(entryAttempts == 2 ))
                {
                    if (password == configurationService.GetValue(SettingNames.AGERESTRICTION_PIN))
                    {
                        isAgeRestrictionPinSuccess = true;

                        // Closes the login dialog, then calls ReSendTheProduct on the
                        // ShoppingCartViewModel taken from the service container.
                        WeakReferenceMessenger.Default.Send(new DialogWindowMessage { Notification = "CloseLoginDialogue" });
                        App.Current.Services.GetService<ShoppingCartViewModel>().ReSendTheProduct();
                    }
                    else
                    { 
                        entryAttempts++;
                        Clear(); 

                        equipmentRepository.AddMessage(MessageTypes.Warning, null, "OperatorAgeRestrictionLoginFailure", "", null);
                    }
                }
                else
                {
                    entryAttempts = 0;
                    // The failure control is shown with a DialogTimeoutMessage named
                    // ViewEntryFailed and a Timeout of 3000.
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage 
                    { UserControlType=typeof(AgeRestrictionsPinFailedControl),DialogTimeout=new DialogTimeoutMessage {Name="ViewEntryFailed",Timeout=3000 }, Notification = "AgeRestrictionsPinFailedControl" });
                }
            }
            //Enter administrative Password  
            else if (OperatorMenuLogin == false && OperatorAgeRestrictionLogin == false)
            {
                if(password == configurationService.GetValue(SettingNames.ADMINPASSWORD))
                {
                    // A correct admin password sets the out-of-service lock setting to false in
                    // the database before the admin main menu opens.
                    configurationService.SaveToDB(SettingNames.OUTOFSERVICELOCKENABLED, "false");
                    WeakReferenceMessenger.Default.Send(new AdministrativeMenuMessage { UserControlType = typeof(AdminMainMenuControl), Notification = "GotoMainMenu" });
                }
                else
                {
                    equipmentRepository.AddMessage(MessageTypes.Warning, null, "AdminMenuLoginFailure", "", null);
                }
            }


        }

        private void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            
            // Sends the timeout close message through the application dispatcher, so its handlers
            // run on the UI thread whatever thread delivered the DialogTimeoutMessage.
            Application.Current.Dispatcher.Invoke(() => {
                
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = null, Notification = "LogInTimeout" });
            });
        }

    }
}
