/*
 * Drives the screen that asks the customer to present a card to reload stored value by a chosen
 * amount. Before the view loads, a caller sets the amount through SetAmount and the transaction
 * through InfoTransaction. ViewLoaded then takes the reload activity from the session, hands it
 * both values and subscribes to its swipe and card-read-error events; ViewUnloaded removes those
 * handlers. The handlers run their work on the UI dispatcher and send dialog messages that switch
 * to the processing control or to an error message. Cancel completes the activity and closes the
 * dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Windows;
using System.Windows.Input;
using Ui.Kiosk;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Session;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Ui.Kiosk;

internal class AddCreditPresentCardViewModel : ObservableObject
{
    public ICommand ViewLoadedCommand { get; private set; }
    public ICommand ViewUnloadedCommand { get; private set; }
    public ICommand CancelCommand { get; set; }

    private string addCreditSwipeCardText;
    public string AddCreditSwipeCardText
    {
        get { return addCreditSwipeCardText; }
        set
        {
            addCreditSwipeCardText = value;
            OnPropertyChanged(nameof(AddCreditSwipeCardText));
        }
    }
    private string _creditSwipeAmountText;
    public string CreditSwipeAmountText
    {
        get { return _creditSwipeAmountText; }
        set { _creditSwipeAmountText = value; OnPropertyChanged(nameof(CreditSwipeAmountText)); }
    }

    private string _cancelText;
    public string CancelText
    {
        get { return _cancelText; }
        set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); }
    }

    /// <summary>
    /// Set through SetAmount before the view loads, because ViewLoaded formats it and passes it to
    /// the reload activity.
    /// </summary>
    private decimal amount;
    public void SetAmount(decimal amount)
    {
        this.amount = amount;
    }

    private string storedValueName;

    private ISessionService sessionService;
    private ICreditHandlerService creditHandlerService;
    /// <summary>
    /// Stays null until ViewLoaded runs, so ViewUnloaded expects a load to have come first, and
    /// Cancel hands over whatever is held at that point.
    /// </summary>
    private IStoredValueCreditReloadActivity storedValueCreditReloadActivity;
    private ILanguageService languageService;
    private IConfigurationService kioskConfiguration;

    /// <summary>
    /// Set by AddCreditViewModel.AddCredit before the control is shown, then passed to the activity
    /// on load.
    /// </summary>
    public TransactionData InfoTransaction { get; set; }

    public AddCreditPresentCardViewModel(ISessionService sessionService, ICreditHandlerService creditHandlerService,
        IConfigurationService kioskConfiguration, ILanguageService lngSvc)
    {
        this.creditHandlerService = creditHandlerService;
        this.sessionService = sessionService;
        this.kioskConfiguration = kioskConfiguration;
        languageService = lngSvc;

        ViewLoadedCommand = new RelayCommand(ViewLoaded);
        ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        CancelCommand = new RelayCommand<object>(Cancel);
    }

    private void ViewUnloaded()
    {
        // Detaching the handlers stops a later swipe or read error from driving this view model
        // after its view is gone.
        storedValueCreditReloadActivity.ValidMsrSwipe -= StoredValueCreditReloadActivity_ValidMsrSwipe;
        storedValueCreditReloadActivity.CardReadError -= StoredValueCreditReloadActivity_CardReadError;
    }

    private void ViewLoaded()
    {
        storedValueName = creditHandlerService.GetStoredValueName();

        // The "c" format uses the current culture's currency, so 25 becomes "$25.00" under en-US.
        CreditSwipeAmountText = amount.ToString("c");
        // The localised template takes {0} as the formatted amount and {1} as the stored value
        // name.
        AddCreditSwipeCardText = string.Format(languageService.GetValue("ADD_CREDIT_SWIPE_CARD"), CreditSwipeAmountText, storedValueName);

        storedValueCreditReloadActivity = sessionService.GetActivity<IStoredValueCreditReloadActivity>(true);
        // The transaction and the amount are handed over before the handlers are attached.
        storedValueCreditReloadActivity.SetInfoTransaction(InfoTransaction);
        storedValueCreditReloadActivity.SetReloadAmount(amount);
        storedValueCreditReloadActivity.ValidMsrSwipe += StoredValueCreditReloadActivity_ValidMsrSwipe;
        storedValueCreditReloadActivity.CardReadError += StoredValueCreditReloadActivity_CardReadError;

        CancelText = languageService.GetValue("CANCEL");
    }

    private void StoredValueCreditReloadActivity_CardReadError(object sender, CardReadErrorTypes e)
    {
        // Invoke runs the dialog work on the UI thread and blocks the raising thread until it
        // finishes.
        Application.Current.Dispatcher.Invoke(() =>
        {
            var viewModel = App.Current.Services.GetService<DialogMessageViewModel>();
            // The error enum name serves as the language key, and fixed text is used when the
            // lookup returns null.
            viewModel.DialogMessage = languageService.GetValue(e.ToString()) ?? "Unknown Card Read Error";
            // ReturnType names this control as the one the message dialog goes back to.
            viewModel.ReturnType = typeof(AddCreditPresentCardControl);

            // Shows the message control, which closes on a 3000 ms timeout named "Processing".
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(DialogMessageControl),
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Name = "Processing",
                    Timeout = 3000
                },
                Notification = "Processing"
            });
        });
    }

    private void StoredValueCreditReloadActivity_ValidMsrSwipe(object sender, EventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // A device-driven client shows the processing control with no timeout; otherwise the
            // configured limit applies.
            if (creditHandlerService.Client.DeviceDriven())
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(AddCreditProcessingControl),
                    Notification = "AddCreditProcessingDevice"
                });
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(AddCreditProcessingControl),
                    DialogTimeout = new DialogTimeoutMessage()
                    {
                        Name = "AddCreditProcessing",
                        Timeout = kioskConfiguration.GetValue(SettingNames.CREDITHANDLER_TRANSACTIONTIMEOUTSECONDS, 10) * 1000
                    },
                    Notification = "AddCreditProcessing"
                });
            }
        });
    }

    private void Cancel(object obj)
    {
        // Completes the activity with a null result before the dialog is closed.
        sessionService.Complete(storedValueCreditReloadActivity, null);
        WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
        {
            UserControlType = null,
            Notification = "CloseDialog"
        });
    }
}
