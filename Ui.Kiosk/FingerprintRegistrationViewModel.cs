/*
 * Drives the kiosk screen that enrolls a fingerprint against a five-digit zip code and hands the
 * result on to a processing dialog. ViewLoaded hooks the scanner event and keyboard messages and
 * loads localized text. ViewUnloaded removes those hooks and clears the status and collected
 * scans, and it relies on the scanner ViewLoaded fetched, so the two must run in that order. Scans
 * accumulate until four are held, which reveals the register button. RegisterFingerprint then
 * passes a copy of the scans and the transaction to other view models and activities and opens the
 * processing dialog through the messenger.
 */
using Common;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class FingerprintRegistrationViewModel : ObservableObject
    {
        private string zipcode;
        private string statusText;
        private Visibility registerFingerprintButtonVisiblity;
        private Visibility nextButtonVisiblity;
        private Visibility backButtonVisiblity;
        /// <summary>
        /// Name of the bound property the on-screen keyboard targets, taken from each keyboard
        /// message and rewritten to the property's exact casing before reflection uses it.
        /// </summary>
        private string SelectedTextBox = string.Empty;
        private string SelectedTextBoxText = string.Empty;
        private string _fpRegisterText;
        private string _cancelText;
        private string _backText;
        private string _enterZipText;
        private string _nextText;

        // Commands
        public ICommand RegisterFingerprintCommand { get; private set; }
        public ICommand NextCommand { get; private set; }
        public ICommand BackCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        // Text
        public string ZipCode
        {
            get { return zipcode; }
            // Values of six or more characters are dropped without notification, so the field
            // holds at most five; each accepted value re-checks whether Next can show. E.g. typing
            // a sixth digit after "12345" leaves "12345" unchanged.
            set { if (value.Length < 6) { zipcode = value; OnPropertyChanged("ZipCode"); ValidateZipcodeRegistration(); } }
        }
        public string StatusText
        {
            get { return statusText; }
            set { statusText = value; OnPropertyChanged("StatusText"); }
        }
        /// <summary>
        /// Transaction handed to both the fingerprint and stored-value activities on register; it
        /// is set from outside this class, and Cancel clears it on the existing-account path.
        /// </summary>
        public TransactionData InfoTransaction { get; set; }
        public Visibility RegisterFingerprintButtonVisiblity
        {
            get { return registerFingerprintButtonVisiblity; }
            set { registerFingerprintButtonVisiblity = value; OnPropertyChanged("RegisterFingerprintButtonVisiblity"); }
        }
        public Visibility NextButtonVisibility
        {
            get { return nextButtonVisiblity; }
            set { nextButtonVisiblity = value; OnPropertyChanged("NextButtonVisibility"); }
        }
        public Visibility BackButtonVisiblity
        {
            get { return backButtonVisiblity; }
            set { backButtonVisiblity = value; OnPropertyChanged("BackButtonVisiblity"); }
        }
        public string FPRegisterText
        {
            get { return _fpRegisterText; }
            set { _fpRegisterText = value; OnPropertyChanged(nameof(FPRegisterText)); }
        }
        public string CancelText
        {
            get { return _cancelText; }
            set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); }
        }
        public string BackText
        {
            get { return _backText; }
            set { _backText = value; OnPropertyChanged(nameof(BackText)); }
        }
        public string EnterZipText
        {
            get { return _enterZipText; }
            set { _enterZipText = value; OnPropertyChanged(nameof(EnterZipText)); }
        }
        public string NextText
        {
            get { return _nextText; }
            set { _nextText = value; OnPropertyChanged(nameof(NextText)); }
        }

        // Services
        private List<FingerprintData> enrollment;
        private ISessionService sessionService;
        private IDeviceService deviceService;
        private ICreditHandlerService creditHandlerService;
        private IFingerprintScanner fingerprintScanner;
        private IStoredValueFingerprintRegistrationActivity fingerprintActivity;
        private ILanguageService languageService;
        /// <summary>
        /// Public instance properties of this type, cached once so keyboard target names can be
        /// matched case-insensitively without reflecting on every message.
        /// </summary>
        private PropertyInfo[] propertyInfos;

        /// <summary>
        /// Commands are wired here, but the scanner and activity are fetched only when the view
        /// loads, so they stay null until ViewLoaded runs.
        /// </summary>
        public FingerprintRegistrationViewModel(ISessionService sessionService, IDeviceService deviceService, ICreditHandlerService creditHandlerService, ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            this.deviceService = deviceService;
            this.creditHandlerService = creditHandlerService;
            languageService = lngSvc;

            CancelCommand = new RelayCommand(Cancel);
            RegisterFingerprintCommand = new RelayCommand(RegisterFingerprint);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            NextCommand = new RelayCommand(Next);
            BackCommand = new RelayCommand(Back);

            enrollment = new List<FingerprintData>();
            propertyInfos = typeof(FingerprintRegistrationViewModel).GetProperties(BindingFlags.Instance | BindingFlags.Public);
        }
        private void ViewUnloaded()
        {
            // Needs ViewLoaded to have run, since fingerprintScanner is only assigned there;
            // removing the handler stops scans reaching this view model once it leaves the screen.
            fingerprintScanner.FingerprintScanned -= FingerprintScanner_FingerprintScanned;
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
            StatusText = string.Empty;
            // Clearing here means a revisit starts a fresh enrollment at zero scans.
            enrollment.Clear();
        }
        private void ViewLoaded()
        {
            // Register stays hidden until four scans are collected; Next is recomputed from any
            // zip code already held.
            RegisterFingerprintButtonVisiblity = Visibility.Hidden;
            ValidateZipcodeRegistration();
            // Back is offered only when the credit handler's client is a USAT instance.
            BackButtonVisiblity = creditHandlerService.Client is USAT ? Visibility.Visible : Visibility.Hidden;
            fingerprintScanner = deviceService.GetDevice<IFingerprintScanner>();
            fingerprintScanner.FingerprintScanned += FingerprintScanner_FingerprintScanned;
            fingerprintActivity = sessionService.GetActivity<IStoredValueFingerprintRegistrationActivity>(true);
            // WeakReferenceMessenger throws if the same recipient registers twice for one message
            // type, so any earlier registration is dropped first.
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) => { KeyboardMessage(m); });
            // Tells the shared keyboard view model to open in the Number input scope aimed at the
            // ZipCode property, whose name later comes back in keyboard messages.
            App.Current.Services.GetService<KeyboardViewModel>().KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage { InputScope = "Number", TextBoxName = nameof(ZipCode) };

            StatusText = languageService.GetValue("FINGERPRINT_STATUS");
            FPRegisterText = languageService.GetValue("FINGERPRINT_REGISTER");
            CancelText = languageService.GetValue("CANCEL");
            BackText = languageService.GetValue("BACK");
            EnterZipText = languageService.GetValue("ENTER_FP_ZIPCODE");
            NextText = languageService.GetValue("NEXT");
        }
        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            SelectedTextBox = m.TextBoxName;
            TextBoxNameUpdate();
            // Only messages from an open keyboard carry text to apply; others just update the
            // selected name.
            if (m.isKeyboardOpen == true)
            {
                SelectedTextBoxText = m.AllUserEntry;
                // Writes the typed text through reflection onto the instance resolved from the
                // service container, so it passes through the ZipCode setter with its length limit
                // and Next-button check.
                typeof(FingerprintRegistrationViewModel).GetProperty(SelectedTextBox).SetValue(App.Current.Services.GetService<FingerprintRegistrationViewModel>(), SelectedTextBoxText);
            }
        }
        private void TextBoxNameUpdate()
        {
            foreach (var item in propertyInfos)
            {
                // Upper-casing both sides lets a name like "zipcode" match and be rewritten to
                // "ZipCode", which the case-sensitive GetProperty call needs.
                if (SelectedTextBox.ToUpper() == item.Name.ToUpper())
                {
                    SelectedTextBox = item.Name;
                }
            }
        }

        private void ValidateZipcodeRegistration()
        {
            // Exactly five characters shows Next; a null zip code makes the comparison false, so
            // Next stays hidden. E.g. "1234" hides it, "12345" shows it.
            if (zipcode?.Length == 5)
            {
                NextButtonVisibility = Visibility.Visible;
            }
            else
            {
                NextButtonVisibility = Visibility.Hidden;
            }
        }
        private void FingerprintScanner_FingerprintScanned(object sender, FingerprintData fingerprintData)
        {
            // Every scan counts as activity and restarts the session timer, even one after the
            // fourth.
            sessionService.ResetSessionTimer();
            // Scans beyond four are not stored; the list only grows while below four.
            if (enrollment.Count < 4)
            {
                enrollment.Add(fingerprintData);
                StatusText = string.Format("Lift and press that same finger to the scanner\nseveral times in order to complete enrollment\n({0} of 4)", enrollment.Count);
            }

            // Checked after the add so the fourth scan replaces its "4 of 4" text at once. E.g.
            // scans one to three show "(1 of 4)" to "(3 of 4)"; the fourth shows the completion
            // prompt and the register button.
            if (enrollment.Count == 4)
            {
                StatusText = "Fingerprint enrollement complete, please press Register Fingerprint to continue";
                RegisterFingerprintButtonVisiblity = Visibility.Visible;
            }
        }
        private void RegisterFingerprint()
        {
            var fpRegistrationProcessingViewModel = App.Current.Services.GetService<FingerprintRegistrationProcessingViewModel>();
            // A new list is built so that clearing enrollment on unload does not empty the scans
            // the processing view model now holds.
            fpRegistrationProcessingViewModel.Enrollment = enrollment.Select(x => x).ToList();
            fpRegistrationProcessingViewModel.Register = true;
            fingerprintActivity.SetInfoTransaction(InfoTransaction);
            sessionService.GetActivity<IStoredValueActivity>(true).SetTransaction(InfoTransaction);
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()

            {
                UserControlType = typeof(FingerprintRegistrationProcessingControl),
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Timeout = 10000
                },
                Notification = "FingerprintRegistrationProcessing"
            });
            // Clearing the zip code through the setter also hides Next again.
            ZipCode = string.Empty;
        }
        private void Next()
        {
            var fpRegistrationProcessingViewModel = App.Current.Services.GetService<FingerprintRegistrationProcessingViewModel>();
            // Only the zip code is handed over here; the scans follow later in
            // RegisterFingerprint.
            fpRegistrationProcessingViewModel.ZipCode = zipcode;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(FingerprintRegistrationControl),
                Notification = "StoredValueManage"
            });
        }
        private void Back()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()

            {
                UserControlType = typeof(FingerprintRegistrationZipcodeControl),
                Notification = "StoredValueManage"
            });
        }
        private void Cancel()
        {
            // The new-account flag on the user-input view model decides where cancel leads: an
            // existing account clears the zip code and transaction, returns to the account screen
            // and completes the fingerprint activity; a new registration just closes the dialog
            // and leaves both values as they are.
            if (App.Current.Services.GetService<StoredValueManageUserInputViewModel>().isNewAccountRegister == false)
            {
                ZipCode = string.Empty;
                InfoTransaction = null;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(UserAccountControl),
                    DialogTimeout = new DialogTimeoutMessage()
                    {
                        Timeout = 10000
                    },
                    Notification = "StoredValueManage"
                });
                sessionService.Complete(fingerprintActivity);
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = null,
                    Notification = "CloseDialog"
                });
            }
        }
    }
}
