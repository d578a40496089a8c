/*
 * Shows a confirmation after an SMS receipt is sent, or after an automatic receipt when
 * isAutoMessage is set, and decides where to go when the dialog's timeout message arrives. Callers
 * set isAutoMessage, transaction and ReturnType before the view loads. ViewUnloaded clears
 * ReturnType and isAutoMessage, so the next showing defaults to the plain sent text unless a
 * caller sets them again.
 */
using Common;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using System;
using System.ComponentModel.DataAnnotations;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class ReceiptSMSSentSuccessfullyViewModel : ObservableObject
    {
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        private string _smsSentText;
        private Type returnType;
        private ILanguageService languageService;
        private ISessionService sessionService;
        /// <summary>
        /// When true, ViewLoaded reads transaction.StoredValueInfo.PhoneNumber, so transaction must
        /// be set before loading.
        /// </summary>
        public bool isAutoMessage = false;
        public TransactionData transaction;
        public string SMSSentText
        {
            get { return _smsSentText; }
            set
            {
                _smsSentText = value;
                OnPropertyChanged("SMSSentText");
            }
        }
        public Type ReturnType
        {
            get { return returnType; }
            set
            {
                returnType = value;
                OnPropertyChanged("ReturnType");
            }
        }
        public ReceiptSMSSentSuccessfullyViewModel(ILanguageService lngSvc,ISessionService sessionService)
        {
            languageService = lngSvc;
            this.sessionService = sessionService;
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewLoaded()
        {
            // AUTO_RECEIPT is used as a format template, with the stored phone number as its one
            // argument.
            if (isAutoMessage)
                SMSSentText = string.Format(languageService.GetValue("AUTO_RECEIPT"), transaction.StoredValueInfo.PhoneNumber);
            else
                SMSSentText = languageService.GetValue("SMS_SENT_SUCCESSFULLY");
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) =>
            {
                DialogueTimedOut(m);
            });
        }

        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            ReturnType = null;
            isAutoMessage = false;
        }
        /// <summary>
        /// Runs through the dispatcher so the screen change happens on the UI thread. When the
        /// return type is UserAccountControl, stored value info is refreshed through the session
        /// activity and no message is sent. Any other return type, including null, sends ReturnHome
        /// with no control type.
        /// </summary>
        public void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (returnType == typeof(UserAccountControl))
                {
                    sessionService.GetActivity<IStoredValueActivity>(true).GetInfo(true);
                    return;
                }
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { UserControlType = null, Notification = "ReturnHome" });
            });
        }
    }
}
