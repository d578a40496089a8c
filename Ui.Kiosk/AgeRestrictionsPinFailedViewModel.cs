/*
 * Backs the message shown after a failed age-restriction PIN entry. Its text is resolved once, in
 * the constructor. While the view is loaded, a dialog timeout closes the age-restriction dialog by
 * sending the close notification through the messenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Language;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class AgeRestrictionsPinFailedViewModel : ObservableObject
    {
        private Service.Language.ILanguageService languageService;
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public string failedEntry;
        public string FailedEntry
        {
            get { return failedEntry; }
            set
            {
                failedEntry = value;
                OnPropertyChanged("FailedEntry");
            }
        }
        public AgeRestrictionsPinFailedViewModel(Service.Language.ILanguageService languageService)
        {
            this.languageService = languageService;

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);

            // Set only here, so a language change after construction is not reflected in this
            // text.
            FailedEntry = this.languageService.GetValue("FAILED_ENTRY");
        }
        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
        }

        private void ViewLoaded()
        {
            // The timeout registration lives only between load and unload, so a timeout raised
            // while the view is hidden is ignored.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => DialogueTimedOut(m));
        }

        public void DialogueTimedOut(DialogTimeoutMessage msg)
        {

            Application.Current.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    Notification = "CloseAgeRestrictionDialogue"
                });
            });
        }
    }
}
