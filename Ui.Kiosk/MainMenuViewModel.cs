/*
 * Builds the kiosk main menu's header, welcome and orientation-specific content, and resizes the
 * header and welcome rows when other code sends visibility messages. The view's load and unload
 * commands subscribe and unsubscribe this object from the default weak-reference messenger. While
 * subscribed, each message sets a star-sized row height from the current work-area shape. On load,
 * a demo-mode label is shown when the credit handler's client is a Demo.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.CreditHandler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui.Kiosk
{
	public class MainMenuViewModel : ObservableObject
	{
		private UserControl _headerContent;
		private UserControl _welcomeContent;
		private UserControl currentDialogView;
		private UserControl responsivePart;
		private Visibility demoModeTextVisibility;
		private GridLength headerHeight;
		private GridLength welcomeContenttHeight;
		private readonly ICreditHandlerService creditHandlerService;

		public UserControl HeaderContent
		{
			get => _headerContent;
			set
			{
				_headerContent = value;
				OnPropertyChanged(nameof(HeaderContent));
			}
		}

		public UserControl WelcomeContent
		{
			get => _welcomeContent;
			set
			{
				_welcomeContent = value;
				OnPropertyChanged(nameof(WelcomeContent));
			}
		}

		public UserControl CurrentDialogView
		{
			get => currentDialogView;
			set
			{
				// Reassigning the same control raises no change notification; the setters without
				// this check always notify.
				if (value != currentDialogView)
				{
					currentDialogView = value;
					OnPropertyChanged(nameof(CurrentDialogView));
				}
			}
		}
		public UserControl ResponsivePart
		{
			get => responsivePart;
			set
			{
				if (value != responsivePart)
				{
					responsivePart = value;
					OnPropertyChanged(nameof(ResponsivePart));
				}
			}
		}
		public Visibility DemoModeTextVisibility
		{
			get => demoModeTextVisibility;
			set
			{
				demoModeTextVisibility = value;
				OnPropertyChanged(nameof(DemoModeTextVisibility));
			}
		}
		public GridLength HeaderHeight
		{
			get => headerHeight;
			set
			{
				headerHeight = value;
				OnPropertyChanged(nameof(HeaderHeight));
			}
		}

		public GridLength WelcomeContenttHeight
		{
			get => welcomeContenttHeight;
			set
			{
				welcomeContenttHeight = value;
				OnPropertyChanged(nameof(WelcomeContenttHeight));
			}
		}

		private UserControl CurrentMainMenu { get; set; }

		public MainMenuViewModel(ICreditHandlerService creditHandlerService)
		{
			this.creditHandlerService = creditHandlerService;
			ViewLoadedCommand = new RelayCommand(Loaded);
			ViewUnloadedCommand = new RelayCommand(Unloaded);

			HeaderContent = new HeaderControl();
			WelcomeContent = new WelcomeMessageControl();

			// A square work area counts as portrait, since only a strictly wider area selects the
			// landscape control; the choice is made once, at construction.
			if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
				ResponsivePart = new LandscapeControl();
			else
				ResponsivePart = new PotraitControl();

			DemoModeTextVisibility = Visibility.Hidden;
		}

		public ICommand ViewLoadedCommand { get; private set; }
		public ICommand ViewUnloadedCommand { get; private set; }

		/// <summary>
		/// Unloaded must run before Loaded runs again, because the messenger rejects a second
		/// registration of the same recipient for the same message type.
		/// </summary>
		private void Loaded()
		{
			WeakReferenceMessenger.Default.Register<HeaderVisible>(this, (r, m) =>
			{
				HeaderVisible(m);
			});

			WeakReferenceMessenger.Default.Register<WelcomeTextVisible>(this, (r, m) =>
			{
				WelcomeTextVisible(m);
			});

			// This only turns the label on; the Hidden set in the constructor is the only other
			// value.
			if (creditHandlerService.Client is Service.CreditHandler.Demo)
				DemoModeTextVisibility = Visibility.Visible;
		}

		private void Unloaded()
		{
			WeakReferenceMessenger.Default.Unregister<HeaderVisible>(this);
			WeakReferenceMessenger.Default.Unregister<WelcomeTextVisible>(this);
		}

		/// <summary>
		/// Example: on a 1920×1080 work area a visible message gives 1.5*, portrait gives 0.9*, and
		/// a hidden message collapses the row to 0*.
		/// </summary>
		private void WelcomeTextVisible(WelcomeTextVisible m)
		{
			if (m.Visible)
			{
				if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
					WelcomeContenttHeight = new GridLength(1.5, GridUnitType.Star);
				else
					WelcomeContenttHeight = new GridLength(0.9, GridUnitType.Star);
			}
			else
				WelcomeContenttHeight = new GridLength(0, GridUnitType.Star);
		}
		/// <summary>
		/// Same pattern as the welcome row: 2.2* landscape, 1.2* portrait, 0* when hidden.
		/// </summary>
		private void HeaderVisible(HeaderVisible m)
		{
			if (m.Visible)
			{
				if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
					HeaderHeight = new GridLength(2.2, GridUnitType.Star);
				else
					HeaderHeight = new GridLength(1.2, GridUnitType.Star);
			}
			else
				HeaderHeight = new GridLength(0, GridUnitType.Star);
		}
	}
}
