/*
 * Fills the data usage screen on each load. Labels come from the language service. The rows come
 * from the middleware client's network usage call, which runs off the UI thread and is copied into
 * Usage on the dispatcher. Unloading empties the rows, and Back sends a message asking for the
 * admin main menu.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using Service.Middleware;
using Service.Middleware.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk.ViewModel
{
    // The admin data usage screen: the kiosk's network use per day, as the back office reports it (api/networkusage).
    public class AdminDataUsageViewModel : ObservableObject
    {
        private readonly IConfigurationService configurationService;
        private readonly ILanguageService languageService;
        private string titleText;
        private string dateText;
        private string sentText;
        private string receivedText;
        private string backText;

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand BackCommand { get; private set; }

        /// <summary>
        /// Only changed on the UI thread, because WPF expects a bound ObservableCollection to
        /// change on the dispatcher thread; the background fetch reaches it through the dispatcher.
        /// </summary>
        public ObservableCollection<StatsDTO> Usage { get; } = new ObservableCollection<StatsDTO>();

        public string TitleText
        {
            get => titleText;
            set => SetProperty(ref titleText, value);
        }

        public string DateText
        {
            get => dateText;
            set => SetProperty(ref dateText, value);
        }

        public string SentText
        {
            get => sentText;
            set => SetProperty(ref sentText, value);
        }

        public string ReceivedText
        {
            get => receivedText;
            set => SetProperty(ref receivedText, value);
        }

        public string BackText
        {
            get => backText;
            set => SetProperty(ref backText, value);
        }

        public AdminDataUsageViewModel(IConfigurationService configurationService, ILanguageService languageService)
        {
            this.configurationService = configurationService;
            this.languageService = languageService;

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            BackCommand = new RelayCommand(Back);
        }

        private void ViewLoaded()
        {
            // Labels are read again on every load, so a language change between visits shows on
            // the next one.
            TitleText = languageService.GetValue("DATAUSAGE");
            DateText = languageService.GetValue("DATE");
            SentText = languageService.GetValue("DATA_SENT");
            ReceivedText = languageService.GetValue("DATA_RECEIVED");
            BackText = languageService.GetValue("BACK");

            string uri = configurationService.GetValue(SettingNames.MIDDLEWARE_MIDDLEWAREURI);
            // A missing API key becomes an empty string. A missing address skips the fetch
            // entirely, which leaves Usage empty.
            string apiKey = configurationService.GetValue(SettingNames.MIDDLEWARE_MIDDLEWAREAPIKEY) ?? string.Empty;
            string name = configurationService.GetValue(SettingNames.NAME);
            if (!string.IsNullOrEmpty(uri))
            {
                // The request runs on the thread pool so the UI thread is not held while it waits.
                Task.Run(() =>
                {
                    // A new client is created on each load. A null answer is tolerated by the copy
                    // below, which then just empties Usage.
                    List<StatsDTO> usage = new MiddlewareClient(uri, apiKey).GetNetworkUsage(null, name);
                    // A fetch of an earlier visit may answer late: the rows are those of the last answer
                    Application.Current.Dispatcher.Invoke(() => { Usage.Clear(); usage?.ForEach(Usage.Add); });
                });
            }
        }

        private void ViewUnloaded()
        {
            // Emptying on unload means the next visit shows no rows until its own fetch answers,
            // instead of the previous visit's rows.
            Usage.Clear();
        }

        private void Back()
        {
            // The message names the main menu control and the GotoMainMenu notification; the
            // navigation is left to whoever receives AdministrativeMenuMessage.
            WeakReferenceMessenger.Default.Send(new AdministrativeMenuMessage { UserControlType = typeof(AdminMainMenuControl), Notification = "GotoMainMenu" });
        }
    }
}
