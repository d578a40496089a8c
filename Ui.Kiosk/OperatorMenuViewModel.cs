/*
 * Backs the kiosk operator menu: ViewLoaded collects identity, device, version and localized label
 * text, then starts a 3-second timer whose RunUpdate handler refreshes dates, counts and
 * temperature readings. GetTemperatures fills the per-monitor T1 to T5 properties from the
 * temperature monitor service, converting to Celsius when that unit is selected. When the service
 * raises CountDownStart, a 1-second timer runs UpdateUI, which advances the per-monitor countdowns
 * and then calls DisplayCountdownAndProgressBar to color each reading and show its countdown. Most
 * commands send a DialogWindowMessage or OperatorMenuMessage through WeakReferenceMessenger, or
 * call the middleware service. ViewUnloaded undoes the subscriptions that ViewLoaded makes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Common;
using Service.CreditHandler;
using Service.Device;
using DataModel.Repositories;
using Service.Configuration.Enums;
using System.Windows.Input;
using Service.Middleware;
using Microsoft.Extensions.DependencyInjection;
using Service.TemperatureMonitor;
using Service.Language;
using Service.Language.Enums;
using Service.Configuration;
using Timer = System.Timers.Timer;
using System.Timers;
using Microsoft.Win32;

namespace Ui.Kiosk
{
    /// <summary>
    /// ObservableObject supplies OnPropertyChanged; every setter here raises PropertyChanged even
    /// when the new value equals the old one, so bindings refresh on every assignment from the
    /// timers.
    /// </summary>
    public class OperatorMenuViewModel : ObservableObject
    {
        #region Private Member Variables
        #region Private Services and Repositories
        /// <summary>
        /// Interval of 3000 ms; raises Elapsed into RunUpdate only after ViewLoaded attaches the
        /// handler and starts it.
        /// </summary>
        private Timer updateTimer;
        /// <summary>
        /// Interval of 1000 ms; drives UpdateUI and is only started from the CountDownStart handler
        /// or from Unlock, never from ViewLoaded.
        /// </summary>
        private Timer tForUiUpdate;
        /// <summary>
        /// Placeholder text taken from the language service in ViewLoaded and shown in the status
        /// values until the first RunUpdate tick replaces them.
        /// </summary>
        private string workingText;
        /// <summary>
        /// Holds "F" or "C"; GetTemperatures and DisplayTemp test only for "C", so any other value
        /// is treated as Fahrenheit.
        /// </summary>
        private string SelectedTempature;
        private IDeviceService deviceService;
        private IMiddlewareService middlewareService;
        private IConfigurationService configurationService;
        private ILanguageService languageService;
        private ITemperatureMonitorService tempMonitorService;
        private ICreditHandlerService creditHandlerService;
        private IEquipmentRepository repository;
        /// <summary>
        /// Latest readings keyed by monitor Id, replaced on every GetTemperatures call; a null
        /// value means that monitor has no reading, and while the field itself is null
        /// DisplayCountdownAndProgressBar skips all work.
        /// </summary>
        private Dictionary<int, decimal?> temps;
        /// <summary>
        /// Seconds value carried by the most recent CountDownStart event; UpdateUI adds it to the
        /// first computed countdown and also uses it as the value after the first countdown ends.
        /// </summary>
        private int timeStart;
        /// <summary>
        /// Text form of the ID from deviceService.GetTeamViewerId, set in ViewLoaded and copied to
        /// the clipboard by CopyToTVID.
        /// </summary>
        private string teamViewerId;
        private StackPanel _hardwareContent;
        private string _currentDate;
        private string _kioskNameText;
        private string _kioskTVIDText;
        private string _creditHandlerValue;
        private string _serialNumberValue;
        private string _ipAddressValue;        
        private string _msrValue;
        private string _doorStateValue;
        private string _lastProductUpdateValue;
        private string _lastCollectionPostedValue;
        private string _lastSalePostedValue;
        private string _pendingTransactionsValue;
        private string _kioskBuild;
        private string _windowsVersion;
        private string _offText;
        private string _t1Temp;
        private string _t2Temp;
        private string _t3Temp;
        private string _t4Temp;
        private string _t5Temp;
        private string _t1;
        private string _t2;
        private string _t3;
        private string _t4;
        private string _t5;
        private string _t1Setting;
        private string _t2Setting;
        private string _t3Setting;
        private string _t4Setting;
        private string _t5Setting;
        private string _t1Area;
        private string _t2Area;
        private string _t3Area;
        private string _t4Area;
        private string _t5Area;
        private Visibility _t1Unlock;
        private Visibility _t2Unlock;
        private Visibility _t3Unlock;
        private Visibility _t4Unlock;
        private Visibility _t5Unlock;
        /// <summary>
        /// Each command is bound from the view and assigned exactly once in the constructor; the
        /// private setters keep the bindings pointing at the same instances.
        /// </summary>
        public ICommand DataSyncCommand { get; private set; }
        public ICommand SendCollectionsCommand { get; private set; }
        public ICommand RestartCommand { get; private set; }
        public ICommand ExitOpMenuCommand { get; private set; }
        public ICommand AdminMenu { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand UnlockCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        public ICommand ProductCommand { get; private set; }
        public ICommand TempatureButtonCommand { get; private set; }
        public ICommand CopyToSerialCommand { get; private set; }
        public ICommand CopyToNameCommand { get; private set; }
        public ICommand CopyToTVIDCommand { get; private set; }
        /// <summary>
        /// Marker date that RunUpdate compares against the middleware and repository dates; equal
        /// means the event never happened and a "No ..." text is shown instead of a date.
        /// </summary>
        DateTime DTDefault;

        /// <summary>
        /// Date and short time text, set in ViewLoaded and again on every RunUpdate tick, so it
        /// refreshes at most every three seconds.
        /// </summary>
        public string CurrentDate
        {
            get { return _currentDate; }
            set
            {
                _currentDate = value;
                OnPropertyChanged("CurrentDate");
            }
        }
        public string KioskNameText
        {
            get { return _kioskNameText; }
            set
            {
                _kioskNameText = value;
                OnPropertyChanged("KioskNameText");
            }
        }
        public string KioskTVIDText
        {
            get { return _kioskTVIDText; }
            set
            {                
                _kioskTVIDText = value;
                OnPropertyChanged("KioskTVIDText");
            }
        }
        /// <summary>
        /// Raw value of the CREDITHANDLER_CLIENT setting, read once in ViewLoaded.
        /// </summary>
        public string CreditHandlerValue
        {
            get { return _creditHandlerValue; }
            set
            {
                _creditHandlerValue = value;
                OnPropertyChanged("CreditHandlerValue");
            }
        }
        /// <summary>
        /// Filled from SerialNumber.GetMacAddress in ViewLoaded and copied to the clipboard by
        /// CopyToSerial, which turns a null into an empty string.
        /// </summary>
        public string SerialNumberValue
        {
            get { return _serialNumberValue; }
            set
            {
                _serialNumberValue = value;
                OnPropertyChanged("SerialNumberValue");
            }
        }
        public string IPAddressValue
        {
            get { return _ipAddressValue; }
            set
            {
                _ipAddressValue = value;
                OnPropertyChanged("IPAddressValue");
            }
        }
        /// <summary>
        /// Serial text for the card reading hardware; ViewLoaded writes it up to twice, and the
        /// later terminal checks overwrite the reader's value.
        /// </summary>
        public string MSRValue
        {
            get { return _msrValue; }
            set
            {
                _msrValue = value;
                OnPropertyChanged("MSRValue");
            }
        }
        public string DoorStateValue
        {
            get { return _doorStateValue; }
            set
            {
                _doorStateValue = value;
                OnPropertyChanged("DoorStateValue");
            }
        }
        public string LastProductUpdateValue
        {
            get { return _lastProductUpdateValue; }
            set
            {
                _lastProductUpdateValue = value;
                OnPropertyChanged("LastProductUpdateValue");
            }
        }
        public string LastCollectionPostedValue
        {
            get { return _lastCollectionPostedValue; }
            set
            {
                _lastCollectionPostedValue = value;
                OnPropertyChanged("LastCollectionPostedValue");
            }
        }
        string lastHeartbeatLabelText;
        /// <summary>
        /// Localized caption for the heartbeat row; the value itself is LastHeartbeatText, which
        /// RunUpdate refreshes.
        /// </summary>
        public string LastHeartbeatLabelText
        {
            get { return lastHeartbeatLabelText; }
            set
            {
                lastHeartbeatLabelText = value;
                OnPropertyChanged("LastHeartbeatLabelText");
            }
        }
        string lastHeartbeatText;
        public string LastHeartbeatText
        {
            get { return lastHeartbeatText; }
            set
            {
                lastHeartbeatText = value;
                OnPropertyChanged("LastHeartbeatText");
            }
        }
        public string LastSalePostedValue
        {
            get { return _lastSalePostedValue; }
            set
            {
                _lastSalePostedValue = value;
                OnPropertyChanged("LastSalePostedValue");
            }
        }
        /// <summary>
        /// Pending credit transaction count turned into text on every RunUpdate tick.
        /// </summary>
        public string PendingTransactionsValue
        {
            get { return _pendingTransactionsValue; }
            set
            {
                _pendingTransactionsValue = value;
                OnPropertyChanged("PendingTransactionsValue");
            }
        }
        public string KioskBuild
        {
            get { return _kioskBuild; }
            set
            {
                _kioskBuild = value;
                OnPropertyChanged("KioskBuild");
            }
        }
        public string WindowsVersion
        {
            get { return _windowsVersion; }
            set
            {
                _windowsVersion = value;
                OnPropertyChanged("WindowsVersion");
            }
        }
        /// <summary>
        /// Text DisplayTemp returns for a monitor whose reading is null.
        /// </summary>
        public string OffText
        {
            get { return _offText; }
            set
            {
                _offText = value;
                OnPropertyChanged("OffText");
            }
        }
        /// <summary>
        /// Formatted reading with one decimal place and a unit suffix, produced by DisplayTemp;
        /// T2Temp to T5Temp follow the same pattern for monitors 2 to 5.
        /// </summary>
        public string T1Temp
        {
            get { return _t1Temp; }
            set
            {
                _t1Temp = value;
                OnPropertyChanged("T1Temp");
            }
        }
        public string T2Temp
        {
            get { return _t2Temp; }
            set
            {
                _t2Temp = value;
                OnPropertyChanged("T2Temp");
            }
        }
        public string T3Temp
        {
            get { return _t3Temp; }
            set
            {
                _t3Temp = value;
                OnPropertyChanged("T3Temp");
            }
        }
        public string T4Temp
        {
            get { return _t4Temp; }
            set
            {
                _t4Temp = value;
                OnPropertyChanged("T4Temp");
            }
        }
        public string T5Temp
        {
            get { return _t5Temp; }
            set
            {
                _t5Temp = value;
                OnPropertyChanged("T5Temp");
            }
        }
        /// <summary>
        /// Unformatted reading in the selected unit; a null reading becomes an empty string because
        /// Nullable.ToString returns "" when there is no value.
        /// </summary>
        public string T1
        {
            get { return _t1; }
            set
            {
                _t1 = value;
                OnPropertyChanged("T1");
            }
        }
        public string T2
        {
            get { return _t2; }
            set
            {
                _t2 = value;
                OnPropertyChanged("T2");
            }
        }
        public string T3
        {
            get { return _t3; }
            set
            {
                _t3 = value;
                OnPropertyChanged("T3");
            }
        }
        public string T4
        {
            get { return _t4; }
            set
            {
                _t4 = value;
                OnPropertyChanged("T4");
            }
        }
        public string T5
        {
            get { return _t5; }
            set
            {
                _t5 = value;
                OnPropertyChanged("T5");
            }
        }
        /// <summary>
        /// Limit and shutdown text from TempMonitorToString, for example "41°F - 30 min", or "N/A"
        /// when monitor 1 has no positive Max.
        /// </summary>
        public string T1Setting
        {
            get { return _t1Setting; }
            set
            {
                _t1Setting = value;
                OnPropertyChanged("T1Setting");
            }
        }
        public string T2Setting
        {
            get { return _t2Setting; }
            set
            {
                _t2Setting = value;
                OnPropertyChanged("T2Setting");
            }
        }
        public string T3Setting
        {
            get { return _t3Setting; }
            set
            {
                _t3Setting = value;
                OnPropertyChanged("T3Setting");
            }
        }
        public string T4Setting
        {
            get { return _t4Setting; }
            set
            {
                _t4Setting = value;
                OnPropertyChanged("T4Setting");
            }
        }
        public string T5Setting
        {
            get { return _t5Setting; }
            set
            {
                _t5Setting = value;
                OnPropertyChanged("T5Setting");
            }
        }
        /// <summary>
        /// Comma-separated area names of monitor 1, empty when it has none or is not configured
        /// with a positive Max.
        /// </summary>
        public string T1Area
        {
            get { return _t1Area; }
            set
            {
                _t1Area = value;
                OnPropertyChanged("T1Area");
            }
        }
        public string T2Area
        {
            get { return _t2Area; }
            set
            {
                _t2Area = value;
                OnPropertyChanged("T2Area");
            }
        }
        public string T3Area
        {
            get { return _t3Area; }
            set
            {
                _t3Area = value;
                OnPropertyChanged("T3Area");
            }
        }
        public string T4Area
        {
            get { return _t4Area; }
            set
            {
                _t4Area = value;
                OnPropertyChanged("T4Area");
            }
        }
        public string T5Area
        {
            get { return _t5Area; }
            set
            {
                _t5Area = value;
                OnPropertyChanged("T5Area");
            }
        }
        /// <summary>
        /// Visible while monitor 1 reports Locked, so the unlock button appears only for locked
        /// monitors; Hidden keeps its layout space.
        /// </summary>
        public Visibility T1Unlock
        {
            get { return _t1Unlock; }
            set
            {
                _t1Unlock = value;
                OnPropertyChanged("T1Unlock");
            }
        }
        public Visibility T2Unlock
        {
            get { return _t2Unlock; }
            set
            {
                _t2Unlock = value;
                OnPropertyChanged("T2Unlock");
            }
        }
        public Visibility T3Unlock
        {
            get { return _t3Unlock; }
            set
            {
                _t3Unlock = value;
                OnPropertyChanged("T3Unlock");
            }
        }
        public Visibility T4Unlock
        {
            get { return _t4Unlock; }
            set
            {
                _t4Unlock = value;
                OnPropertyChanged("T4Unlock");
            }
        }
        public Visibility T5Unlock
        {
            get { return _t5Unlock; }
            set
            {
                _t5Unlock = value;
                OnPropertyChanged("T5Unlock");
            }
        }
        public StackPanel HardwareContent
        {
            get { return _hardwareContent; }
            set
            {
                _hardwareContent = value;
                OnPropertyChanged("HardwareContent");
            }
        }
        #endregion

        #region Private Visual/Language Information Variables
        string _operatorMenuText;
        string _informationText;
        string _kioskBuildText;
        string _windowsVersionText;
        string _creditHandlerText;
        string _serialNumberText;
        string _ipText;
        string _msrSerialNumberText;
        string _doorStateText;
        string _lastProductUpdateText;
        string _lastCollectionPostedText;
        string _lastSalePostedText;
        string _pendingTransactionsText;
        string _temperaturesText;
        string _settingsText;
        string _areasText;
        string _unlockText;
        string _dataSyncText;
        string _sendCollectionsText;
        string _restartServicesText;
        string _restartSystemText;
        string _exitOperatorMenuText;
        string _adminMenuText;
        string _veInfoText;
        public string OperatorMenuText
        {
            get { return _operatorMenuText; }
            set
            {
                _operatorMenuText = value;
                OnPropertyChanged("OperatorMenuText");
            }
        }
        public string InformationText
        {
            get { return _informationText; }
            set
            {
                _informationText = value;
                OnPropertyChanged("InformationText");
            }
        }
        public string KioskBuildText
        {
            get { return _kioskBuildText; }
            set
            {
                _kioskBuildText = value;
                OnPropertyChanged("KioskBuildText");
            }
        }
        public string WindowsVersionText
        {
            get { return _windowsVersionText; }
            set
            {
                _windowsVersionText = value;
                OnPropertyChanged("WindowsVersionText");
            }
        }
        public string CreditHandlerText
        {
            get { return _creditHandlerText; }
            set
            {
                _creditHandlerText = value;
                OnPropertyChanged("CreditHandlerText");
            }
        }
        public string SerialNumberText
        {
            get { return _serialNumberText; }
            set
            {
                _serialNumberText = value;
                OnPropertyChanged("SerialNumberText");
            }
        }
        public string IPText
        {
            get { return _ipText; }
            set
            {
                _ipText = value;
                OnPropertyChanged("IPText");
            }
        }
        public string MSRSerialNumberText
        {
            get { return _msrSerialNumberText; }
            set
            {
                _msrSerialNumberText = value;
                OnPropertyChanged("MSRSerialNumberText");
            }
        }
        public string DoorStateText
        {
            get { return _doorStateText; }
            set
            {
                _doorStateText = value;
                OnPropertyChanged("DoorStateText");
            }
        }        
        public string LastProductUpdateText
        {
            get { return _lastProductUpdateText; }
            set
            {
                _lastProductUpdateText = value;
                OnPropertyChanged("LastProductUpdateText");
            }
        }
        public string LastCollectionPostedText
        {
            get { return _lastCollectionPostedText; }
            set
            {
                _lastCollectionPostedText = value;
                OnPropertyChanged("LastCollectionPostedText");
            }
        }
        public string LastSalePostedText
        {
            get { return _lastSalePostedText; }
            set
            {
                _lastSalePostedText = value;
                OnPropertyChanged("LastSalePostedText");
            }
        }
        public string PendingTransactionsText
        {
            get { return _pendingTransactionsText; }
            set
            {
                _pendingTransactionsText = value;
                OnPropertyChanged("PendingTransactionsText");
            }
        }
        public string TemperaturesText
        {
            get { return _temperaturesText; }
            set
            {
                _temperaturesText = value;
                OnPropertyChanged("TemperaturesText");
            }
        }
        public string SettingsText
        {
            get { return _settingsText; }
            set
            {
                _settingsText = value;
                OnPropertyChanged("SettingsText");
            }
        }
        public string AreasText
        {
            get { return _areasText; }
            set
            {
                _areasText = value;
                OnPropertyChanged("AreasText");
            }
        }
        public string UnlockText
        {
            get { return _unlockText; }
            set
            {
                _unlockText = value;
                OnPropertyChanged("UnlockText");
            }
        }
        public string DataSyncText
        {
            get { return _dataSyncText; }
            set
            {
                _dataSyncText = value;
                OnPropertyChanged("DataSyncText");
            }
        }
        public string SendCollectionsText
        {
            get { return _sendCollectionsText; }
            set
            {
                _sendCollectionsText = value;
                OnPropertyChanged("SendCollectionsText");
            }
        }
        public string RestartServicesText
        {
            get { return _restartServicesText; }
            set
            {
                _restartServicesText = value;
                OnPropertyChanged("RestartServicesText");
            }
        }
        public string RestartSystemText
        {
            get { return _restartSystemText; }
            set
            {
                _restartSystemText = value;
                OnPropertyChanged("RestartSystemText");
            }
        }
        public string ExitOperatorMenuText
        {
            get { return _exitOperatorMenuText; }
            set
            {
                _exitOperatorMenuText = value;
                OnPropertyChanged("ExitOperatorMenuText");
            }
        }
        public string AdminMenuText
        {
            get { return _adminMenuText; }
            set
            {
                _adminMenuText = value;
                OnPropertyChanged("AdminMenuText");
            }
        }
        public string VEInfoText
        {
            get { return _veInfoText; }
            set
            {
                _veInfoText = value;
                OnPropertyChanged("VEInfoText");
            }
        }
        #endregion

        #region Private properties
        SolidColorBrush t1Foreground;
        /// <summary>
        /// Set only through reflection in DisplayCountdownAndProgressBar by the name
        /// "T1Foreground"; renaming any T{i}Foreground property breaks that lookup.
        /// </summary>
        public SolidColorBrush T1Foreground
        {
            get
            {
                return t1Foreground;
            }
            set
            {
                t1Foreground = value;
                OnPropertyChanged("T1Foreground");
            }
        }

        SolidColorBrush t2Foreground;
        public SolidColorBrush T2Foreground
        {
            get
            {
                return t2Foreground;
            }
            set
            {
                t2Foreground = value;
                OnPropertyChanged("T2Foreground");
            }
        }
        SolidColorBrush t3Foreground;
        public SolidColorBrush T3Foreground
        {
            get
            {
                return t3Foreground;
            }
            set
            {
                t3Foreground = value;
                OnPropertyChanged("T3Foreground");
            }
        }

        SolidColorBrush t4Foreground;
        public SolidColorBrush T4Foreground
        {
            get
            {
                return t4Foreground;
            }
            set
            {
                t4Foreground = value;
                OnPropertyChanged("T4Foreground");
            }
        }

        SolidColorBrush t5Foreground;
        public SolidColorBrush T5Foreground
        {
            get
            {
                return t5Foreground;
            }
            set
            {
                t5Foreground = value;
                OnPropertyChanged("T5Foreground");
            }
        }

        string t1CountDown;
        /// <summary>
        /// Also written through reflection, by the name "T1CountDown"; it shows the remaining
        /// seconds, a fixed symbol at zero, or an empty string while the monitor is locked.
        /// </summary>
        public string T1CountDown
        {
            get
            {
                return t1CountDown;
            }
            set
            {
                t1CountDown = value;
                OnPropertyChanged("T1CountDown");
            }
        }

        string t2CountDown;
        public string T2CountDown
        {
            get
            {
                return t2CountDown;
            }
            set
            {
                t2CountDown = value;
                OnPropertyChanged("T2CountDown");
            }
        }

        string t3CountDown;
        public string T3CountDown
        {
            get
            {
                return t3CountDown;
            }
            set
            {
                t3CountDown = value;
                OnPropertyChanged("T3CountDown");
            }
        }

        string t4CountDown;
        public string T4CountDown
        {
            get
            {
                return t4CountDown;
            }
            set
            {
                t4CountDown = value;
                OnPropertyChanged("T4CountDown");
            }
        }

        string t5CountDown;
        public string T5CountDown
        {
            get
            {
                return t5CountDown;
            }
            set
            {
                t5CountDown = value;
                OnPropertyChanged("T5CountDown");
            }
        }

        ObservableCollection<TempatureCountDown> countdownValues;
        /// <summary>
        /// Rebuilt as a new collection on every GetTemperatures call, with one entry per monitor
        /// holding its Id and Shutdown minutes.
        /// </summary>
        public ObservableCollection<TempatureCountDown> CountdownValues
        {
            get
            {
                return countdownValues;
            }
            set
            {
                countdownValues = value;
                OnPropertyChanged("CountdownValues");
            }
        }

        ObservableCollection<TempatureCountDown> countdownValuesFinal;
        /// <summary>
        /// The collection UpdateUI actually ticks; once it has items, the rebuilds of
        /// CountdownValues no longer replace it.
        /// </summary>
        public ObservableCollection<TempatureCountDown> CountdownValuesFinal
        {
            get
            {
                return countdownValuesFinal;
            }
            set
            {
                countdownValuesFinal = value;
                OnPropertyChanged("CountdownValuesFinal");
            }
        }
        #endregion
        #endregion

        #region Construction



        /// <summary>
        /// Stores the services and wires each command to its handler; nothing is read from the
        /// services and no timer runs until ViewLoaded.
        /// </summary>
        public OperatorMenuViewModel(IDeviceService deviceService,
            ITemperatureMonitorService tempMonitorService,
            IMiddlewareService middlewareService,
            ICreditHandlerService creditHandlerService,
            IConfigurationService configurationService,
            ILanguageService languageService,
            IEquipmentRepository repository)
        {
            this.tempMonitorService = tempMonitorService;
            this.deviceService = deviceService;
            this.middlewareService = middlewareService;
            this.configurationService = configurationService;
            this.creditHandlerService = creditHandlerService;
            this.languageService = languageService;
            this.repository = repository;
            AdminMenu = new RelayCommand(() => OpenAdminMenu());
            DataSyncCommand = new RelayCommand(() => DataSync());
            ExitOpMenuCommand = new RelayCommand(() => ExitOpMenu());
            HelpCommand = new RelayCommand(() => Help());
            UnlockCommand = new RelayCommand<string>((tempId) => Unlock(tempId));
            ProductCommand = new RelayCommand(() => ProductScreen());

            RestartCommand = new RelayCommand(() => Restart());
            SendCollectionsCommand = new RelayCommand(() => SendCollections());
            TempatureButtonCommand = new RelayCommand(() => ChangeTempature());
            ViewLoadedCommand = new RelayCommand(() => ViewLoaded());
            ViewUnloadedCommand = new RelayCommand(() => ViewUnloaded());
            CopyToSerialCommand = new RelayCommand(()=>CopyToSerial());
            CopyToTVIDCommand = new RelayCommand(()=>CopyToTVID());
            CopyToNameCommand = new RelayCommand(()=>CopyToName());
            // Both timers are created here without handlers or a start, so constructing the view
            // model never runs RunUpdate or UpdateUI.
            updateTimer = new Timer(3000);
            tForUiUpdate = new Timer(1000);
            SelectedTempature = "F";
            // Starts empty so that the first DisplayCountdownAndProgressBar call adopts
            // CountdownValues and flags its items for their first countdown.
            CountdownValuesFinal = new ObservableCollection<TempatureCountDown>();
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Pulls all the required information from equipment, monitor services and assigns it to the operator menu properties
        /// </summary>
        void ViewLoaded()
        {
            // Each device lookup can return a mock type; the checks below treat a mock as absent
            // hardware.
            var magneticStripeReader = deviceService.GetDevice<IMagneticStripeReader>();
            var nayax = deviceService.GetDevice<INayaxTerminal>();
            var castles = deviceService.GetDevice<ICastlesTerminal>();


            // Empty when there is no activation code, so the UNREGISTERED text then carries only a
            // trailing space.
            var activationCodeText = string.IsNullOrEmpty(middlewareService.ActivationCode) ? "" : $"(Activation Code: {middlewareService.ActivationCode})";

            var configuredName = configurationService.GetValue(SettingNames.NAME);
            // Three cases: with no middleware API key the result is "UNREGISTERED (Activation
            // Code: X)"; with a key and an Unauthorized middleware it is "UNAUTHORIZED " plus the
            // configured name; otherwise it is the configured name alone.
            var kioskName = string.IsNullOrEmpty(configurationService.GetValue(SettingNames.MIDDLEWARE_MIDDLEWAREAPIKEY)) ? $"UNREGISTERED {activationCodeText}" : middlewareService.Unauthorized ? "UNAUTHORIZED " + configuredName : configuredName;

            var creditHandlerClient = configurationService.GetValue(SettingNames.CREDITHANDLER_CLIENT);
            // Local date plus short time, for example a short date followed by a space and
            // "14:05", depending on the current culture.
            CurrentDate = DateTime.Now.Date.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            var tv = deviceService.GetTeamViewerId();
            // Zero means the device service found no ID; otherwise the custom format groups the
            // digits, so 1234567890 becomes "1 234 567 890".
            teamViewerId = tv == 0 ? "Not Installed" : tv.ToString("# 000 000 000");
            KioskNameText = kioskName ?? "";
            KioskTVIDText = $"(TVID: {teamViewerId})";
            CreditHandlerValue = creditHandlerClient;
            SerialNumberValue = SerialNumber.GetMacAddress();
            IPAddressValue = deviceService.GetIpAddress();
            // The order matters: a real reader writes its serial (with the manufacturer serial in
            // parentheses when present), then a real terminal from the next check overwrites that
            // value.
            if (!(magneticStripeReader is MockMagneticStripeReader))
            {
                MSRValue = magneticStripeReader.GetSerialNumber() +
                    (string.IsNullOrEmpty(magneticStripeReader.GetMfgSerialNumber()) ? string.Empty : $" ({magneticStripeReader.GetMfgSerialNumber()})");
            }

            // Only one of the two terminal checks can win; the first terminal is preferred, and
            // the second is consulted only when the first is a mock.
            if (!(castles is MockCastlesTerminal))
            {
                MSRValue = castles.SerialNumber;
            }
            else if (!(nayax is MockNayaxTerminal))
            {
                MSRValue = nayax.GetSerialNumber();
            }

            // Calculated on every load and kept for RunUpdate, which compares each last-event date
            // against it.
            DTDefault = DateTime.MinValue.ToUniversalTime();
            workingText = languageService.GetValue(LanguageKeys.WORKING.ToString());
            // Each status value shows the working text until RunUpdate first replaces it, about
            // three seconds after load.
            DoorStateValue = workingText;
            LastProductUpdateValue = workingText;
            LastCollectionPostedValue = workingText;
            LastHeartbeatText = workingText;
            LastSalePostedValue = workingText;
            PendingTransactionsValue = workingText;
            // Every caption is looked up by the string name of its LanguageKeys member, so they
            // follow the current language whenever the view loads.
            LastHeartbeatLabelText = languageService.GetValue(LanguageKeys.LAST_HEARTBEAT.ToString());
            OperatorMenuText = languageService.GetValue(LanguageKeys.OPERATOR_MENU.ToString());
            InformationText = languageService.GetValue(LanguageKeys.INFORMATION.ToString());
            KioskBuildText = languageService.GetValue(LanguageKeys.KIOSK_BUILD.ToString());
            WindowsVersionText = languageService.GetValue(LanguageKeys.WINDOWS_VERSION.ToString());
            CreditHandlerText = languageService.GetValue(LanguageKeys.CREDIT_HANDLER.ToString());
            SerialNumberText = languageService.GetValue(LanguageKeys.SERIAL_NUMBER.ToString());
            IPText = languageService.GetValue(LanguageKeys.IP.ToString());
            MSRSerialNumberText = languageService.GetValue(LanguageKeys.MAGSTRIPE_SERIAL_NUMBER.ToString());
            DoorStateText = languageService.GetValue(LanguageKeys.DOOR_STATE.ToString());
            LastProductUpdateText = languageService.GetValue(LanguageKeys.LAST_PRODUCT_UPDATE.ToString());
            LastCollectionPostedText = languageService.GetValue(LanguageKeys.LAST_COLLECTION_POSTED.ToString());
            LastSalePostedText = languageService.GetValue(LanguageKeys.LAST_SALE_POSTED.ToString());
            PendingTransactionsText = languageService.GetValue(LanguageKeys.PENDING_TRANSACTIONS.ToString());
            TemperaturesText = languageService.GetValue(LanguageKeys.TEMPERATURES.ToString());
            SettingsText = languageService.GetValue(LanguageKeys.SETTINGS.ToString());
            AreasText = languageService.GetValue(LanguageKeys.AREAS.ToString());
            UnlockText = languageService.GetValue(LanguageKeys.UNLOCK.ToString());
            DataSyncText = languageService.GetValue(LanguageKeys.DATASYNC.ToString());
            SendCollectionsText = languageService.GetValue(LanguageKeys.SEND_COLLECTIONS.ToString());
            RestartServicesText = languageService.GetValue(LanguageKeys.RESTART_SERVICES.ToString());
            RestartSystemText = languageService.GetValue(LanguageKeys.RESTART_SYSTEM.ToString());
            ExitOperatorMenuText = languageService.GetValue(LanguageKeys.EXIT_OPERATOR_MENU.ToString());
            AdminMenuText = languageService.GetValue(LanguageKeys.ADMINISTRATIVE_MENU.ToString());
            VEInfoText = languageService.GetValue(LanguageKeys.VE_INFO_HELP.ToString());

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            KioskBuild = $"Build: {version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            // Reads ReleaseId from the registry; the third argument "1507" is returned when the
            // key exists but has no such value.
            WindowsVersion = $"Windows 10 Build {Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "1507").ToString()}";
            // Every load starts in Fahrenheit, whatever unit was selected before the view was last
            // unloaded.
            SelectedTempature = "F";
            // Called now so readings appear at once rather than on the first timer tick three
            // seconds later.
            GetTemperatures();

            
            // Handlers are attached on every load and removed in ViewUnloaded; the pairing stops
            // repeated loads from stacking duplicate handlers, which would run each tick more than
            // once.
            updateTimer.Elapsed += RunUpdate;
            tForUiUpdate.Elapsed += UpdateUI;
            updateTimer.Start();
            // The 1-second UI timer is not started here; it starts only when this event reports a
            // countdown start.
            tempMonitorService.CountDownStart += TempMonitorService_CountDownStart;
        }

        /// <summary>
        /// Stopping before starting restarts the 1-second cadence, so the first UpdateUI tick after
        /// a new start value comes a full second later.
        /// </summary>
        private void TempMonitorService_CountDownStart(object sender, int e)
        {
            tForUiUpdate.Stop();
            timeStart = e;
            tForUiUpdate.Start();
        }

        /// <summary>
        /// Stops interacting with these fields when the operator exits the view
        /// </summary>
        void ViewUnloaded()
        {
            // Reverses each subscription made in ViewLoaded; tForUiUpdate keeps its own state, but
            // without the handler its ticks no longer reach UpdateUI.
            updateTimer.Elapsed -= RunUpdate;
            tForUiUpdate.Elapsed -= UpdateUI;
            updateTimer.Stop();
            tempMonitorService.CountDownStart -= TempMonitorService_CountDownStart;
        }
        
        /// <summary>
        /// Sends users to the product list control screen
        /// </summary>
        private void ProductScreen()
        {
            // The dialog host picks this up through the messenger; the Notification string is what
            // the receiver matches on, so it must stay in step with that receiver.
            var dialog = new DialogWindowMessage()
            {
                UserControlType = typeof(ProductListControl),
                Notification = "ProductListControl"
            };

            WeakReferenceMessenger.Default.Send(dialog);
        }

        void OpenAdminMenu()
        {
            // Shows the login control first; the dialog closes after 20 * 1000 = 20000 ms if the
            // operator does nothing.
            var dialog = new DialogWindowMessage()
            {
                UserControlType = typeof(LogInControl),
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Timeout = 20 * 1000
                },
                Notification = "OpenAdminMenu"
            };

            WeakReferenceMessenger.Default.Send(dialog);
        }

        /// <summary>
        /// Timeout that runs every 3 seconds and repopulates values except for those that can only be changed in the settings
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        void RunUpdate(object s, EventArgs e)
        {
            // Refreshes only values that change at run time; identity, version and caption text
            // stay as ViewLoaded set them.
            CurrentDate = DateTime.Now.Date.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            IPAddressValue = deviceService.GetIpAddress();
            // Compares with the DTDefault marker; any other date is shown with the default
            // DateTime ToString format of the current culture.
            LastProductUpdateValue = middlewareService.LastProductUpdate == DTDefault
                ? "No Product Updates"
                : middlewareService.LastProductUpdate.ToString();
            // The same marker comparison is used for sales, collections and heartbeat, each with
            // its own "No ... Posted" text.
            var salePosted = repository.GetLastSalePostedDate();
            LastSalePostedValue = salePosted == DTDefault ? "No Sales Posted" : salePosted.ToString();
            var postedCollection = repository.GetLastCollection();
            LastCollectionPostedValue = postedCollection == DTDefault ? "No Collections Posted" : postedCollection.ToString();
            LastHeartbeatText = middlewareService.LastHeartbeat == DTDefault ? "No Heartbeat Posted" : middlewareService.LastHeartbeat.ToString();
            PendingTransactionsValue = creditHandlerService.GetPendingTransactionsCount().ToString();
            // Runs every three seconds, which also replaces CountdownValues with a fresh
            // collection.
            GetTemperatures();
        }

        /// <summary>
        /// Pulls up the help screen that displays version information
        /// </summary>
        void Help()
        {
            // The shared HelpViewModel from the service provider is changed before the dialog is
            // sent, so the help view opens with CompanyInfo off; the dialog closes after 5000 ms.
            App.Current.Services.GetService<HelpViewModel>().CompanyInfo = false;
            var dialog = new DialogWindowMessage()
            {
                UserControlType = typeof(HelpControl),
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Timeout = 5000,
                },
            };

            WeakReferenceMessenger.Default.Send(dialog);
        }

        /// <summary>
        /// pulls all the values of the monitors for temp values, time shutdown, and locks and coverts it to the proper value string
        /// </summary>
        #region Tempature/Security Monitor functions

        public void GetTemperatures()
        {
            // Constants for the Fahrenheit to Celsius formula C = (F - 32) * 5 / 9.
            const int fahrenheitOffset = 32;
            const int celsiusDegrees = 5;
            const int fahrenheitDegrees = 9;
            
            // Setting and area texts for monitors 1 to 5 are rebuilt on every call, so
            // configuration changes show up on the next tick.
            T1Setting = TempMonitorToString(1);
            T2Setting = TempMonitorToString(2);
            T3Setting = TempMonitorToString(3);
            T4Setting = TempMonitorToString(4);
            T5Setting = TempMonitorToString(5);

            T1Area = TempMonitorAreasToString(1);
            T2Area = TempMonitorAreasToString(2);
            T3Area = TempMonitorAreasToString(3);
            T4Area = TempMonitorAreasToString(4);
            T5Area = TempMonitorAreasToString(5);

            // Each line reads the Locked flag of the monitor with that exact Id from the monitor
            // list, which is queried afresh on every call.
            T1Unlock = tempMonitorService.TemperatureMonitors.Where(x => x.Id == 1).FirstOrDefault().Locked ? Visibility.Visible : Visibility.Hidden;
            T2Unlock = tempMonitorService.TemperatureMonitors.Where(x => x.Id == 2).FirstOrDefault().Locked ? Visibility.Visible : Visibility.Hidden;
            T3Unlock = tempMonitorService.TemperatureMonitors.Where(x => x.Id == 3).FirstOrDefault().Locked ? Visibility.Visible : Visibility.Hidden;
            T4Unlock = tempMonitorService.TemperatureMonitors.Where(x => x.Id == 4).FirstOrDefault().Locked ? Visibility.Visible : Visibility.Hidden;
            T5Unlock = tempMonitorService.TemperatureMonitors.Where(x => x.Id == 5).FirstOrDefault().Locked ? Visibility.Visible : Visibility.Hidden;

            temps = new Dictionary<int, decimal?>();
            // Readings come back keyed by monitor Id; the code below indexes keys 1 to 5 directly.
            temps = tempMonitorService.GetTemperatures();
            // A new collection is built on every call, so the countdown minutes match the current
            // Shutdown setting of each monitor.
            CountdownValues = new ObservableCollection<TempatureCountDown>();
            foreach (var mon in tempMonitorService.TemperatureMonitors)
            {
                var temp = new TempatureCountDown
                {
                    Id = mon.Id,
                    CountDown = mon.Shutdown
                };
                CountdownValues.Add(temp);
            }

            decimal? t1, t2, t3, t4, t5;
            // Service readings are taken as Fahrenheit; for example 41 gives (41 - 32) * 5 / 9 = 5
            // in Celsius, while a null reading stays null through the lifted decimal arithmetic.
            if (SelectedTempature == "C")
            {
                t1 = (temps[1] - fahrenheitOffset) * celsiusDegrees / fahrenheitDegrees;
                t2 = (temps[2] - fahrenheitOffset) * celsiusDegrees / fahrenheitDegrees;
                t3 = (temps[3] - fahrenheitOffset) * celsiusDegrees / fahrenheitDegrees;
                t4 = (temps[4] - fahrenheitOffset) * celsiusDegrees / fahrenheitDegrees;
                t5 = (temps[5] - fahrenheitOffset) * celsiusDegrees / fahrenheitDegrees;
            }
            else
            {
                t1 = temps[1];
                t2 = temps[2];
                t3 = temps[3];
                t4 = temps[4];
                t5 = temps[5];
            }

            // Raw strings keep every decimal digit of the converted value, unlike the rounded
            // T1Temp text below.
            T1 = t1.ToString();
            T2 = t2.ToString();
            T3 = t3.ToString();
            T4 = t4.ToString();
            T5 = t5.ToString();

            // The null-coalescing fallback keeps the bound text non-null even when OffText itself
            // is unset.
            T1Temp = DisplayTemp(t1) ?? "";
            T2Temp = DisplayTemp(t2) ?? "";
            T3Temp = DisplayTemp(t3) ?? "";
            T4Temp = DisplayTemp(t4) ?? "";
            T5Temp = DisplayTemp(t5) ?? "";
        }

        /// <summary>
        /// Runs after each UpdateUI pass: it adopts the countdown collection once, then sets the
        /// color of each monitor's reading and its countdown text through reflection.
        /// </summary>
        private void DisplayCountdownAndProgressBar()
        {
            // Gets the Counter for each Temperature Monitor and 
            // prints them onto screen as we itterate through our for loop            
            if (temps != null)
            {
                // If our CountDown values collection is empty, implement it
                // into our Final CountDown Values.
                if(CountdownValuesFinal.Count == 0)
                {                    
                    // The two properties now share one collection object, and each item is flagged
                    // so that UpdateUI computes its starting seconds on the next tick.
                    CountdownValuesFinal = CountdownValues;
                    foreach(var item in CountdownValuesFinal)
                    {
                        item.isFirstCountdown = true;
                        item.isAddingTimer = true;
                    }
                }


                // Relies on the readings being keyed 1 to Count, because only T1 to T5 properties
                // exist to receive the values.
                for (var i = 1; i <= temps.Count; i++)
                {
                    // Getting Properties based off string...              
                    var propertyString = $"T{i}Foreground";
                    var propertyStringCountDown = $"T{i}CountDown";
                    // GetProperty returns null when no property has that name, so these names must
                    // match the public T{i}Foreground and T{i}CountDown properties exactly.
                    PropertyInfo Property = typeof(OperatorMenuViewModel).GetProperty(propertyString);
                    PropertyInfo PropertyCountDown = typeof(OperatorMenuViewModel).GetProperty(propertyStringCountDown);

                    // We need to get the max temperature (grab from TemperatureMonitors list) so we are able to compare
                    // the temperature and check if it is above or below the value.
                    TemperatureMonitor tempMon = tempMonitorService.TemperatureMonitors.Where(x => x.Id == i && x.Max > 0).FirstOrDefault();

                    // Invoke runs this block synchronously on the UI thread, because the Timer
                    // raises its Elapsed event on a thread-pool thread and the brushes are created
                    // here.
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        // If we exist, and we are above the max, set foreground to red and show the countdown.
                        // Without a monitor and without a reading, set foreground to black.
                        // Otherwise, set foreground to green
                        if (tempMon != null && tempMon.Max < temps[i])
                        {
                            // Values are set on the OperatorMenuViewModel instance the service
                            // provider returns, not explicitly on this instance.
                            Property.SetValue(App.Current.Services.GetService<OperatorMenuViewModel>(), new SolidColorBrush(Colors.Red));
                         
                            foreach(var thermos in CountdownValuesFinal)
                            {
                                if(thermos.Id == i)
                                {
                                    if(!tempMon.Locked)
                                    {                                                                                                   
                                        // An unlocked monitor over its limit shows its remaining
                                        // seconds, or a fixed symbol string once the count reaches
                                        // exactly zero.
                                        PropertyCountDown.SetValue(App.Current.Services.GetService<OperatorMenuViewModel>(), thermos.CountDownSeconds == 0 ? "\U0001F551" : $"{thermos.CountDownSeconds}");
                                    }
                                    else
                                    {
                                        PropertyCountDown.SetValue(App.Current.Services.GetService<OperatorMenuViewModel>(), string.Empty);
                                    }
                                }                                
                            }
                        }
                        else if (tempMon == null && !temps[i].HasValue)
                        {
                            // Black marks a slot with no configured monitor and no reading; a null
                            // reading comparing against Max is always false, so it never reaches
                            // the red branch.
                            Property.SetValue(App.Current.Services.GetService<OperatorMenuViewModel>(), new SolidColorBrush(Colors.Black));
                        }
                        else
                        {
                            // Green covers every remaining case, including a monitor at or under
                            // its Max and a reading without a monitor configured with a positive
                            // Max.
                            Property.SetValue(App.Current.Services.GetService<OperatorMenuViewModel>(), new SolidColorBrush(Colors.Green));                            
                        }
                    });
                }                            
            }           
        }

        /// <summary>
        /// When the timer hits its timeout every 1 second, check if we are within parameters
        /// If we are assign the values to new temperature count down value, otherwise
        /// set the seconds to the start value, then display the values.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateUI(object sender, ElapsedEventArgs e)
        {
            // Go through each temperature count down in our list
            foreach (var item in CountdownValuesFinal)
            {
                // If we are within our intial range and we havent already done our math, add the value with the equation
                if (item.isFirstCountdown)
                {
                    // Only the first tick after adoption computes the start value; for example
                    // Shutdown 5 and timeStart 45 give (5 - 1) * 60 + 45 = 285 seconds, and each
                    // later tick subtracts one.
                    if (item.isAddingTimer)
                    {
                        // Note that the very first UpdateUI tick finds CountdownValuesFinal empty,
                        // so this calculation happens on the tick after
                        // DisplayCountdownAndProgressBar adopts the collection.
                        item.CountDownSeconds = (item.CountDown - 1) * 60;
                        item.CountDownSeconds = item.CountDownSeconds + timeStart;
                        item.isAddingTimer = false;
                    }
                    else
                    {
                        // decrement down 1 second
                        item.CountDownSeconds -= 1;
                    }

                    // if our intial value is a 1, then we know we need to stop changing values,
                    // and set our flag accordingly
                    if(timeStart == 1)
                    {
                        // The check reads the current timeStart on every tick, so a new
                        // CountDownStart value of 1 ends the first countdown for every item on its
                        // next tick.
                        item.isFirstCountdown = false;
                    } 

                }
                else
                {   // We have at this point reached the limit, so set our timer to the start value...                
                    // After the first countdown ends, each tick shows timeStart itself, which the
                    // CountDownStart handler keeps current.
                    item.CountDownSeconds = timeStart;                    
                }
            }
            // Colors and countdown text are refreshed after every tick, using the readings that
            // RunUpdate last stored in temps.
            DisplayCountdownAndProgressBar();
         
        }

        /// <summary>
        /// Converts the monitors temp and shutdown setting to a a readable string
        /// </summary>
        string TempMonitorToString(int id)
        {
            // "N/A" is returned for any Id with no monitor whose Max is above zero.
            string label = "N/A";

            // A Max of zero or less counts as not configured, here and in TempMonitorAreasToString
            // and DisplayCountdownAndProgressBar.
            var tm = tempMonitorService.TemperatureMonitors.Where(x => x.Id == id && x.Max > 0).FirstOrDefault();

            if (tm != null)
            {
               // The text always uses °F, whatever unit is selected for the readings; Max 41 with
               // Shutdown 30 gives "41°F - 30 min".
               label = $"{tm.Max}°F - {tm.Shutdown} min";
            }

            return label;
        }

        /// <summary>
        /// Retrives the names of the areas the temp sensor has included
        /// </summary>
        string TempMonitorAreasToString(int id)
        {
            string names = string.Empty;

            var tm = tempMonitorService.TemperatureMonitors.Where(x => x.Id == id && x.Max > 0).FirstOrDefault();

            if (tm != null)
            {
                if (tm.AreaNames.Any())
                {
                    // Names are joined in list order, so areas A and B show as "A, B".
                    names = string.Join(", ", tm.AreaNames);
                }
            }

            return names;
        }
        #endregion

        /// <summary>
        /// Changes the temperature values from f to c depending on what the current temp is set to
        /// </summary>
        void ChangeTempature()
        {
            // Toggles between the two units and redraws at once, so the operator does not wait for
            // the next three-second tick.
            if (SelectedTempature == "C")
            {
                SelectedTempature = "F";
            }
            else
            {
                SelectedTempature = "C";
            }
            GetTemperatures();
        }

        /// <summary>
        /// Converts the value from the sensor to a reading in F or C
        /// </summary>
        string DisplayTemp(decimal? temp)
        {
            // Callers pass values already converted by GetTemperatures; this method only picks the
            // suffix and rounding.
            string temperature;
            if (!temp.HasValue)
            {
                temperature = OffText;
            }
            else if (SelectedTempature == "C")
            {
                // The "#.#" custom format rounds to one decimal place, so 38.25 becomes "38.3°C".
                temperature = string.Format("{0:#.#°C}", temp.Value);
            }
            else
            {
                temperature = string.Format("{0:#.#°F}", temp.Value);
            }
            return temperature;
        }

        /// <summary>
        /// Unlocks a temp sensor shutting off its countdown timer
        /// </summary>
        void Unlock(string tempId)
        {
            // int.Parse throws a FormatException when the command parameter is not numeric; the Id
            // is passed to the service, which clears that monitor's lock.
            tempMonitorService.ResetTempSensorLock(int.Parse(tempId));

            // Restarting the timer realigns the one-second ticks with the moment of the unlock.
            tForUiUpdate.Stop();
            tForUiUpdate.Start();
            // Our stopwatch gets reset when we pre-emptively unlock a temp sensor...
            // So we have to account for that and reset our flags accordingly so we dont
            // end up with countdowns that get re-counted.
            foreach (var item in CountdownValuesFinal)
            {
                // Clearing the flag moves this monitor's item to the branch in UpdateUI that shows
                // timeStart, so its first countdown is not computed again.
                if (item.Id == int.Parse(tempId))
                {
                    item.isFirstCountdown = false;
                }
            }

        }

        /// <summary>
        /// Opens a warning page that notifies the operator a kiosk product refresh is taking place and updates the products and ads
        /// </summary>
        void DataSync()
        {
            // The processing dialog is sent before the updates start; it closes after 15 * 1000 =
            // 15000 ms on its own.
            var dialog = new DialogWindowMessage()
            {
                UserControlType = typeof(OperatorMenuProcessingControl),
            
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Timeout = 15 * 1000,
                },                  

                Notification = "UpdateProducts"
            };
            WeakReferenceMessenger.Default.Send(dialog);
            // The four updates run one after another on the calling thread, in this order.
            middlewareService.UpdateProducts();
            middlewareService.UpdateAdvertisements();
            middlewareService.UpdateMetadata();
            middlewareService.UpdateWeather();
        }

        /// <summary>
        /// Opens a warning page that notifies the operator a collection posting has been made
        /// </summary>
        public void SendCollections()
        {
            // The processing dialog is sent first and closes after 3000 ms.
            var dialog = new DialogWindowMessage()
            {
                UserControlType = typeof(OperatorMenuProcessingControl),
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Timeout = 3 * 1000,
                },
                Notification = "SubmitCollections"
            };
            WeakReferenceMessenger.Default.Send(dialog);

            // SEND COLLECTIONS....
            // Verification of collections found in rules service upon insertion of collection
            var lastCollectionDate = repository.GetLastCollection();
            // The date captured just before this call is compared with the one read afterwards; an
            // unchanged date is taken to mean nothing was posted, so the check only sees changes
            // made before PostCollection returns.
            middlewareService.PostCollection();
            //Compares the last posted collection with the current date to see if a collection was entered
            if (lastCollectionDate == repository.GetLastCollection())
            {
                // A second dialog follows the processing one and closes after 2000 ms.
                dialog = new DialogWindowMessage()
                {
                    UserControlType = typeof(NoCollectionsPostedControl),
                    DialogTimeout = new DialogTimeoutMessage()
                    {
                        Timeout = 2 * 1000,
                    },
                    Notification = "NoCollectionsPosted"
                };
                WeakReferenceMessenger.Default.Send(dialog);
            }

        }

        /// <summary>
        /// Opens a warning page that notifies the operator a restart is about to take place
        /// </summary>
        void Restart()
        {
            // Only asks for confirmation; the restart itself is left to the receiver of the
            // "ShowConfirmation" notification, and the dialog's timeout is named
            // "ConfirmationTimeout" with 15000 ms.
            var dialog = new DialogWindowMessage()
            {
                UserControlType = typeof(RestartConfirmationControl),             
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Name = "ConfirmationTimeout",
                    Timeout = 15 * 1000,
                },
                Notification = "ShowConfirmation"
            };            

            WeakReferenceMessenger.Default.Send(dialog);
        }

        /// <summary>
        /// Exits the operator menu view
        /// </summary>
        void ExitOpMenu()
        {
            // Sends an OperatorMenuMessage instead of a dialog message, so a different recipient
            // handles leaving the menu.
            var dialog = new OperatorMenuMessage()
            {
                Notification = "ExitMenu"
            };

            WeakReferenceMessenger.Default.Send(dialog);
        }

        void CopyToSerial()
        {
            // The null-coalescing fallback gives Clipboard.SetText an empty string instead of
            // null.
            Clipboard.SetText(SerialNumberValue?? "");
        }

        void CopyToName()
        {
            // A non-empty activation code takes precedence over the displayed kiosk name, so an
            // unregistered kiosk copies its code rather than the "UNREGISTERED" text.
            string name = KioskNameText ?? "";
            if (!string.IsNullOrEmpty(middlewareService.ActivationCode))
            {
                name = middlewareService.ActivationCode ?? "";
            }
            else
            {
                name = KioskNameText ?? "";
            }
            Clipboard.SetText(name);
        }
        void CopyToTVID()
        {
            // Copies the formatted text, including the digit grouping or "Not Installed", exactly
            // as ViewLoaded built it.
            Clipboard.SetText(teamViewerId ?? "");
        }

        #endregion

    }
}
