/*
 * Backs a confirmation dialog warning that configuration changes were not saved. A caller sets
 * NextMenu to the menu control type to move on to. OK sends an administrative menu message
 * carrying that type so navigation continues. Cancel sends a dialog message with no control type,
 * and unloading clears NextMenu.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Language;
using System;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class AdminChangesNotSavedViewModel : ObservableObject
    {
        public ICommand OKCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        /// <summary>
        /// The menu control type OK navigates to. Because unload clears it, it has to be set again
        /// each time the dialog is shown.
        /// </summary>
        public Type NextMenu { get; set; }

        private string _configNotSavedText;
        public string ConfigNotSavedText
        {
            get { return _configNotSavedText; }
            set { _configNotSavedText = value; OnPropertyChanged(nameof(ConfigNotSavedText)); }
        }

        private string _okText;
        public string OKText
        {
            get { return _okText; }
            set { _okText = value; OnPropertyChanged(nameof(OKText)); }
        }

        private string _cancelText;
        public string CancelText
        {
            get { return _cancelText; }
            set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); }
        }

        private ILanguageService languageService;

        public AdminChangesNotSavedViewModel(ILanguageService lngSvc)
        {
            languageService = lngSvc;

            OKCommand = new RelayCommand(OK);
            CancelCommand = new RelayCommand(Cancel);

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewLoaded()
        {
            ConfigNotSavedText = languageService.GetValue("CONFIGURATION_CHANGES_NOT_SAVED");

            OKText = languageService.GetValue("OK");
            CancelText = languageService.GetValue("CANCEL");
        }

        private void ViewUnloaded()
        {
            // Clearing it keeps a later display of the dialog from reusing an old target.
            NextMenu = null;
        }

        private void OK()
        {
            // If NextMenu was not set, the message carries a null control type.
            WeakReferenceMessenger.Default.Send(new AdministrativeMenuMessage()
            {
                UserControlType = NextMenu,
                Notification = "NextMenu"
            });
        }

        private void Cancel()
        {
            // A null control type with the "Cancel" notification dismisses the dialog without
            // navigating.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = null,
                Notification = "Cancel"
            });
        }
    }
}
