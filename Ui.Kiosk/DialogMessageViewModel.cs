/*
 * Backs the generic message dialog. Callers set DialogMessage, ReturnType and DialogTimeout before
 * the dialog is shown; when the view loads, each of the eight text properties receives either that
 * message or its own translated default. A DialogTimeoutMessage received while loaded sends a
 * DialogWindowMessage back to ReturnType, and unloading clears the caller-set state and the
 * registration so the next caller starts fresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Windows;
using System.Windows.Input;
using Service.Language;

namespace Ui.Kiosk
{
    public class DialogMessageViewModel : ObservableObject
    {
        private readonly ILanguageService languageService;
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand ExitButton { get; private set; }
        /// <summary>
        /// The control type to show when the dialog times out; set by the caller before showing and
        /// cleared to null in ViewUnloaded.
        /// </summary>
        public Type ReturnType { get; set; }
        private string dialogMessage;
        /// <summary>
        /// Forwarded as-is in the message DialogueTimedOut sends, so the screen returned to can
        /// receive its own timeout settings.
        /// </summary>
        public DialogTimeoutMessage DialogTimeout { get; set; }

        public string DialogMessage
        {
            get => dialogMessage;
            set
            {
                dialogMessage = value;
                OnPropertyChanged(nameof(DialogMessage));
            }
        }

        private string _invalidBarcodeText;
        private string _fingerprintScanInvalidText;
        private string _fingerprintRegistrationFailureText;
        private string _fingerprintRegisterSuccessText;
        private string _fingerprintUnlinkedText;
        private string _noCollectionsPostedText;
        private string _processingText;
        private string _temperatureLockoutErrorText;

        public string InvalidBarcodeText
        {
            get => _invalidBarcodeText;
            set { _invalidBarcodeText = value; OnPropertyChanged(nameof(InvalidBarcodeText)); }
        }

        public string FingerprintScanInvalidText
        {
            get => _fingerprintScanInvalidText;
            set { _fingerprintScanInvalidText = value; OnPropertyChanged(nameof(FingerprintScanInvalidText)); }
        }

        public string FingerprintRegistrationFailureText
        {
            get => _fingerprintRegistrationFailureText;
            set { _fingerprintRegistrationFailureText = value; OnPropertyChanged(nameof(FingerprintRegistrationFailureText)); }
        }

        public string FingerprintRegisterSuccessText
        {
            get => _fingerprintRegisterSuccessText;
            set { _fingerprintRegisterSuccessText = value; OnPropertyChanged(nameof(FingerprintRegisterSuccessText)); }
        }

        public string FingerprintUnlinkedText
        {
            get => _fingerprintUnlinkedText;
            set { _fingerprintUnlinkedText = value; OnPropertyChanged(nameof(FingerprintUnlinkedText)); }
        }

        public string NoCollectionsPostedText
        {
            get => _noCollectionsPostedText;
            set { _noCollectionsPostedText = value; OnPropertyChanged(nameof(NoCollectionsPostedText)); }
        }

        public string ProcessingText
        {
            get => _processingText;
            set { _processingText = value; OnPropertyChanged(nameof(ProcessingText)); }
        }

        public string TemperatureLockoutErrorText
        {
            get => _temperatureLockoutErrorText;
            set { _temperatureLockoutErrorText = value; OnPropertyChanged(nameof(TemperatureLockoutErrorText)); }
        }

        public DialogMessageViewModel(ILanguageService lngSvc)
        {
            languageService = lngSvc;
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            isF4PartOn = true;
        }

        private bool isF4PartOn;

        private void ViewLoaded()
        {
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) =>
            {
                DialogueTimedOut(m);
            });

            // Each text uses DialogMessage when it is non-empty and otherwise its own translation
            // key: with DialogMessage null, InvalidBarcodeText gets INVALID_BARCODE_MESSAGE and
            // ProcessingText gets PROCESSING, but with a caller message set, all eight properties
            // show that same message.
            InvalidBarcodeText               = String.IsNullOrEmpty(DialogMessage) ? languageService.GetValue("INVALID_BARCODE_MESSAGE")     : DialogMessage;
            FingerprintScanInvalidText       = String.IsNullOrEmpty(DialogMessage) ? languageService.GetValue("FINGERPRINT_SCAN_INVALID")       : DialogMessage;
            FingerprintRegisterSuccessText   = String.IsNullOrEmpty(DialogMessage) ? languageService.GetValue("FINGERPRINT_REGISTER_SUCCESS")     : DialogMessage;
            FingerprintUnlinkedText          = String.IsNullOrEmpty(DialogMessage) ? languageService.GetValue("FINGERPRINT_UNLINKED_SUCCESS")    : DialogMessage;
            FingerprintRegistrationFailureText = String.IsNullOrEmpty(DialogMessage) ? languageService.GetValue("FINGERPRINT_REGISTER_FAILURE")   : DialogMessage;
            NoCollectionsPostedText     = String.IsNullOrEmpty(DialogMessage) ? languageService.GetValue("NO_COLLECTIONS_POSTED")           : DialogMessage;
            ProcessingText              = String.IsNullOrEmpty(DialogMessage) ? languageService.GetValue("PROCESSING")                      : DialogMessage;
            TemperatureLockoutErrorText = String.IsNullOrEmpty(DialogMessage) ? languageService.GetValue("TEMPERATURE_LOCKOUT_ERROR")        : DialogMessage;
        }

        private void ViewUnloaded()
        {
            // Clearing the caller-set state here means a later dialog with no DialogMessage falls
            // back to the translated defaults rather than repeating this one's message.
            ReturnType = null;
            DialogTimeout = null;
            DialogMessage = null;
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
        }

        /// <summary>
        /// Public, so it can also be called directly; the same path runs when a
        /// DialogTimeoutMessage arrives while the view is loaded.
        /// </summary>
        public void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Unregistering before sending ensures that later timeout messages for this dialog
                // do not trigger a second return.
                WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
                // Uses the ReturnType and DialogTimeout values present when the dispatcher runs
                // this, which are null if ViewUnloaded has already cleared them.
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = ReturnType,
                    DialogTimeout = DialogTimeout,
                    Notification = "ReturnToAdminMenu"
                });
            });
        }

    }
}
