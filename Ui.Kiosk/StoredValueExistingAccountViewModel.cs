/*
 * Runs the screen that adds a card to an existing stored-value account once the account's PIN is
 * confirmed. Loaded gets the session activity, registers for keyboard messages, sets up the shared
 * keyboard for password entry into NewRegisterPin, clears earlier entry and takes the header from
 * the credit client's result message. Unloaded only unregisters the keyboard messages. Register
 * checks that the PIN is present and at least six characters long, then compares the typed form
 * with the PIN held on Transaction. On a match it opens the processing control and hands over the
 * transaction, marked AddExistingAccount. Cancel passes the transaction back to the registration
 * view model.
 */
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Middleware;
using Service.Session;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace Ui.Kiosk;

/// <summary>
/// Each setter stores the value and raises change notification under the property's name; the
/// captions are filled during construction, and the header is filled on each load.
/// </summary>
public class StoredValueExistingAccountViewModel : ObservableObject
{
    private string newAccountHeaderText;
    public string NewAccountHeaderText
    {
        get { return newAccountHeaderText; }
        set
        {
            newAccountHeaderText = value;
            OnPropertyChanged("NewAccountHeaderText");
        }
    }


    private string newAccountDescriptionText;
    public string NewAccountDescriptionText
    {
        get { return newAccountDescriptionText; }
        set
        {
            newAccountDescriptionText = value;
            OnPropertyChanged("NewAccountDescriptionText");
        }
    }

