/*
 * Shows the phone validation failure text and, when the dialog times out, returns to the screen
 * held in ReturnType. The submitting view model sets PhoneNumber and ReturnType before it sends
 * the dialog message that shows this view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class ReceiptSMSValidationFailedViewModel : ObservableObject
    {
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public Type ReturnType { get; set; }
        private ILanguageService languageService;
        private string _phoneNumber;
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                OnPropertyChanged("PhoneNumber");
            }
        }
        private string _phoneFailedText;
        public string PhoneFailedText
        {
            get { return _phoneFailedText; }
            set
            {
                _phoneFailedText = value;
                OnPropertyChanged("PhoneFailedText");
            }
        }
        public ReceiptSMSValidationFailedViewModel(ILanguageService lngSvc)
        {
            languageService = lngSvc;
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }
        private void ViewLoaded()
        {
            // A null or empty number is shown as the localized NONE text rather than as a blank.
            if (string.IsNullOrEmpty(PhoneNumber))
                PhoneNumber = languageService.GetValue("NONE");

            PhoneFailedText = languageService.GetValue("PHONE_VALIDATION_FAILED");
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) =>
            {
                DialogueTimedOut(m);
            });
        }
        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            // Cleared so that a later showing depends on its caller setting ReturnType again.
            ReturnType = null;
        }
        /// <summary>
        /// Sends ReturnType as the control to show; the SMS entry screen sets it to
        /// ReceiptSMSControl before a failure.
        /// </summary>
        private void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { UserControlType = ReturnType, Notification = "ReceiptSMSControl" });
            });
        }
    }
}
