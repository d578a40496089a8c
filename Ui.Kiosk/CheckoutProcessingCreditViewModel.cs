/*
 * Shows a processing screen while the session's checkout activity runs a credit payment, and turns
 * the result into a dialog message. ViewLoaded subscribes to CheckoutSuccess, CheckoutFailed and
 * DialogTimeoutMessage and reads the receipt settings; ViewUnloaded removes all three
 * subscriptions. On success it shows the configured receipt control with an auto-close timeout,
 * and on failure it shows CheckoutFailureControl. A dialog timeout either completes the sale
 * offline or marks the transaction as timed out. Each handler does its work through
 * Application.Current.Dispatcher.Invoke, so view-model updates and messages run on the UI thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class CheckoutProcessingCreditViewModel: ObservableObject
    {
        private string processingText;
        private string processingDeviceText;
        private readonly ICreditHandlerService creditHandlerService;
        private readonly ISessionService sessionService;
        private readonly ILanguageService languageService;
        private readonly IConfigurationService configurationService;
        /// <summary>
        /// Captured in ViewLoaded and used by every handler and by ViewUnloaded, so ViewUnloaded
        /// must only run after a load.
        /// </summary>
        private ICheckoutActivity checkoutActivity;
        /// <summary>
        /// The success control to show, chosen in ViewLoaded from DISPLAYRECEIPTOPTIONAL.
        /// </summary>
        private Type returnType;
        /// <summary>
        /// In seconds. It is multiplied by 1000 when placed in a DialogTimeoutMessage.
        /// </summary>
        private int displayReceiptTimeout;

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public string ProcessingCreditText
        {
            get => processingText;
            set
            {
                processingText = value;
                OnPropertyChanged(nameof(ProcessingCreditText));
            }
        }

        public string ProcessingDeviceText
        {
            get => processingDeviceText;
            set
            {
                processingDeviceText = value;
                OnPropertyChanged(nameof(ProcessingDeviceText));
            }
        }

        public CheckoutProcessingCreditViewModel(
            ISessionService sessionService,
            ICreditHandlerService creditHandlerService,
            ILanguageService languageService,
            IConfigurationService configurationService)
        {
            this.sessionService = sessionService;
            this.creditHandlerService = creditHandlerService;
            this.languageService = languageService;
            this.configurationService = configurationService;

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            checkoutActivity.CheckoutFailed -= ShoppingActivity_CheckoutFailed;
            checkoutActivity.CheckoutSuccess -= ShoppingActivity_CheckoutSuccess;
        }

        private void ViewLoaded()
        {
            checkoutActivity = sessionService.GetActivity<ICheckoutActivity>(true);
            checkoutActivity.CheckoutSuccess += ShoppingActivity_CheckoutSuccess;
            checkoutActivity.CheckoutFailed += ShoppingActivity_CheckoutFailed;

            WeakReferenceMessenger.Default.Register(this, (object r, DialogTimeoutMessage m) => { DialogTimedOut(m); });

            // The setting defaults to true when unset: true picks CheckoutSuccessControl and false
            // picks CheckoutSuccessReceiptControl.
            returnType = configurationService.GetValue(SettingNames.DISPLAYRECEIPTOPTIONAL, true) ? typeof(CheckoutSuccessControl) : typeof(CheckoutSuccessReceiptControl);
            displayReceiptTimeout = configurationService.GetValue(SettingNames.DISPLAYRECEIPTTIMEOUT, 5);
            // Enforces a minimum of 5 seconds: a configured 3 becomes 5, while 10 stays 10.
            displayReceiptTimeout = displayReceiptTimeout >= 5 ? displayReceiptTimeout : 5;

            ProcessingCreditText = languageService.GetValue("PROCESSING_CREDIT_TRANSACTION");
            ProcessingDeviceText = languageService.GetValue("PROCESSING_DEVICE_TRANSACTION");
        }

        private void ShoppingActivity_CheckoutFailed(object sender, TransactionData e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(CheckoutFailureControl),
                    Notification = "CheckoutFailure"
                });
            });
        }

        private void ShoppingActivity_CheckoutSuccess(object sender, TransactionData e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The success view model is resolved from the app's services and given the
                // transaction before the dialog is requested, so the data is in place when that
                // screen appears.
                App.Current.Services.GetService<CheckoutSuccessViewModel>().Transaction = e;
                // The timeout is sent in milliseconds: the default 5 seconds becomes 5000.
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = returnType,
                    DialogTimeout = new DialogTimeoutMessage() { Timeout = displayReceiptTimeout * 1000 },
                    Notification = "CheckoutSuccess"
                });
            });
        }

        /// <summary>
        /// Runs for any DialogTimeoutMessage received while this view is loaded.
        /// </summary>
        private void DialogTimedOut(DialogTimeoutMessage msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The credit handler decides from the pending transaction whether the sale may
                // finish without the payment result.
                if (creditHandlerService.CanRunOffline(checkoutActivity.Transaction))
                {
                    // Offline path: the activity is marked offline and the success screen gets its
                    // transaction. Then the shopping activity is completed, followed by the
                    // checkout activity, and finally the same success message as a normal success
                    // is sent.
                    checkoutActivity.SetOffline();
                    App.Current.Services.GetService<CheckoutSuccessViewModel>().Transaction = checkoutActivity.Transaction;
                    sessionService.Complete(sessionService.GetActivity<IShoppingActivity>(false), null);
                    sessionService.Complete(checkoutActivity, null);
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = returnType,
                        DialogTimeout = new DialogTimeoutMessage() { Timeout = displayReceiptTimeout * 1000 },
                        Notification = "CheckoutSuccess"
                    });
                }
                else
                {
                    // Otherwise the transaction is flagged as timed out and the failure dialog is
                    // shown.
                    checkoutActivity.SetTransactionTimedOut();
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(CheckoutFailureControl),
                        Notification = "CheckoutFailure"
                    });
                }
            });
        }
    }
}
