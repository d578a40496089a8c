/*
 * Runs a stored-value fingerprint registration or unregistration while showing a processing
 * message, then reports the outcome as a dialog. Callers set Register and, for registration,
 * Enrollment and ZipCode before the view loads; ViewLoaded subscribes to the activity's success
 * and failure events and only then starts the operation. Both outcomes, and any dialog timeout,
 * are handled on the UI thread by sending DialogWindowMessages. On failure, and on a successful
 * registration, the handler also sets up the shared DialogMessageViewModel to return to
 * UserAccountControl.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Session;
using System.Collections.Generic;
using Service.Device;
using Microsoft.Extensions.DependencyInjection;
using System;
using Service.CreditHandler;
using System.Windows;
using System.Windows.Input;
using Service.Language;

namespace Ui.Kiosk
{
    public class FingerprintRegistrationProcessingViewModel : ObservableObject
    {
        private string _processingFPText;
        private readonly ISessionService sessionService;

        /// <summary>
        /// Fetched again in each ViewLoaded; ViewUnloaded uses it to unsubscribe, so it must follow
        /// a ViewLoaded.
        /// </summary>
        private IStoredValueFingerprintRegistrationActivity svfr;
        private ILanguageService languageService;
        private IDeviceService deviceService;
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        /// <summary>
        /// Passed to RegisterFingerprint only when Register is true; otherwise unregistration runs
        /// and Enrollment and ZipCode are not used.
        /// </summary>
        public List<FingerprintData> Enrollment { get; set; }
        public string ZipCode { get; set; }
        public bool Register { get; set; }
        public string ProcessingFPText { get => _processingFPText;
            set 
            { 
                _processingFPText = value;
                OnPropertyChanged(nameof(ProcessingFPText));
            }
        }

        public FingerprintRegistrationProcessingViewModel(ISessionService sessionService, ILanguageService lngSvc, IDeviceService deviceService)
        {
            this.sessionService = sessionService;
            this.languageService = lngSvc;
            this.deviceService = deviceService;
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            Enrollment = new List<FingerprintData>();
        }

        private void ViewUnloaded()
        {
            svfr.FingerprintRegistrationSuccess -= Svfr_FingerprintRegistrationSuccess;
            svfr.FingerprintRegistrationFailure -= Svfr_FingerprintRegistrationFailure;
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
        }

        private void ViewLoaded()
        {
            svfr = sessionService.GetActivity<IStoredValueFingerprintRegistrationActivity>(true);

            // Subscribing before starting the operation means an outcome raised during the call
            // below is still handled.
            svfr.FingerprintRegistrationSuccess += Svfr_FingerprintRegistrationSuccess;
            svfr.FingerprintRegistrationFailure += Svfr_FingerprintRegistrationFailure;

            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) =>
            {
                DialogueTimedOut(m);
            });

            if (Register)
            {
                svfr.RegisterFingerprint(Enrollment, ZipCode);
            }
            else
            {
                svfr.UnregisterFingerprint();
            }

            // The processing text is set after the operation has been started, so it appears only
            // once that call has returned.
            ProcessingFPText = languageService.GetValue("PROCESSING_REGISTER_FINGERPRINT");
        }

        private void Svfr_FingerprintRegistrationFailure(object sender, string e)
        {
            // Activity events may come from another thread, so the dialog work is dispatched to
            // the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dialogueMsg = App.Current.Services.GetService<DialogMessageViewModel>();
                // The dialog view model is configured to return to the account screen, with a
                // 10000 ms timeout that DialogMessageViewModel forwards when it times out.
                dialogueMsg.ReturnType = typeof(UserAccountControl);
                dialogueMsg.DialogTimeout = new DialogTimeoutMessage()
                {
                    Timeout = 10000
                };
                // An empty or null reason from the activity is replaced by the translated
                // FINGERPRINT_REGISTER_FAILURE text.
                dialogueMsg.DialogMessage = String.IsNullOrEmpty(e) ? languageService.GetValue("FINGERPRINT_REGISTER_FAILURE") : e;

                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(FingerprintRegistrationFailureControl),
                    DialogTimeout = new DialogTimeoutMessage()
                    {
                        Timeout = 5000
                    },
                    Notification = "FingerprintRegFailure"
                });
            });
        }

        private void Svfr_FingerprintRegistrationSuccess(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {

                if (Register)
                {
                    // The cast requires the sender to be the concrete
                    // StoredValueFingerprintRegistrationActivity, since infoTransaction is read
                    // from that class and not from the interface.
                    var txnInfo = ((StoredValueFingerprintRegistrationActivity)sender).infoTransaction;

                    var dialogueMsg = App.Current.Services.GetService<DialogMessageViewModel>();
                    dialogueMsg.ReturnType = typeof(UserAccountControl);
                    dialogueMsg.DialogTimeout = new DialogTimeoutMessage()
                    {
                        Timeout = 10000
                    };

                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { 
                         UserControlType = typeof(FingerprintRegistrationSuccessControl),
                         DialogTimeout = new DialogTimeoutMessage()
                         {
                             Timeout = 3000
                         },
                         Notification = "FingerprintRegSuccess"
                    });

                    var barcodeScanner = deviceService.GetDevice<IBarcodeScanner>();
                    // After the success dialog is sent, the transaction's Token is passed to the
                    // barcode scanner device's ScanBarcode.
                    barcodeScanner.ScanBarcode(txnInfo.Token);
                }
                else
                {
                    // After an unregistration, the stored-value activity is completed with a null
                    // result, and ExitSVManageAccount tells the receiver to leave account
                    // management.
                    var svaccount = sessionService.GetActivity<IStoredValueActivity>(true);
                    
                    sessionService.Complete(svaccount, null);

                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { 
                         UserControlType = typeof(FingerprintUnregisterSuccessControl),
                         DialogTimeout = new DialogTimeoutMessage()
                         {
                             Timeout = 3000
                         },
                         Notification = "ExitSVManageAccount"
                    });
                }
            });
        }

        private void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A timeout returns to the account screen with a ManageAccount notification and a
                // new 10000 ms timeout.
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { 
                    UserControlType = typeof(UserAccountControl), 
                    DialogTimeout = new DialogTimeoutMessage() {
                        Timeout = 10000
                    },
                    Notification = "ManageAccount"
                });
            });
        }
    }
}
