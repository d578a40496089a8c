/*
 * Backs the help dialog that shows operator and contact details and an OK button. On load it
 * subscribes to the dialog timeout message and fills its text from the language service, choosing
 * company or general keys by CompanyInfo; on unload it drops that subscription. OK and a timeout
 * both close the dialog the same way, by sending a CloseDialog message.
 */
using DataModel;
using Common;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Device;
using Service.Language;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ui.Kiosk
{
    public class HelpViewModel : ObservableObject
    {
        // Commands
        public ICommand OKCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; set; }
        public ICommand ViewUnloadedCommand { get; set; }

        // Text
        private string _operatorTitleText;
        public string OperatorTitleText
        {
            get { return _operatorTitleText; }
            set { _operatorTitleText = value; OnPropertyChanged(nameof(OperatorTitleText)); }
        }
        private string _operatorText;
        public string OperatorText
        {
            get { return _operatorText; }
            set { _operatorText = value; OnPropertyChanged(nameof(OperatorText)); }
        }
        private string _contactTitleText;
        public string ContactTitleText
        {
            get { return _contactTitleText; }
            set { _contactTitleText = value; OnPropertyChanged(nameof(ContactTitleText)); }
        }
        private string _contactText;
        public string ContactText
        {
            get { return _contactText; }
            set { _contactText = value; OnPropertyChanged(nameof(ContactText)); }
        }
        private string _okText;
        public string OKText
        {
            get { return _okText; }
            set { _okText = value; OnPropertyChanged(nameof(OKText)); }
        }

        // Services
        ILanguageService languageService;
        /// <summary>
        /// Read only in ViewLoaded, so a caller must set it before the dialog view loads; this
        /// class does not reset it, so the last value set carries over to later loads of the same
        /// instance.
        /// </summary>
        public bool CompanyInfo = false;

        public HelpViewModel(ILanguageService languageService)
        {
            this.languageService = languageService;
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            // Unregistering on unload stops timeout messages from reaching this view model after
            // the help view is gone.
            ViewUnloadedCommand = new RelayCommand(() => WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this));
            OKCommand = new RelayCommand(OK);
        }

        private void ViewLoaded()
        {
            // A timeout is handled exactly like pressing OK.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => OK());
            // Text
            if (CompanyInfo)
            {
                OperatorText = languageService.GetValue("COMPANY_OPERATED_BY");
                ContactText = languageService.GetValue("COMPANY_CONTACT_INFO");
            }
            else
            {
                OperatorText = languageService.GetValue("OPERATED_BY");
                ContactText = languageService.GetValue("CONTACT_INFO");
            }
           
            ContactTitleText = languageService.GetValue("CONTACT_INFO_LABEL");
            OperatorTitleText = languageService.GetValue("OPERATED_BY_LABEL");
            OKText = languageService.GetValue("OK");
        }

        private void OK()
        {
            // UserControlType is null because nothing new is shown; the CloseDialog notification
            // alone carries the close request.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = null,
                Notification = "CloseDialog"
            });
        }
    }
}
