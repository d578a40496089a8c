/*
 * View model for a "restarting services" dialog. It keeps any message set before loading, or else
 * shows the localized default. While loaded, a dialog timeout sends a "ReturnToAdminMenu"
 * notification on the UI thread, and unloading ends that subscription.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Alert;
using Service.Configuration;
using Service.Language;

namespace Ui.Kiosk
{
	public class RestartingServicesViewModel : ObservableObject
	{
		private string restartingMessage;
		private ILanguageService languageService;

		public ICommand ViewLoadedCommand { get; private set; }
		public ICommand ViewUnloadedCommand { get; private set; }

		public string RestartingMessage
		{
			get { return restartingMessage; }
			set
			{
				restartingMessage = value;
				OnPropertyChanged("RestartingMessage");
			}
		}

		public RestartingServicesViewModel(ILanguageService lngSvc)
		{
			languageService = lngSvc;
			ViewLoadedCommand = new RelayCommand(ViewLoaded);
			ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
		}

		private void ViewLoaded()
		{
			// A message assigned before loading is kept. Only a null or empty message is replaced
			// with the default text.
			if (string.IsNullOrEmpty(RestartingMessage))
			{
				RestartingMessage = languageService.GetValue("RESTARTING_SERVICES");
			}
			// The same recipient must not register twice for this message type, so ViewUnloaded
			// has to run between loads.
			WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) =>
			{
				DialogueTimedOut(m);
			});
		}

		private void ViewUnloaded()
		{
			WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
		}

		private void RestartingServicesViewModel_ServicesRestarted(object sender, EventArgs e)
		{
			WeakReferenceMessenger.Default.Send<DialogWindowMessage>(new DialogWindowMessage() { UserControlType = null, Notification = "ReturnToAdminMenu" });
		}

		public void DialogueTimedOut(DialogTimeoutMessage msg)
		{
			// Dispatcher.Invoke runs the send on the UI thread and blocks the caller until it
			// finishes, so recipients handle "ReturnToAdminMenu" on the UI thread whichever thread
			// delivered the timeout.
			System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				WeakReferenceMessenger.Default.Send<DialogWindowMessage>(new DialogWindowMessage() { UserControlType = null, Notification = "ReturnToAdminMenu" });
			}));
		}
	}
}