    /// <summary>
    /// Holds what the PIN box displays, masked or revealed; Register checks presence and length on
    /// this value but compares the typed form.
    /// </summary>
    string newRegisterPin;
    public string NewRegisterPin
    {
        get { return newRegisterPin; }
        set
        {
            newRegisterPin = value;
            OnPropertyChanged("NewRegisterPin");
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
    private string pinDescriptionText;
    public string PinDescriptionText
    {
        get { return pinDescriptionText; }
        set
        {
            pinDescriptionText = value;
            OnPropertyChanged("PinDescriptionText");
        }
    }

    string signInText;
    public string SignInText
    {
        get { return signInText; }
        set
        {
            signInText = value;
            OnPropertyChanged("SignInText");
        }
    }
    string pinText;
    public string PinText
    {
        get { return pinText; }
        set
        {
            pinText = value;
            OnPropertyChanged("PinText");
        }
    }
    string eyeIcon;
    public string EyeIcon
    {
        get { return eyeIcon; }
        set
        {
            eyeIcon = value;
            OnPropertyChanged("EyeIcon");
        }
    }

    private string pinErrorText;
    public string PinErrorText
    {
        get { return pinErrorText; }
        set
        {
            pinErrorText = value;
            OnPropertyChanged("PinErrorText");
        }
    }

    private Visibility pinErrorTextVisibility ;
    public Visibility PinErrorTextVisibility
    {
        get { return pinErrorTextVisibility; }
        set
        {
            pinErrorTextVisibility = value;
            OnPropertyChanged("PinErrorTextVisibility");
        }
    }
    private string forgetPinText;
    public string ForgetPinText
    {
        get { return forgetPinText; }
        set
        {
            forgetPinText = value;
            OnPropertyChanged("ForgetPinText");
        }
    }
    string registerText;
    public string RegisterText
    {
        get { return registerText; }
        set
        {
            registerText = value;
            OnPropertyChanged("RegisterText");
        }
    }


    private IStoredValueActivity storedValueActivity;
    private Service.Language.ILanguageService languageService;
    private Service.Device.IDeviceService deviceService;
    private Service.Configuration.IConfigurationService configurationService;
    private Service.Session.ISessionService sessionService;
    private Service.CreditHandler.ICreditHandlerService creditHandlerService;


    public ICommand ViewLoadedCommand { get; private set; }
    public ICommand ViewUnloadedCommand { get; private set; }
    public ICommand CancelCommand { get; private set; }
    public ICommand RegisterCommand { get; private set; }
    public ICommand PinVisibleCommand { get; private set; }
    public ICommand ForgetPinCommand { get; private set; }

    /// <summary>
    /// Public instance properties cached once, used to map a text box name in any letter case to
    /// the exact property name for reflection.
    /// </summary>
    PropertyInfo[] propertyInfos;

    string SelectedTextBox = string.Empty;
    /// <summary>
    /// Masked and typed forms of the PIN from the last masked keyboard message; the typed form is
    /// what Register compares with the account's PIN.
    /// </summary>
    private string HideEntryForPasswords = string.Empty;
    public string NumberEntryForPasswords = string.Empty;
    private string SelectedTextBoxText = string.Empty;
    public string  AccountName ;
    /// <summary>
    /// Last keyboard message that carried a masked entry, resent by PinVisible when hiding the PIN;
    /// it stays null until such a message arrives.
    /// </summary>
    private KeyboardWindowMessage CopyforPin;
    private PhoneAttribute phoneNumberValidator;
    private EmailAddressAttribute emailValidator;
    /// <summary>
    /// Assigned from outside this class before the screen is used; Register reads and writes its
    /// StoredValueInfo, and Cancel hands it back to the registration view model.
    /// </summary>
    public TransactionData Transaction;

    /// <summary>
    /// Builds the commands and reads the localized captions once; the header is not among them
    /// because Loaded sets it from the credit client.
    /// </summary>
    public StoredValueExistingAccountViewModel(ISessionService sessionService, ILanguageService languageService, IDeviceService deviceService, ICreditHandlerService creditHandlerService)
    {
        this.deviceService = deviceService;
        this.languageService = languageService;
        this.sessionService = sessionService;
        this.creditHandlerService = creditHandlerService;

        ViewLoadedCommand = new RelayCommand(Loaded);
        ViewUnloadedCommand = new RelayCommand(Unloaded);
        CancelCommand = new RelayCommand(Cancel);
        RegisterCommand = new RelayCommand(Register);
        PinVisibleCommand = new RelayCommand(PinVisible);
        ForgetPinCommand = new RelayCommand(ForgetPin);

        LanguageLoads();

        propertyInfos = typeof(StoredValueExistingAccountViewModel).GetProperties(BindingFlags.Instance | BindingFlags.Public);

        phoneNumberValidator = new PhoneAttribute();
        emailValidator = new EmailAddressAttribute();

    }

    private void Loaded()
    {
        storedValueActivity = sessionService.GetActivity<IStoredValueActivity>(true);

        // While the view is loaded, each keyboard message updates this model; Unloaded unregisters
        // it.
        WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
        {
            KeyboardMessage(m);
        });
        // Sets up the shared keyboard so that its next opening targets NewRegisterPin in password
        // mode, starting from an empty box.
        KeyboardViewModel keyboardViewModel = App.Current.Services.GetService<KeyboardViewModel>();
        keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage();
        keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.InputScope = "Password";
        keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.TextBoxName = nameof(NewRegisterPin);
        keyboardViewModel.isEmptyTextboxAsDefault = true;

        NewRegisterPin = string.Empty;
        // The stored typed PIN is cleared together with the display, so a PIN entered on an
        // earlier visit cannot be compared in Register.
        NumberEntryForPasswords = string.Empty;
        EyeIcon = "/Ui.Kiosk;component/Images/hideEyeIcon.png" ;
        PinErrorTextVisibility = Visibility.Collapsed;
        // When the client is a Demo, its message is used; any other client is cast to VeCashCard.
        // A client of another type throws InvalidCastException, and a null client throws
        // NullReferenceException when ResultMessage is read.
        if (creditHandlerService.Client is Demo)
        {
            NewAccountHeaderText = ((Demo)creditHandlerService.Client).ResultMessage;
        }
        else
        {
            NewAccountHeaderText = ((VeCashCard)creditHandlerService.Client).ResultMessage;
        }

    }


    /// <summary>
    /// Only keyboard messages are registered in Loaded, so only they are removed here.
    /// </summary>
    private void Unloaded()
    {
        WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
    }
    private void LanguageLoads()
    {
        CancelText = languageService.GetValue("CANCEL");
        ForgetPinText = languageService.GetValue("FORGOT_YOUR_PIN");
        SignInText = languageService.GetValue("SIGNIN");
        PinText = languageService.GetValue("PIN_FOR_ACCOUNT");
        PinDescriptionText = languageService.GetValue("PIN_DESCRIPTION");
        NewAccountDescriptionText = languageService.GetValue("ADD_NEW_CARD_EXISTING_ACCOUNT");
        RegisterText = languageService.GetValue("ADD_TO_ACCOUNT");
       
    }

    /// <summary>
    /// Normalizes the target name, then, only while the keyboard is open, writes the entry into the
    /// matching property through reflection: the masked form for password entry, the raw text
    /// otherwise.
    /// </summary>
    private void KeyboardMessage(KeyboardWindowMessage m)
    {
        SelectedTextBox = m.TextBoxName;
        TextBoxNameUpdate();
        if (m.isKeyboardOpen)
        {
            SelectedTextBoxText = m.AllUserEntry;
            var property = typeof(StoredValueExistingAccountViewModel).GetProperty(SelectedTextBox); //Showing the text in the Respective Text Box
            if (!string.IsNullOrEmpty(m.HideEntryForPasswords))
            {
                CopyforPin = m;
                HideEntryForPasswords = m.HideEntryForPasswords;
                NumberEntryForPasswords = m.AllUserEntry;
                // Written to the instance that the service container resolves for this type, so
                // that instance is the one whose text changes.
                property.SetValue(App.Current.Services.GetService<StoredValueExistingAccountViewModel>(), HideEntryForPasswords);
            }
            else
            {
                
                property.SetValue(App.Current.Services.GetService<StoredValueExistingAccountViewModel>(), SelectedTextBoxText);
            }
        }
    }
    
    //This is for Converting the minimized name to a actual name.
    private void TextBoxNameUpdate()
    {
        // Example: "NEWREGISTERPIN" becomes "NewRegisterPin"; with no match the name stays as
        // received, and GetProperty then returns null.
        foreach (var prop in propertyInfos)
        {
            if (SelectedTextBox.ToUpper() == prop.Name.ToUpper())
            {
                SelectedTextBox = prop.Name;
            }
        }
    }
    
    //This is for Visibility of the Pin Text.
    private void PinVisible()
    {
        if (!String.IsNullOrEmpty(NewRegisterPin))
        {
            if(NewRegisterPin == HideEntryForPasswords)
            {
                NewRegisterPin = NumberEntryForPasswords;
                EyeIcon = "/Ui.Kiosk;component/Images/eyeIcon.png" ;
                WeakReferenceMessenger.Default.Send(new SwitchKeyboardBarVisibility {
                    IsVisible = false
                });
            }
            else
            {
                NewRegisterPin = HideEntryForPasswords;
                EyeIcon = "/Ui.Kiosk;component/Images/hideEyeIcon.png";
                WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                {
                    AllUserEntry = CopyforPin.AllUserEntry,
                    HideEntryForPasswords = CopyforPin.HideEntryForPasswords,
                    InputScope = CopyforPin.InputScope,
                    TextBoxName = CopyforPin.TextBoxName,
                    isKeyboardOpen = true,
                    LetterEntry = CopyforPin.LetterEntry,
                    isMoveLeft = CopyforPin.isMoveLeft,
                    isMoveRight = CopyforPin.isMoveRight,
                    isDeleteLastLetter = CopyforPin.isDeleteLastLetter,
                    EntryLength = CopyforPin.EntryLength,
                    CurrentIndex = CopyforPin.CurrentIndex,
                    NextIndex = CopyforPin.NextIndex
                });

            }
        }
    }

