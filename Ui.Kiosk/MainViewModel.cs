/*
 * Drives the kiosk's main window: it decides which full-screen view, which dialog overlay and
 * which background image are shown, and whether the window stays topmost. Device events (barcode,
 * bill validator, fingerprint), session-service events and messenger messages all funnel into
 * SwitchView for the main area and SwitchDialog for the overlay, marshalled onto the UI thread
 * through the dispatcher. Two System.Timers timers share the class state: one counts down to the
 * screen saver, the other ticks once a second to expire the current dialog. Loaded must run before
 * any event arrives, because it subscribes the handlers, applies the theme that creates the main
 * menu, and sets the first view; Unloaded undoes the subscriptions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Device;
using Service.Fingerprint;
using Service.Language;
using Service.Session;
using Service.ShoppingCart;
using Service.UcbMonitor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ui.Kiosk
{
	/// <summary>
	/// View model bound by the main window; it is built through dependency injection, and its views
	/// are created by type with Activator, so every view type it switches to needs a public
	/// parameterless constructor.
	/// </summary>
	public class MainViewModel : ObservableObject
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		private readonly ISessionService sessionService;
		private readonly IDeviceService deviceService;
		private readonly ICreditHandlerService creditHandlerService;
		private readonly IShoppingCartService shoppingCartService;
		private readonly IUcbMonitorService ucbMonitorService;
		private readonly ILanguageService languageService;
		private readonly IConfigurationService configurationService;
		private readonly IEquipmentRepository equipmentRepository;
		private IBarcodeScanner barcodeScanner;
		private IBillValidator billValidator;
		private IFingerprintScanner fingerprintScanner;
		private UserControl _currentContent;
		private UserControl currentView;
		private UserControl currentDialogView;
		private UserControl manualDeviceEntryContent;
		private UserControl debugStatusContent;
		private UserControl _menuControl;
		/// <summary>
		/// The topmost state actually applied to the window; menus force it off and restore it from
		/// setWindowTopmost when they close.
		/// </summary>
		private bool windowTopmost = false;
		/// <summary>
		/// The topmost preference chosen with TopmostCommand, kept apart from windowTopmost so that
		/// it survives a menu switching topmost off.
		/// </summary>
		private bool setWindowTopmost = false;
		private ImageSource imageSourceMainWindow;
		private GridLength f4PartHeight;
		private Timer screenSaverTimer;
		/// <summary>
		/// True while the screen saver view is showing; key presses are not reported as activity in
		/// that state, and the next touch leaves the saver.
		/// </summary>
		private bool screenSaverEnabled;
		private Timer dialogTimer;
		/// <summary>
		/// Length in ms of the dialog currently timed, after the 2000 ms minimum has been applied.
		/// </summary>
		private int dialogTimeout;
		/// <summary>
		/// Remaining ms of the current dialog, lowered by 1000 on each dialog timer tick.
		/// </summary>
		private int currentDialogTimeout;
		private int transactionTimeoutSeconds;
		/// <summary>
		/// Whether the lower manual-entry panel is expanded; kept in step with F4PartHeight by
		/// MakeF4PartVisible.
		/// </summary>
		private bool isF4PartOn;

		public ICommand PreviewMouseDownCommand { get; private set; }
		public ICommand PreviewKeyDownCommand { get; private set; }
		public ICommand ViewLoadedCommand { get; private set; }
		public ICommand ViewUnloadedCommand { get; private set; }
		public ICommand ExitCommand { get; private set; }
		public ICommand OpMenuCommand { get; private set; }
		public ICommand TopmostCommand { get; private set; }
		public ICommand OutOfServiceCommand { get; private set; }
		public ICommand ResetCommand { get; private set; }
		public ICommand StartScreenSaverCommand { get; private set; }
		public ICommand ManualBarcodeTestCommand { get; private set; }

		public UserControl CurrentContent
		{
			get => _currentContent;
			set
			{
				// Reference comparison: assigning the same control again raises no change
				// notification.
				if (value != _currentContent)
				{
					_currentContent = value;
					OnPropertyChanged(nameof(CurrentContent));
				}
			}
		}

		public UserControl CurrentView
		{
			get => currentView;
			set
			{
				if (value != currentView)
				{
					currentView = value;
					OnPropertyChanged(nameof(CurrentView));
				}
			}
		}

		public UserControl CurrentDialogView
		{
			get => currentDialogView;
			set
			{
				if (value != currentDialogView)
				{
					currentDialogView = value;
					OnPropertyChanged(nameof(CurrentDialogView));
				}
			}
		}

		public UserControl ManualDeviceEntryContent
		{
			get => manualDeviceEntryContent;
			set
			{
				// Unlike the view properties above, this setter raises a notification even when
				// the value is unchanged.
				manualDeviceEntryContent = value;
				OnPropertyChanged(nameof(ManualDeviceEntryContent));
			}
		}

		public UserControl DebugStatusContent
		{
			get => debugStatusContent;
			set
			{
				debugStatusContent = value;
				OnPropertyChanged(nameof(DebugStatusContent));
			}
		}

		public UserControl MenuControl
		{
			get => _menuControl;
			set
			{
				_menuControl = value;
				OnPropertyChanged(nameof(MenuControl));
			}
		}

		public bool WindowTopmost
		{
			get => windowTopmost;
			set
			{
				windowTopmost = value;
				OnPropertyChanged(nameof(WindowTopmost));
			}
		}

		public bool SetWindowTopmost
		{
			get => setWindowTopmost;
			set
			{
				setWindowTopmost = value;
				OnPropertyChanged(nameof(SetWindowTopmost));
			}
		}

		public ImageSource ImageSourceMainWindow
		{
			get => imageSourceMainWindow;
			set
			{
				imageSourceMainWindow = value;
				OnPropertyChanged(nameof(ImageSourceMainWindow));
			}
		}

		public GridLength F4PartHeight
		{
			get => f4PartHeight;
			set
			{
				f4PartHeight = value;
				OnPropertyChanged(nameof(F4PartHeight));
			}
		}

		/// <summary>
		/// Main menu instance created by ApplyTheme; views return to its type when menus close or
		/// the screen saver ends.
		/// </summary>
		private UserControl CurrentMainMenu { get; set; }

		/// <summary>
		/// View to restore when the screen saver is left; StartScreenSaver records it.
		/// </summary>
		private UserControl PrevCurrentView { get; set; }

		/// <summary>
		/// Same collection as the application's merged dictionaries, so ApplyTheme changes
		/// resources for the whole app, not just this window.
		/// </summary>
		private Collection<ResourceDictionary> dictionaries { get; set; }

		public MainViewModel(ISessionService sessionService,
							 IDeviceService deviceService,
							 ICreditHandlerService creditHandlerService,
							 IShoppingCartService shoppingCartService,
							 IUcbMonitorService ucbMonitorService,
							 ILanguageService languageService,
							 IConfigurationService configurationService,
							 IEquipmentRepository equipmentRepository)
		{
			this.sessionService = sessionService;
			this.deviceService = deviceService;
			this.creditHandlerService = creditHandlerService;
			this.shoppingCartService = shoppingCartService;
			this.ucbMonitorService = ucbMonitorService;
			this.languageService = languageService;
			this.configurationService = configurationService;
			this.equipmentRepository = equipmentRepository;
			// Commands take no parameter; the bindings only signal that the event happened.
			PreviewMouseDownCommand = new RelayCommand(OnPreviewMouseDown);
			PreviewKeyDownCommand = new RelayCommand(OnPreviewKeyDown);
			ViewLoadedCommand = new RelayCommand(Loaded);
			ViewUnloadedCommand = new RelayCommand(Unloaded);
			ExitCommand = new RelayCommand(OnExit);
			OpMenuCommand = new RelayCommand(OnToggleOpMenu);
			TopmostCommand = new RelayCommand(OnToggleWindowTopmost);
			ResetCommand = new RelayCommand(OnReset);
			StartScreenSaverCommand = new RelayCommand(StartScreenSaver);
			ManualBarcodeTestCommand = new RelayCommand(ManualBarcode);
			// Content, manual-entry and debug controls are created once here and never replaced by
			// this class.
			CurrentContent = new ShoppingCartControl();
			ManualDeviceEntryContent = new ManualEntryControl();
			DebugStatusContent = new DebugStatusControl();
			dictionaries = Application.Current.Resources.MergedDictionaries;
			// Both timers tick every second at first; the screen saver timer is replaced in Loaded
			// with the configured interval, while the dialog timer keeps 1000 ms because
			// DialogTimer_Elapsed counts down in 1000 ms steps.
			dialogTimer = new Timer(1000);
			screenSaverTimer = new Timer(1000);
		}

		private void Loaded()
		{
			// Timeout in seconds, 120 by default; 120 becomes a 120000 ms interval below.
			int duration = configurationService.GetValue(SettingNames.SCREENSAVERTIMEOUT, 120);

			// A value below 1 leaves a timer with the default interval and no Elapsed handler, so
			// its ticks never start the screen saver, while its Enabled flag still reads true for
			// the checks elsewhere.
			if (duration < 1)
			{
				screenSaverTimer = new Timer();
			}
			else
			{
				screenSaverTimer = new Timer(duration * 1000);
				screenSaverTimer.Elapsed += OnStartScreenSaver;
			}

			// System.Timers raises Elapsed on a thread-pool thread, which is why the handlers
			// marshal their UI work through Application.Current.Dispatcher.
			screenSaverTimer.Start();

			// Seconds allowed for a card or stored-value transaction dialog, turned into ms in the
			// Checkout branch; the default 30 gives 30000 ms.
			transactionTimeoutSeconds = configurationService.GetValue(SettingNames.CREDITHANDLER_TRANSACTIONTIMEOUTSECONDS, 30);

			// Invoke blocks until the theme is applied on the UI thread, so CurrentMainMenu
			// already exists when the default view is taken from it on the next step.
			Application.Current.Dispatcher.Invoke(() =>
			{
				//Load the theme from the settings
				ApplyTheme(configurationService.GetValue<themeTypes>(SettingNames.THEME, themeTypes.Default));
			});

			// Set the default view
			PrevCurrentView = CurrentView = CurrentMainMenu;

			// Handlers are added only here, after the first view is in place, so device and
			// session events cannot reach SwitchView before CurrentView has a value.
			dialogTimer.Elapsed += DialogTimer_Elapsed;

			sessionService.SessionTimeout += SessionService_SessionTimeout;
			sessionService.SessionActivityDetected += SessionService_SessionActivityDetected;
			sessionService.SessionIdleTimeout += SessionService_SessionIdleTimeout;

			barcodeScanner = deviceService.GetDevice<IBarcodeScanner>();
			barcodeScanner.BarcodeScanned += Bcs_BarcodeScanned;
			billValidator = deviceService.GetDevice<IBillValidator>();
			billValidator.DeviceAlert += BillValidator_DeviceAlert;
			shoppingCartService.ShoppingCartMaxAmountExceeded += ShoppingCartService_ShoppingCartMaxAmountExceeded;
			shoppingCartService.ShoppingCartMaxQuantityExceeded += ShoppingCartService_ShoppingCartMaxQuantityExceeded;

			fingerprintScanner = deviceService.GetDevice<IFingerprintScanner>();
			fingerprintScanner.FingerprintScanned += FingerprintScanner_FingerprintScanned;

			// Static lambdas receive the recipient as r, so nothing here captures this; the
			// weak-reference messenger then holds the view model only weakly, and Unloaded removes
			// the registrations.
			WeakReferenceMessenger.Default.Register<MainViewModel, DialogWindowMessage>(this, static (r, m) => r.OnSwitchDialogMessage(m));
			WeakReferenceMessenger.Default.Register<MainViewModel, AdministrativeMenuMessage>(this, static (r, m) => r.OnToggleAdminMenu(m));
			WeakReferenceMessenger.Default.Register<MainViewModel, OutOfServiceMessage>(this, static (r, m) => r.OnToggleOutOfService(m));
			WeakReferenceMessenger.Default.Register<MainViewModel, OperatorMenuMessage>(this, static (r, m) => r.OnToggleOpMenu(m));

			// out-of-service check
			if (configurationService.GetValue(SettingNames.OUTOFSERVICELOCKENABLED, false))
			{
				// A lock saved by OnToggleOutOfService survives a restart: the session is stopped
				// and the log-out view replaces the main menu at once.
				sessionService.ActivityAlert("OutOfService", string.Empty);
				sessionService.Stop();
				Application.Current.Dispatcher.Invoke(() =>
				{
					SwitchView(typeof(AdminLogOutControl));
				});
			}

			// The manual-entry panel starts collapsed; a star height of 0 takes no space.
			F4PartHeight = new GridLength(0, GridUnitType.Star);
			isF4PartOn = false;

			// Sponsored ads flagged for the home screen whose optional start date has passed and
			// optional end date is still ahead; null dates count as open-ended.
			List<DataModel.Advertisement> featuredAds = equipmentRepository.GetAdvertisements().Where(p => p.AdvertisementType == AdvertisementTypes.Sponsored && p.HomeScreen && (!p.StartDate.HasValue || p.StartDate < DateTime.Now) && (!p.EndDate.HasValue || p.EndDate > DateTime.Now)).ToList();

			configurationService.GetValue(SettingNames.THEME);

			// Landscape work areas use the horizontal image; in every branch the Default theme
			// combined with at least one active featured ad switches to the white background
			// instead.
			if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
			{
				if (featuredAds.Count > 0 && configurationService.GetValue(SettingNames.THEME) == themeTypes.Default.ToString())
				{
					ImageSourceMainWindow = (ImageSource)Application.Current.Resources["WhiteBackgroundImage"];
				}
				else
				{
					ImageSourceMainWindow = (ImageSource)Application.Current.Resources["BackgroundHorizontalImage"];
				}
			}
			else if ((SystemParameters.WorkArea.Height == 1240d && SystemParameters.WorkArea.Width == 1024d) || (SystemParameters.WorkArea.Height == 1280d && SystemParameters.WorkArea.Width == 1024d))
			{
				if (featuredAds.Count > 0 && configurationService.GetValue(SettingNames.THEME) == themeTypes.Default.ToString())
				{
					ImageSourceMainWindow = (ImageSource)Application.Current.Resources["WhiteBackgroundImage"];
				}
				else
				{
					ImageSourceMainWindow = (ImageSource)Application.Current.Resources["LeapYearBackgroundImage"];
				}
			}
			else
			{
				if (featuredAds.Count > 0 && configurationService.GetValue(SettingNames.THEME) == themeTypes.Default.ToString())
				{
					ImageSourceMainWindow = (ImageSource)Application.Current.Resources["WhiteBackgroundImage"];
				}
				else
				{
					ImageSourceMainWindow = (ImageSource)Application.Current.Resources["BackgroundImage"];
				}
			}

			// Product data is loaded once the window is ready, through the view model taken from
			// the service container.
			App.Current.Services.GetService<ProductSearchViewModel>().InitProducts();
		}

		/// <summary>
		/// Mirrors Loaded: every event handler and messenger registration added there is removed
		/// here, so a reloaded view does not receive each event twice.
		/// </summary>
		private void Unloaded()
		{
			sessionService.SessionTimeout -= SessionService_SessionTimeout;
			sessionService.SessionActivityDetected -= SessionService_SessionActivityDetected;
			sessionService.SessionIdleTimeout -= SessionService_SessionIdleTimeout;

			dialogTimer.Elapsed -= DialogTimer_Elapsed;
			screenSaverTimer.Elapsed -= OnStartScreenSaver;
			barcodeScanner.BarcodeScanned -= Bcs_BarcodeScanned;
			billValidator.DeviceAlert -= BillValidator_DeviceAlert;
			shoppingCartService.ShoppingCartMaxAmountExceeded -= ShoppingCartService_ShoppingCartMaxAmountExceeded;
			shoppingCartService.ShoppingCartMaxQuantityExceeded -= ShoppingCartService_ShoppingCartMaxQuantityExceeded;
			fingerprintScanner.FingerprintScanned -= FingerprintScanner_FingerprintScanned;

			WeakReferenceMessenger.Default.Unregister<DialogWindowMessage>(this);
			WeakReferenceMessenger.Default.Unregister<AdministrativeMenuMessage>(this);
			WeakReferenceMessenger.Default.Unregister<OutOfServiceMessage>(this);
			WeakReferenceMessenger.Default.Unregister<OperatorMenuMessage>(this);
		}

		/// <summary>
		/// Apply theme to the currently running view
		/// </summary>
		/// <param name="theme">Selected theme</param>
		private void ApplyTheme(themeTypes theme)
		{
			try
			{
				// Clearing first means no earlier theme lingers; order matters because WPF
				// resolves a key from the most recently added dictionary first, so each later
				// dictionary overrides the default theme.
				dictionaries.Clear();

				//Default theme is always applied first
				dictionaries.Add(new ResourceDictionary()
				{
					Source = new Uri("Themes/DefaultTheme.xaml", UriKind.Relative)
				});

				//If our monitors are M2s we need to apply the M2 themes.
				if (SystemParameters.WorkArea.Width < 1080 || SystemParameters.WorkArea.Height < 1080)
				{
					dictionaries.Add(new ResourceDictionary()
					{
						Source = new Uri("Themes/DiscoverTheme.xaml", UriKind.Relative)
					});

					// Each theme has its own compact file, loaded on top of the default and
					// Discover dictionaries.
					switch (theme)
					{
						case themeTypes.TalveNo:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/TalveNo_M2Theme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.TALROVEL:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/TALROVEL_M2Theme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.CybeNor:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/CybeNor_M2Theme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.Brisavan:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/Brisavan_M2Theme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.CYRABEX:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/CYRABEX_M2Theme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.Garberex:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/Garberex_M2Theme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.Renmevik:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/Renmevik_M2Theme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						default:
							// An unmatched theme adds nothing further, so only the default
							// dictionaries apply.
							logger.Error(string.Format("Unknown theme type {0} entered - setting to Default", theme));
							break;
					}
				}
				else //Our monitors are presumably M4
				{
					// Full-size layouts skip the Discover dictionary and load the larger theme
					// files.
					switch (theme)
					{
						case themeTypes.TalveNo:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/TalveNoTheme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.TALROVEL:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/TALROVELTheme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.CybeNor:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/CybeNorTheme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.Garberex:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/GarberexTheme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.Renmevik:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/RenmevikTheme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.Brisavan:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/BrisavanTheme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						case themeTypes.CYRABEX:
							dictionaries.Add(Application.LoadComponent(new Uri("Themes/CYRABEXTheme.xaml", UriKind.Relative)) as ResourceDictionary);
							break;
						default:
							logger.Error(string.Format("Unknown theme type {0} entered - setting to Default", theme));
							break;
					}
				}

				// The main menu is built after the dictionaries are in place, so its resource
				// lookups see the newly applied theme.
				CurrentMainMenu = new MainMenuControl();
			}
			catch (Exception e)
			{
				logger.Error(e, "MainViewModel - Load Theme - An unhandled exception has occurred - setting to default");
				CurrentMainMenu = new MainMenuControl();
				// On failure the main menu is also shown at once, since the caller's later
				// assignment would otherwise depend on this block having finished.
				CurrentView = CurrentMainMenu;
			}
		}

		/// <summary>
		/// Runs on a timer thread when the configured idle interval passes.
		/// </summary>
		private void OnStartScreenSaver(object sender, EventArgs e)
		{
			StartScreenSaver();
		}

		private void OnPreviewKeyDown()
		{
			// Key presses do not count as activity while the screen saver shows; only a touch or
			// mouse press leaves it.
			if (!screenSaverEnabled)
			{
				logger.Info("Key Down event detected");
				sessionService.ActivityDetected(this, "KeyDown");
			}
		}

		private void OnPreviewMouseDown()
		{
			logger.Info("Mouse Down event detected, disable screen saver");
			// Activity is reported before anything else, so the session sees every press,
			// including the one that wakes the screen saver.
			sessionService.ActivityDetected(this, "MouseDown");
			if (screenSaverEnabled)
			{
				logger.Info("Mouse/Touch Down event detected, disable screen saver");
				ExitFromScreenSaver();
			}
			else if (screenSaverTimer.Enabled)
			{
				// Stop then Start restarts the full idle interval, pushing the screen saver back.
				screenSaverTimer.Stop();
				screenSaverTimer.Start();
			}
			else
			{
				// The saver timer is not running while a session is active, so the press instead
				// extends the session's own timeout.
				sessionService.ResetSessionTimer();
			}
		}

		private void FingerprintScanner_FingerprintScanned(object sender, FingerprintData fingerprintData)
		{
			// Sound playback goes through the application's shared media player on the UI thread;
			// nothing else changes on a scan.
			Application.Current.Dispatcher.Invoke(() =>
			{
				((App)Application.Current).MediaPlayer.Open(new Uri("Sounds/FingerprintScanned.wav", UriKind.Relative));
				((App)Application.Current).MediaPlayer.Play();
			});
		}

		private void ShoppingCartService_ShoppingCartMaxAmountExceeded(object sender, string e)
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				DialogMessageViewModel model = App.Current.Services.GetService<DialogMessageViewModel>();

				// The limit is read from configuration each time and formatted as currency into
				// the localized message; the default 0 is used when the setting is absent.
				decimal maxCartAmount = configurationService.GetValue(SettingNames.SHOPPINGCART_MAXAMOUNT, 0M);
				model.DialogMessage = string.Format(languageService.GetValue("SHOPPINGCART_MAX_AMOUNT_EXCEEDED"), maxCartAmount.ToString("c"));
				// A null return type means the dialog simply closes when done rather than
				// reopening an earlier one.
				model.ReturnType = null;

				// The timer is set before the dialog is shown, so the 4000 ms countdown starts
				// with it.
				SetDialogTimer(new DialogTimeoutMessage { Timeout = 4000 });
				SwitchDialog(typeof(DialogMessageControl));
			});
		}

		private void ShoppingCartService_ShoppingCartMaxQuantityExceeded(object sender, string e)
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				DialogMessageViewModel model = App.Current.Services.GetService<DialogMessageViewModel>();

				int maxCartQuantity = configurationService.GetValue(SettingNames.SHOPPINGCART_MAXQUANTITY, 0);
				model.DialogMessage = string.Format(languageService.GetValue("SHOPPINGCART_MAX_QUANTITY_EXCEEDED"), maxCartQuantity.ToString());
				model.ReturnType = null;

				SetDialogTimer(new DialogTimeoutMessage { Timeout = 4000 });
				SwitchDialog(typeof(DialogMessageControl));
			});
		}

		private void Bcs_BarcodeScanned(object sender, string e)
		{
			// The beep is optional and on by default; scans are otherwise processed by other
			// listeners.
			if (configurationService.GetValue(SettingNames.DEVICES_BARCODESCANNERPLAYSOUND, true))
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					((App)Application.Current).MediaPlayer.Open(new Uri("Sounds/Barcode.wav", UriKind.Relative));
					((App)Application.Current).MediaPlayer.Play();
				});
			}
		}

		/// <summary>
		/// Idle timeout from the session goes straight to the screen saver, skipping the saver
		/// timer.
		/// </summary>
		private void SessionService_SessionIdleTimeout(object sender, EventArgs e)
		{
			StartScreenSaver();
		}

		private void ExitFromScreenSaver()
		{
			screenSaverEnabled = false;
			// Restarting the countdown lets the screen saver return after the next idle interval.
			if (!screenSaverTimer.Enabled)
			{
				screenSaverTimer.Start();
			}

			Application.Current.Dispatcher.Invoke(() =>
			{
				// SwitchView builds a fresh instance of the remembered view type rather than
				// reusing the old control.
				SwitchView(PrevCurrentView.GetType());
			});
		}

		private void SessionService_SessionActivityDetected(object sender, string e)
		{
			// Any session activity wakes the screen saver or, if it is not shown, stops its
			// countdown until SessionTimeout restarts it.
			if (screenSaverEnabled)
			{
				ExitFromScreenSaver();
			}
			else if (screenSaverTimer is not null && screenSaverTimer.Enabled)
			{
				logger.Info("Session Service Activity Detected - Stopping Saver Timer");
				screenSaverTimer.Stop();
			}

			// The activity text is matched as a code: some cases need the whole string, others
			// only a substring, and several branches can run for one message.
			if (e == "StoredValueActivity - GetInfo")
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					SetDialogTimer(new DialogTimeoutMessage() { Timeout = 45000 });
					SwitchDialog(typeof(StoredValueManageProcessingControl));
				});
			}

			if (e.Contains("Invalid Barcode Scanned"))
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					((App)Application.Current).MediaPlayer.Open(new Uri("Sounds/InvalidBarcode.wav", UriKind.Relative));
					((App)Application.Current).MediaPlayer.Play();
					SetDialogTimer(new DialogTimeoutMessage() { Timeout = 2000 });
					SwitchDialog(typeof(InvalidBarcodeControl));
				});
			}

			if (e.Contains("Fingerprint Lookup Failed"))
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					((App)Application.Current).MediaPlayer.Open(new Uri("Sounds/InvalidFingerprint.wav", UriKind.Relative));
					((App)Application.Current).MediaPlayer.Play();
					DialogMessageViewModel viewModel = App.Current.Services.GetService<DialogMessageViewModel>();
					// The failure dialog remembers the dialog it covers so it can return to it,
					// unless that dialog is already a failure dialog, which would loop back to
					// itself.
					viewModel.ReturnType = CurrentDialogView?.GetType() != typeof(FingerprintLookupFailedControl) ? CurrentDialogView?.GetType() : null;
					// The remembered dialog gets dialogTimeout, its full configured length, which
					// must be read here before SetDialogTimer below overwrites it with 2000.
					viewModel.DialogTimeout = (CurrentDialogView?.GetType() != null) ? new DialogTimeoutMessage() { Timeout = dialogTimeout } : null;
					SetDialogTimer(new DialogTimeoutMessage() { Timeout = 2000 });
					SwitchDialog(typeof(FingerprintLookupFailedControl));
				});
			}

			if (e == "Checkout")
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					ICheckoutActivity checkoutActivity = sessionService.GetActivity<ICheckoutActivity>(true);
					// Device-driven payments send no timeout, so OnSwitchDialogMessage stops the
					// dialog timer and the dialog stays until replaced.
					if (creditHandlerService.Client.DeviceDriven())
					{
						WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { UserControlType = typeof(CheckoutProcessingDeviceControl), Notification = "CheckoutProcessingDevice" });
					}
					else
					{
						if (checkoutActivity.Transaction.IsStoredValue())
						{
							// Sent through the messenger, so it reaches OnSwitchDialogMessage on
							// this instance and any other registered recipient; with the default
							// 30 s the dialog expires after 30000 ms.
							WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { UserControlType = typeof(CheckoutProcessingStoredValueControl), DialogTimeout = new DialogTimeoutMessage() { Timeout = transactionTimeoutSeconds * 1000 }, Notification = "CheckoutProcessingStoredValue" });
						}
						else
						{
							WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { UserControlType = typeof(CheckoutProcessingCreditControl), DialogTimeout = new DialogTimeoutMessage() { Timeout = transactionTimeoutSeconds * 1000 }, Notification = "CheckoutProcessingCredit" });
						}
					}
				});
			}

			if (e == "CashCheckout")
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					// The receipt dialog shows the cash transaction handed to the success view
					// model; it is named so that its timeout can be told apart from other dialogs.
					ICashCheckoutActivity activity = sessionService.GetActivity<ICashCheckoutActivity>(true);

					CheckoutSuccessViewModel model = App.Current.Services.GetService<CheckoutSuccessViewModel>();
					model.SetTransaction(activity.Transaction);
					DialogTimeoutMessage timeoutMessage = new() { Name = "ReceiptDisplay", Timeout = 10000 };
					DialogWindowMessage dialogWindow = new() { UserControlType = typeof(CheckoutSuccessReceiptControl), DialogTimeout = timeoutMessage, Notification = "ReceiptDisplay" };
					WeakReferenceMessenger.Default.Send(dialogWindow);
				});
			}

			if (e.Contains("ProductTempLocked"))
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					((App)Application.Current).MediaPlayer.Open(new Uri("Sounds/InvalidBarcode.wav", UriKind.Relative));
					((App)Application.Current).MediaPlayer.Play();

					SetDialogTimer(new DialogTimeoutMessage() { Timeout = 2000 });
					SwitchDialog(typeof(ProductTempLockedControl));
				});
			}
		}

		/// <summary>
		/// The session ended: restart the idle countdown toward the screen saver and drop any
		/// dialog along with its timer.
		/// </summary>
		private void SessionService_SessionTimeout(object sender, EventArgs e)
		{
			logger.Info("Session Service Timeout - Closing Dialogues, Starting Screen Saver Timer");
			if (!screenSaverTimer.Enabled)
			{
				screenSaverTimer.Start();
			}

			Application.Current.Dispatcher.Invoke(() =>
			{
				StopDialogTimer();
				CloseDialog();
			});
		}

		private void BillValidator_DeviceAlert(object sender, DeviceAlertArgs e)
		{
			// Only cash box removal is acted on, and its dialog starts no timer, so it stays until
			// another dialog or a close replaces it.
			if (e.Subject == "CashBoxRemoved")
			{
				Application.Current.Dispatcher.Invoke(() =>
				{
					SwitchDialog(typeof(CashBoxRemovedControl));
				});
			}
		}

		/// <summary>
		/// Takes the type as object and casts it; a new control is created only when the type
		/// differs, so asking for the current type keeps the existing instance and its state.
		/// </summary>
		private void SwitchView(object viewType)
		{
			if (currentView.GetType() != (Type)viewType)
			{
				CurrentView = (UserControl)Activator.CreateInstance((Type)viewType);
			}
		}

		private void OnSwitchDialogMessage(DialogWindowMessage dialogueMessage)
		{
			// A dialog is timed only when both a control type and a timeout arrive; anything else
			// stops the timer, and a null type also closes the dialog in SwitchDialog.
			if (dialogueMessage.UserControlType != null && dialogueMessage.DialogTimeout != null)
			{
				DialogTimeoutMessage msg = dialogueMessage.DialogTimeout;
				logger.Info($"OnSwitchDialogueMessage - {dialogueMessage.UserControlType.Name ?? "null"} Timeout: {msg.Timeout}");
				SetDialogTimer(msg);
			}
			else
			{
				logger.Info($"OnSwitchDialogueMessage - {dialogueMessage.UserControlType?.Name ?? "null"} Timeout: No");
				StopDialogTimer();
			}

			SwitchDialog(dialogueMessage.UserControlType);
		}

		/// <summary>
		/// A null type closes any open dialog; a type equal to the open one keeps that instance,
		/// and any other type replaces it.
		/// </summary>
		public void SwitchDialog(Type userControl)
		{
			if (CurrentDialogView is not null && userControl == null)
			{
				// this is triggered when the dialog timer runs out
				CloseDialog();
				return;
			}
			if (userControl != null)
			{
				if ((CurrentDialogView == null) || (CurrentDialogView.GetType() != userControl))
				{
					CurrentDialogView = (UserControl)Activator.CreateInstance(userControl);
				}
			}
		}

		private void CloseDialog()
		{
			// Invoke runs synchronously, so the dialog is gone and the timer stopped before the
			// caller continues.
			Application.Current.Dispatcher.Invoke(() =>
			{
				CurrentDialogView = null;
				StopDialogTimer();
			});
		}

		private void OnToggleOpMenu(OperatorMenuMessage msg)
		{
			OnToggleOpMenu();
		}

		/// <summary>
		/// Toggles between the operator menu and the main menu, restarting any running idle
		/// countdown and resetting session activities either way.
		/// </summary>
		private void OnToggleOpMenu()
		{
			if (screenSaverTimer.Enabled)
			{
				screenSaverTimer.Stop();
				screenSaverTimer.Start();
			}

			sessionService.ResetActivities();

			if (CurrentView is OperatorMenuControl)
			{
				SwitchView(CurrentMainMenu.GetType());
				// Leaving the menu brings back the user's topmost preference.
				WindowTopmost = SetWindowTopmost;
			}
			else
			{
				// Opening clears any dialog and turns topmost off while the operator menu is
				// shown.
				CloseDialog();
				sessionService.GetActivity<IOperatorMenuActivity>(true);
				SwitchView(typeof(OperatorMenuControl));
				WindowTopmost = false;
			}
		}

		private void OnToggleAdminMenu(AdministrativeMenuMessage message)
		{
			// Opening or leaving any admin view discards the shopping cart first.
			shoppingCartService.EmptyCart();

			if (screenSaverTimer.Enabled)
			{
				screenSaverTimer.Stop();
				screenSaverTimer.Start();
				// The manual-entry panel is collapsed only when the idle countdown was running.
				if (isF4PartOn)
				{
					isF4PartOn = false;
					MakeF4PartVisible(isF4PartOn);
				}
			}

			CloseDialog();

			if (message.UserControlType != null)
			{
				// The alert is raised only on entering the admin main menu from another view, not
				// when it is requested again while already open.
				if ((message.UserControlType == typeof(AdminMainMenuControl)) && (CurrentView.GetType() != typeof(AdminMainMenuControl)))
				{
					sessionService.ActivityAlert("AdminMenuOpened", string.Empty);
				}

				if (message.UserControlType == typeof(AdminMainMenuControl))
				{
					// Topmost is off while the admin main menu is shown, except when the
					// notification marks a return from it.
					if (message.Notification == "ExitAdminMainMenu")
					{
						WindowTopmost = setWindowTopmost;
					}
					else
					{
						WindowTopmost = false;
					}
				}
				else
				{
					WindowTopmost = setWindowTopmost;
				}

				// The view changes only when the requested type differs from the current one.
				if (CurrentView.GetType() != message.UserControlType)
				{
					SwitchView(message.UserControlType);
				}
			}
			else
			{
				// Leaving the admin menu (ExitAdminMainMenu): as leaving the operator menu, back to Idle and to the window setting.
				sessionService.ResetActivities();
				SwitchView(CurrentMainMenu.GetType());
				WindowTopmost = SetWindowTopmost;
			}
		}

		private void OnExit()
		{
			Application.Current.Shutdown();
		}

		private void OnToggleWindowTopmost()
		{
			// Flips the saved preference and applies it at once, so later menu exits restore the
			// new value.
			WindowTopmost = SetWindowTopmost = !SetWindowTopmost;
		}

		private void OnReset()
		{
			// Clears session activities and any dialog but leaves the current view in place.
			sessionService.ResetActivities();
			CloseDialog();
		}

		private void StartScreenSaver()
		{
			// The countdown stops while the saver shows; ExitFromScreenSaver starts it again.
			screenSaverTimer.Stop();
			if (isF4PartOn)
			{
				isF4PartOn = false;
				MakeF4PartVisible(isF4PartOn);
			}

			CloseDialog();

			screenSaverEnabled= true;

			// Skipped when the saver already shows, so PrevCurrentView is never overwritten with
			// the screen saver itself.
			if (CurrentView.GetType() != typeof(ScreenSaverControl))
			{
				// Waking never returns to the operator menu; the main menu is remembered in its
				// place.
				if (currentView.GetType() == typeof(OperatorMenuControl))
				{
					PrevCurrentView = CurrentMainMenu;
				}
				else
				{
					PrevCurrentView = CurrentView;
				}

				Application.Current.Dispatcher.Invoke(() =>
				{
					SwitchView(typeof(ScreenSaverControl));
				});
			}
		}

		/// <summary>
		/// Toggles the manual-entry panel together with the debug flag on the concrete session
		/// service, so both always change as a pair.
		/// </summary>
		private void ManualBarcode()
		{
			if (isF4PartOn)
			{
				isF4PartOn = false;
				((SessionService)sessionService).isDebugMode = false;
			}
			else
			{
				isF4PartOn = true;
				((SessionService)sessionService).isDebugMode = true;
			}
			MakeF4PartVisible(isF4PartOn);
		}

		public void MakeF4PartVisible(bool visible)
		{
			if (visible)
			{
				// 0.62 star gives the panel about 0.62 of the space of a one-star row; for
				// example, next to a 1* row it takes 0.62 / 1.62 of the height.
				F4PartHeight = new GridLength(0.62, GridUnitType.Star);
				isF4PartOn = true;
			}
			else
			{
				F4PartHeight = new GridLength(0, GridUnitType.Star);
				isF4PartOn = false;
			}
		}

		/// <summary>
		/// Always restarts: a running countdown is stopped, then the new length applies.
		/// </summary>
		private void SetDialogTimer(DialogTimeoutMessage timeout)
		{
			StopDialogTimer();

			// Timeouts under 2000 ms are raised to 2000, so a 500 ms request lasts 2000 ms and
			// expires after two ticks.
			if (timeout.Timeout < 2000)
			{
				dialogTimeout = 2000;
			}
			else
			{
				dialogTimeout = timeout.Timeout;
			}

			logger.Info(string.Format("MainViewModel - SetDialogTimer {0}", dialogTimeout));

			currentDialogTimeout = dialogTimeout;
			dialogTimer.Start();
		}

		private void StopDialogTimer()
		{
			if (dialogTimer.Enabled)
			{
				logger.Info(string.Format("Main StopDialogueTimer - Current dialog {0}/{1} ms remaining", currentDialogTimeout, dialogTimeout));
				dialogTimer.Stop();
				// Resetting to the full length means a later restart counts down from the start.
				currentDialogTimeout = dialogTimeout;
			}
		}

		/// <summary>
		/// Counts down once per second: 4000 ms becomes 3000, 2000, 1000, then 0, and at 0 the
		/// timeout message is sent after four ticks; 2500 ms gives 1500, then 500, sending after
		/// two ticks.
		/// </summary>
		private void DialogTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			currentDialogTimeout -= 1000;
			if (currentDialogTimeout < 1000)
			{
				logger.Info("MainViewModel - DialogueTimerElapsed - Sending TimeoutMessage");
				StopDialogTimer();
				WeakReferenceMessenger.Default.Send(new DialogTimeoutMessage { Notification = "DialogueTimedOut" });
			}
		}

		private void OnToggleOutOfService(OutOfServiceMessage message)
		{
			if (screenSaverTimer.Enabled)
			{
				screenSaverTimer.Stop();
				screenSaverTimer.Start();
			}

			// The lock is raised and saved only once; a repeat request while the log-out view
			// shows only switches the view again.
			if (CurrentView.GetType() != typeof(AdminLogOutControl))
			{
				sessionService.ActivityAlert("OutOfService", string.Empty);
				sessionService.Stop();
				// The saved flag is the one Loaded reads at start, so the kiosk stays out of
				// service after a restart.
				configurationService.SaveToDB(SettingNames.OUTOFSERVICELOCKENABLED, "true", true, false);
			}

			Application.Current.Dispatcher.Invoke(() =>
			{
				SwitchView(typeof(AdminLogOutControl));
			});
		}
	}
}