    //This is for Forget PIN Button Clicked. It will take to Account Forget Pin Page.
    private void ForgetPin()
    {
        WeakReferenceMessenger.Default.Send(new DialogWindowMessage
        {
            UserControlType = typeof(ForgetPinControl),
            Notification = "ForgetPin"
        });
    }
    //When Register Button Clicked.
    private void Register()
    {

        if (string.IsNullOrEmpty(NewRegisterPin))
        {
            PinErrorText = languageService.GetValue("PIN_MISSING_ERROR");
            PinErrorTextVisibility = Visibility.Visible;
            return;
        }
        else if (NewRegisterPin.Length < 6)
        {
            PinErrorText = languageService.GetValue("PIN_6_DIGITS");
            PinErrorTextVisibility = Visibility.Visible;
            return;
        }

        else
        {
            PinErrorTextVisibility = Visibility.Collapsed;

        }

        // A processor that does not give out the account's PIN checks the typed one when it links the card
        Transaction.StoredValueInfo.PinNumber ??= NumberEntryForPasswords;
        if (Transaction.StoredValueInfo.PinNumber == NumberEntryForPasswords)
        {
            // The processing control is opened first, and the processing view model receives the
            // transaction right after this call returns.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = typeof(StoredValueManageProcessingControl),
                Notification = "AddingExistingAccount"
            });

            var processingViewModel = App.Current.Services.GetService<StoredValueManageProcessingViewModel>();
            processingViewModel.transaction ??= new TransactionData();
            // The transaction type is set on the stored-value info before the transaction is
            // assigned to the processing view model.
            Transaction.StoredValueInfo.StoredValueTransactionType = StoredValueTransactionType.AddExistingAccount;
            processingViewModel.transaction = Transaction;
        }
        else
        {
            PinErrorText = languageService.GetValue("PIN_WRONG_ENTERED");
            PinErrorTextVisibility = Visibility.Visible;
        }
    }



    /// <summary>
    /// Goes back to the registration control and gives the registration view model this same
    /// Transaction, so the details already entered there are kept.
    /// </summary>
    private void Cancel()
    {
        WeakReferenceMessenger.Default.Send(new DialogWindowMessage
        {
            UserControlType = typeof(NewAccountRegistrationControl),
            Notification = "NewAccount"
        });
        App.Current.Services.GetService<NewAccountRegistrationViewModel>().transaction = Transaction;
    }

    
}
