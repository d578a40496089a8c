/*
 * Runs the kiosk screen saver as a slideshow: it loads advertisements from the equipment
 * repository, builds one WPF Grid per slide into DisplayContent, and moves to the next slide on a
 * timer. Control runs in a loop: the one-shot delayTimer fires GetNextDisplay, which picks a
 * VengoLibrary ad for a configured share of slots, or else the next local ad or the logo, and
 * CreateAdDisplay builds that slide. AdvertisementDisplayed then adds a coloured banner whose
 * fade-out storyboard, when it completes, calls EndOfDisplay to restart delayTimer and advance
 * CurrentAdIndex. Videos delay the banner until MediaOpened so that the slide lasts as long as the
 * clip, and VengoLibrary videos also report playback progress, polled once a second. ViewLoaded
 * must run before any slide is built, because it creates the colour sets, the banner text and the
 * vengo object and starts the first countdown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModel;
using DataModel.Repositories;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using Service.Middleware;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Vengo;

namespace Ui.Kiosk
{
    /// <summary>
    /// Timer and middleware callbacks go through Dispatcher.Invoke before touching slide state, so
    /// the WPF elements built here are only created and changed on the UI thread.
    /// </summary>
    public class ScreenSaverViewModel : ObservableObject
    {
        private readonly Logger logger = LogManager.GetCurrentClassLogger();
        #region Private Members

        /// <summary>
        /// Local slides as filtered by LoadPromos; CurrentAdIndex indexes into this list and is
        /// allowed to equal its Count, which stands for the logo slide at the end of each cycle.
        /// </summary>
        private List<Advertisement> ads;
        private Random random = new Random();
        /// <summary>
        /// Fade-out storyboard of the current slide's banner; its Completed event is what ends the
        /// slide.
        /// </summary>
        private Storyboard BannerStory;
        private Grid _displayContent;
        private double actualHeight;
        private double actualWidth;
        /// <summary>
        /// One-shot 3 second gap between the end of one slide and the start of the next; Elapsed
        /// fires on a thread-pool thread.
        /// </summary>
        private Timer delayTimer;
        private ColorSet defaultColorSet;
        /// <summary>
        /// Banner colours rotated per slide by CurrentColorSetIndex: key 0 comes from application
        /// resources, 1 is white on black text, 2 is black on white text.
        /// </summary>
        private Dictionary<int, ColorSet> colorSets;
        private MediaElement videoContent;
        /// <summary>
        /// Polls video position once a second to send quartile tracking; only created for
        /// VengoLibrary videos.
        /// </summary>
        private DispatcherTimer videoTimer;
        private double videoVolume;


        /// <summary>
        /// Incremented once per GetNextDisplay call, even when it fails; its value mod 10 decides
        /// whether that slot goes to VengoLibrary.
        /// </summary>
        private int displayCount;
        private int CurrentAdIndex;
        /// <summary>
        /// Copy of CurrentAdIndex taken when a slide starts; StoryCompleted compares the two to see
        /// whether the index moved while the slide was showing.
        /// </summary>
        private int LastPromoIndex;
        private int CurrentColorSetIndex;
        /// <summary>
        /// Seconds an image slide stays up before its banner starts fading.
        /// </summary>
        private const int MAX_DISPLAY_TIME = 15;
        /// <summary>
        /// Seconds used both for the banner's slide-in and fade-out animations and as the delay
        /// before the slide-in starts.
        /// </summary>
        private const int PROMO_ANIMATION_DURATION = 2;
        private const int MAX_LOGO_WIDTH = 500;


        //Vengo Globals
        private string BannerMessage;
        /// <summary>
        /// Read once per ViewLoaded from configuration; when false, vengo stays null and every slot
        /// shows local content.
        /// </summary>
        private bool vengoEnabled;
        /// <summary>
        /// Number of VengoLibrary slots out of each 10 displays; with the default 8, displayCount
        /// values ending in 0 to 7 request a VengoLibrary ad and those ending in 8 or 9 show local
        /// content.
        /// </summary>
        private int vengoRatio;
        private VengoLibrary vengo;
        /// <summary>
        /// Failed download count per media file id; created in the constructor, so counts survive
        /// unloading and reloading the view.
        /// </summary>
        private Dictionary<String, int> vengoFailed;


        //Globals used for the duration of the advertisement
        private VAST vast;
        /// <summary>
        /// Set only while a VengoLibrary ad is showing and cleared by ClearEvents;
        /// AdvertisementDisplayed and StoryCompleted send tracking only when it is non-empty.
        /// </summary>
        private string adId;
        private string creativeId;
        /// <summary>
        /// One flag per tracking event, so that each event is sent at most once per video;
        /// ClearEvents resets them for the next VengoLibrary video.
        /// </summary>
        private bool videoStart;
        private bool videoFirstQuartile;
        private bool videoMidpoint;
        private bool videoThirdQuartile;


        #endregion

        #region Commands

        public ICommand IndexPromoCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// Root element of the current slide; it is replaced with a new Grid on every
        /// CreateAdDisplay and raises PropertyChanged so that the view swaps it in.
        /// </summary>
        public Grid DisplayContent
        {
            get { return _displayContent; }
            set
            {
                _displayContent = value;
                OnPropertyChanged("DisplayContent");
            }
        }

        /// <summary>
        /// CreateAdDisplay reads this and ActualWidth each time it builds a slide, so a size change
        /// takes effect from the next slide.
        /// </summary>
        public double ActualHeight
        {
            get { return actualHeight; }
            set
            {
                actualHeight = value;
                OnPropertyChanged("ActualHeight");
            }
        }

        public double ActualWidth
        {
            get { return actualWidth; }
            set
            {
                actualWidth = value;
                OnPropertyChanged("ActualWidth");
            }
        }
        #endregion
     
        #region DI

        private IMiddlewareService middlewareService;
        private IEquipmentRepository equipmentRepository;
        private IConfigurationService configuration;
        private ILanguageService languageService;

        public ScreenSaverViewModel(IMiddlewareService middlewareService, IEquipmentRepository equipmentRepository, IConfigurationService configurationService, ILanguageService languageService)
        {
            this.middlewareService = middlewareService;
            this.equipmentRepository = equipmentRepository;
            this.configuration = configurationService;
            this.languageService = languageService;

            // AutoReset false makes each Start give exactly one Elapsed, so the slideshow only
            // moves on when EndOfDisplay or IndexAd starts the timer again.
            delayTimer = new Timer { Interval = 3000, AutoReset = false };
            // The command parameter is a direction string handled by IndexAd.
            IndexPromoCommand = new RelayCommand<string>(IndexAd);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            vengoFailed = new Dictionary<string, int>();
        }

        #endregion

        /// <summary>
        /// Sets up everything a slide needs and starts the first 3 second countdown; event
        /// subscriptions made here are removed in ViewUnloaded, so each load and unload pair leaves
        /// one handler of each kind.
        /// </summary>
        private void ViewLoaded()
        {
            colorSets = new Dictionary<int, ColorSet>()
            {
                {
                    0, new ColorSet()
                    {
                        Primary = Application.Current.FindResource("ScreenSaverBannerColor") as SolidColorBrush,
                        Secondary = Application.Current.FindResource("ScreenSaverBannerFont") as SolidColorBrush
                    }
                },
                {
                    1, new ColorSet()
                    {
                        Primary = Brushes.White,
                        Secondary = Brushes.Black
                    }
                },
                {
                    2, new ColorSet()
                    {
                        Primary = Brushes.Black,
                        Secondary = Brushes.White
                    }
                }
            };


            // Banner text is fetched once per load and upper-cased; a language change shows up
            // only on the next load.
            BannerMessage = languageService.GetValue("SCREEN_SAVER_MESSAGE").ToUpper();
            LoadPromos();

            delayTimer.Elapsed += DelayTimeCompleted;
            delayTimer.Start();
            

            middlewareService.AdvertisementUpdate += MiddlewareService_AdvertisementUpdate;

            // Stored as a decimal setting and cast to double for MediaElement.Volume, whose range
            // is 0 to 1; the default 0 plays videos muted.
            videoVolume = (double)configuration.GetValue(SettingNames.SCREENSAVER_VOLUME, 0m);

            vengoEnabled = configuration.GetValue(SettingNames.VENGO_ENABLED, false);
            if (vengoEnabled)
            {
                vengoRatio = configuration.GetValue(SettingNames.VENGO_RATIO, 8);
                string _vengoUri = configuration.GetValue(SettingNames.VENGO_URI);
                string _orgId = configuration.GetValue(SettingNames.VENGO_ORGID);
                string _adUnitId = configuration.GetValue(SettingNames.VENGO_ADUNITID);

                vengo = new VengoLibrary(_vengoUri, _orgId, _adUnitId);
            }
        }

        /// <summary>
        /// ResetAds stops the timer and clears the slide before the handlers are detached, so no
        /// pending slide is left running after unload.
        /// </summary>
        private void ViewUnloaded()
        {
            ResetAds();

            delayTimer.Elapsed -= DelayTimeCompleted;
            middlewareService.AdvertisementUpdate -= MiddlewareService_AdvertisementUpdate;
        }

        /// <summary>
        /// Reloads the local ad list on the UI thread when the middleware reports new
        /// advertisements; the next GetNextDisplay uses the new list.
        /// </summary>
        private void MiddlewareService_AdvertisementUpdate(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                LoadPromos();
            });
        }

        /// <summary>
        /// Marshals the timer callback onto the UI thread, because GetNextDisplay creates WPF
        /// elements.
        /// </summary>
        private void DelayTimeCompleted(object sender, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                GetNextDisplay();
            });
        }

        /// <summary>
        /// Keeps every HtmlMenu ad, Image ads only when flagged ScreenSaver, and Video ads only
        /// inside their date window, where a null StartDate or EndDate leaves that side open. Each
        /// kept ad's file gets LastAccessed set to now and is written back with one upsert per ad
        /// on every reload.
        /// </summary>
        private void LoadPromos()
        {
            ads = equipmentRepository.GetAdvertisements().Where(p => ((p.AdvertisementType == AdvertisementTypes.HtmlMenu) ||
                (p.AdvertisementType == AdvertisementTypes.Image && p.ScreenSaver) ||
                (p.AdvertisementType == AdvertisementTypes.Video && ((p.StartDate == null || p.StartDate < DateTime.Now) && (p.EndDate == null || p.EndDate > DateTime.Now))))).ToList();

            ads.ForEach(x => x.DataFile.LastAccessed = DateTime.Now);
            ads.ForEach(x => equipmentRepository.UpsertAdvertisement(x));
        }
        /// <summary>
        /// Resolves the first media file of the first inline ad in the VAST response into an
        /// Advertisement, using the cached DataFile with that media id or downloading and caching
        /// it. Returns null when there is no ad, when no file can be had, when the MIME type is not
        /// mapped, or when any step throws, such as a cast or index error from a differently shaped
        /// response.
        /// </summary>
        private Advertisement GetVengoMedia(VAST vast)
        {
            Advertisement advertisement = null;
            try
            {
                if (vast.Ad != null)
                {
                    VASTADInLine inLine = (VASTADInLine)vast.Ad[0].Item;
                    VASTADInLineCreativeLinear linear = (VASTADInLineCreativeLinear)inLine.Creatives[0].Item;
                    string mediaUri = linear.MediaFiles[0].Value;
                    string guid = linear.MediaFiles[0].id;

                    DataFile dataFile = equipmentRepository.GetDataFile(guid);
                    if (dataFile == null)
                    {
                        int fail=0;
                        // When the id has no entry, TryGetValue leaves fail at 0, so a new media
                        // id always gets a download attempt.
                        vengoFailed.TryGetValue(guid, out fail);
                        // Downloads stop after four failures: failures one to four are counted on
                        // this branch, and from then on each request only raises the count and
                        // logs it, so the log shows attempts 5, 6 and so on.
                        if (fail < 4)
                        {

                            logger.Info($"Vengo media ({guid}) not in Database - Downloading");
                            byte[] mediaData = vengo.AdMedia(mediaUri);
                            if (mediaData != null)
                            {
                                dataFile = new DataFile
                                {
                                    Id = guid,
                                    Data = mediaData,
                                    LastAccessed = DateTime.Now,
                                    Created = DateTime.Now
                                };
                                equipmentRepository.UpsertDataFile(dataFile);
                                logger.Info($"Vengo media ({guid}) added to Database");
                            }
                            else
                            {
                                vengoFailed[guid] = ++fail;
                            }
                        }
                        else
                        {
                            if(fail==0)
                            {
                                vengoFailed.Add(guid, ++fail);
                            }
                            else
                            {
                                vengoFailed[guid] = ++fail;
                            }
                            logger.Error($"Vengo media failed to download {guid} @ {mediaUri} Attempt: {fail}");
                        }
                    }
                    else
                    {
                        logger.Info($"Vengo media cache loaded {guid} @ {mediaUri}");
                        // A cache hit refreshes LastAccessed and writes it back, the same way
                        // LoadPromos does for local ads.
                        dataFile.LastAccessed = DateTime.Now;
                        equipmentRepository.UpsertDataFile(dataFile);                       
                    }

                    if (dataFile != null)
                    {
                        string mimeType = linear.MediaFiles[0].type;
                        AdvertisementTypes? playsByType = null;

                        // Only MP4 video and JPEG image are playable; any other type is logged and
                        // the method returns null even though the file was cached.
                        switch (mimeType)
                        {
                            case "video/mp4":
                                playsByType = AdvertisementTypes.Video;
                                break;
                            case "image/jpeg":
                                playsByType = AdvertisementTypes.Image;
                                break;
                            default:
                                logger.Error($"Unknown mimeType: {mimeType}");
                                break;
                        }

                        if (playsByType != null)
                        {
                            // Built as a full-screen screen saver ad so that CreateAdDisplay takes
                            // the full-width layout with no title or description text.
                            advertisement = new Advertisement()
                            {
                                Title = "Vengo " + mimeType,
                                DataFile = dataFile,
                                DataFileGuid = dataFile.Id,
                                ScreenSaver = true,
                                FullScreen = true,
                                AdvertisementType = playsByType.Value
                            };

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }

            return advertisement;
        }
        /// <summary>
        /// Chooses and builds the next slide. Every failure falls back to the logo slide, and
        /// displayCount advances in all cases so the VengoLibrary share keeps rotating.
        /// </summary>
        private void GetNextDisplay()
        {
            try
            {

                if (vengoEnabled && (displayCount % 10) < vengoRatio)
                {
                    logger.Info($"GetNextDisplay - Get Vengo {displayCount} % {vengoRatio}");
                    // The response is kept in the vast field, which CreateAdDisplay checks to
                    // attach video tracking and ClearEvents checks to reset it.
                    vast = vengo.AdRequest();
                    Advertisement adVengo = GetVengoMedia(vast);
                    logger.Info("Vengo Vast - video downloaded");

                    if (vast != null && adVengo != null)
                    {
                        // Ad and creative ids come from the same first ad and first creative that
                        // GetVengoMedia used for the media file.
                        adId = vast.Ad[0].id;
                        VASTADInLine inLine = (VASTADInLine)vast.Ad[0].Item;
                        VASTADInLineCreative creative = inLine.Creatives[0];
                        creativeId = creative.id;
                        CreateAdDisplay(adVengo);

                    }
                    else
                    {
                        // Cleared so that the logo slide is not treated as a VengoLibrary ad by
                        // CreateAdDisplay or ClearEvents.
                        vast = null;
                        CreateAdDisplay(displayLogo: true);
                        logger.Error("Unable to load Vengo - showing default slide");
                    }
                    // Taken on VengoLibrary slots as well; EndOfDisplay still advances
                    // CurrentAdIndex after such a slide, so local ads move on too.
                    LastPromoIndex = CurrentAdIndex;

                }
                else
                {

                    if (ads.Any())
                    {
                        // The index equals Count after the last ad, which yields one logo slide
                        // and a list reload per cycle; with 3 ads the order is 0, 1, 2, logo, then
                        // 0 again.
                        if (CurrentAdIndex < ads.Count())
                        {
                            Advertisement personalAd = ads.ElementAtOrDefault(CurrentAdIndex);
                            CreateAdDisplay(personalAd);
                        }
                        else
                        {
                            LoadPromos();
                            CreateAdDisplay(displayLogo: true);
                        }
                        LastPromoIndex = CurrentAdIndex;
                    }
                    else
                    {
                        // With no local ads, every non-VengoLibrary slot reloads the list and
                        // shows the logo.
                        LoadPromos();
                        CreateAdDisplay(displayLogo: true);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred - showing default slide");
                CreateAdDisplay(displayLogo: true);
            }
            displayCount++;
        }

        /// <summary>
        /// Handles the user's manual navigation: it drops the current slide, picks the target index
        /// and starts the 3 second countdown, so the chosen ad appears through GetNextDisplay. Any
        /// direction containing LEFT, in any letter case, goes back; any other non-empty text goes
        /// forward; null or empty jumps to index 0.
        /// </summary>
        private void IndexAd(string direction)
        {
            ResetAds();
            if (ads?.Count > 0)
            {
                if (!string.IsNullOrEmpty(direction))
                {
                    int index = 0;

                    if (direction.ToUpper().Contains("LEFT"))
                    {
                        if (CurrentAdIndex == 0)
                        {
                            // Going back from the first ad wraps to the last; with 3 ads, 0
                            // becomes 2.
                            index = ads.Count - 1;
                        }
                        else
                        { 
                            index = CurrentAdIndex > 0 ? (CurrentAdIndex - 1) : 0; 
                        }
                    }
                    else
                    {
                        // Going forward from the last ad gives Count, which GetNextDisplay shows
                        // as the logo slide; with 3 ads, 2 becomes 3, and only 3 wraps to 0.
                        index = CurrentAdIndex >= ads.Count() ? 0 : (CurrentAdIndex + 1);
                    }

                    GetNextPromoIndex(index);
                }
                else
                {
                    GetNextPromoIndex(0);
                }

                delayTimer.Start();
            }
            else
            {
                LoadPromos();
                CreateAdDisplay(displayLogo: true);
            }
        }        

        /// <summary>
        /// With no argument it steps forward through 0 up to Count, where Count means the logo
        /// slot, and wraps to 0 after it; a given value is stored as it is without range checks.
        /// </summary>
        private void GetNextPromoIndex(int? overrideValue = null)
        {
            if (overrideValue.HasValue)
            {
                CurrentAdIndex = overrideValue.Value;
            }
            else
            {
                if (CurrentAdIndex < ads.Count())
                {
                    CurrentAdIndex++;
                }
                else
                {
                    CurrentAdIndex = 0;
                }
            }
        }

        /// <summary>
        /// SkipToFill moves the banner animation to its end state before the handlers are removed
        /// and the slide cleared; CurrentColorSetIndex goes back to 0, so the next slide's banner
        /// uses the resource colours.
        /// </summary>
        private void ResetAds()
        {
            delayTimer.Stop();
            BannerStory?.SkipToFill();

            ClearEvents();

            DisplayContent?.Children.Clear();

            BannerStory = null;
            DisplayContent = null;
            CurrentColorSetIndex = 0;
        }

        /// <summary>
        /// Builds one slide into a new DisplayContent grid. A video slide waits for MediaOpened
        /// before calling AdvertisementDisplayed, while an image or logo slide calls it right away.
        /// An advertisement that matches none of the branches, such as an Image not flagged
        /// ScreenSaver, leaves only the empty grid.
        /// </summary>
        private void CreateAdDisplay(Advertisement advertisement = null, bool displayLogo = false)
        {
            try
            {
                logger.Info($"Title:{advertisement?.Title} Type:{(advertisement != null && (advertisement.AdvertisementType == AdvertisementTypes.Video) ? "Video" : "Image")}");
                Image adContent = null;
                // Star heights only count as proportions, so the two rows always split 20:1
                // whatever the height; at 1080 pixels rowHeight is 108 and the rows are 1080* and
                // 54*, giving the banner about one twenty-first of the screen.
                double rowHeight = ActualHeight / 10;
                DisplayContent = new Grid();
                DisplayContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(rowHeight * 10, GridUnitType.Star) });
                DisplayContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(rowHeight * .5, GridUnitType.Star) });

                if (advertisement != null && advertisement.AdvertisementType == AdvertisementTypes.Video)
                {
                    var tmpPath = System.IO.Path.GetTempPath();
                    // Every video is written to the same temp file name, which is overwritten for
                    // the next video.
                    Uri videoUri = ByteArrayToFile(tmpPath + "advertisement.mp4", advertisement.DataFile.Data);
                    if (videoUri == null)
                    {
                        // No video file to play: the logo, as for a video that fails to open
                        CreateAdDisplay(displayLogo: true);
                        return;
                    }

                    videoContent = new MediaElement();
                    videoContent.Source = videoUri;
                    videoContent.Volume = videoVolume;
                    videoContent.UnloadedBehavior = MediaState.Close;
                    videoContent.MediaOpened += VideoContent_MediaOpened;
                    videoContent.MediaFailed += VideoContent_MediaFailed;
                    // Only VengoLibrary videos get the Loaded handler that starts progress
                    // tracking.
                    if(vast!=null) //vengo adds
                    {
                        videoContent.Loaded += VideoContent_Loaded;
                    }
                    DisplayContent.Children.Add(videoContent);
                }
                else if (displayLogo || (advertisement != null && advertisement.AdvertisementType == AdvertisementTypes.Image && advertisement.ScreenSaver) || (advertisement != null && advertisement.AdvertisementType == AdvertisementTypes.HtmlMenu))
                {
                    // Holder rows in ratio 5:1:2:0.5 for image, title, description and offer
                    // dates.
                    Grid imageHolder = new Grid() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
                    imageHolder.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5, GridUnitType.Star) });
                    imageHolder.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    imageHolder.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
                    imageHolder.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.5, GridUnitType.Star) });
                    Style textStyle = Application.Current.FindResource("ScreenSaverTextBlock") as Style;

                    if (displayLogo)
                    {
                        adContent = new Image() { Source = (ImageSource)Application.Current.FindResource("BadgeLogo"), Stretch = Stretch.Uniform };
                    }
                    else
                    {
                        // The bytes are copied into a separate MemoryStream; with OnLoad caching
                        // the image is decoded at EndInit, and Freeze makes it read-only, so the
                        // bitmap does not depend on the stream afterwards.
                        var imageBytes = new BitmapImage();
                        imageBytes.BeginInit();
                        imageBytes.StreamSource = new System.IO.MemoryStream();
                        imageBytes.CacheOption = BitmapCacheOption.OnLoad;
                        imageBytes.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;

                        using (var ms = new MemoryStream(advertisement.DataFile.Data))
                        {
                            ms.CopyTo(imageBytes.StreamSource);
                            imageBytes.StreamSource.Seek(0, SeekOrigin.Begin);
                        }

                        imageBytes.EndInit();
                        imageBytes.Freeze();
                        adContent = new Image() { Source = imageBytes, Stretch = Stretch.Uniform };
                    }

                    // Full-screen slides fill the width and nine of the ten rowHeight units, with
                    // the image spanning the first three holder rows and no text.
                    if (displayLogo || advertisement.FullScreen)
                    {
                        imageHolder.Width = ActualWidth;
                        imageHolder.Height = rowHeight * 9;
                        imageHolder.Margin = new Thickness(0, 0, 0, 0);
                        Grid.SetRowSpan(adContent, 3);
                        imageHolder.Children.Add(adContent);
                    }
                    else
                    {
                        imageHolder.Width = ActualWidth / 2;
                        imageHolder.Height = (rowHeight * 9) / 2;
                        // The holder is half size and its random offset stays within the other
                        // half, so it is always fully on screen; at 1920 by 1080 it is 960 by 486,
                        // with left in 0 to 959 and top in 0 to 485.
                        imageHolder.Margin = new Thickness(random.Next((int)(ActualWidth / 2)), random.Next((int)((rowHeight * 9) / 2)), 0, 0);

                        imageHolder.Children.Add(adContent);
                        TextBlock tb = new TextBlock() { Style = textStyle, VerticalAlignment = VerticalAlignment.Top };
                        tb.Text = advertisement.Title;
                        Grid.SetRow(tb, 1);
                        imageHolder.Children.Add(tb);

                        tb = new TextBlock() { Style = textStyle, VerticalAlignment = VerticalAlignment.Top, TextTrimming = TextTrimming.CharacterEllipsis };
                        // Text longer than 250 characters is cut to 246 characters plus three
                        // dots, 249 in all.
                        tb.Text = advertisement.Description?.Length > 250 ? advertisement.Description?.Substring(0, 246) + "..." : advertisement?.Description;
                        Grid.SetRow(tb, 2);
                        imageHolder.Children.Add(tb);

                        // A start date gives "Offer good start thru end" in a Viewbox that only
                        // shrinks, so the longer text fits its row; an end date alone gives "Offer
                        // good thru end".
                        if (advertisement.StartDate.HasValue)
                        {
                            tb = new TextBlock() { Style = textStyle };
                            tb.Text = $"Offer good {advertisement.StartDate.Value.ToShortDateString()}";

                            if (advertisement.EndDate.HasValue)
                            {
                                tb.Text += $" thru {advertisement.EndDate.Value.ToShortDateString()}";
                            }

                            var viewbox = new Viewbox() { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                            viewbox.Child = tb;

                            Grid.SetRow(viewbox, 3);
                            imageHolder.Children.Add(viewbox);
                        }
                        else if (advertisement.EndDate.HasValue)
                        {
                            tb = new TextBlock() { Style = textStyle, VerticalAlignment = VerticalAlignment.Center };
                            tb.Text = $"Offer good thru {advertisement.EndDate.Value.ToShortDateString()}";

                            Grid.SetRow(tb, 3);
                            imageHolder.Children.Add(tb);
                        }
                    }

                    DisplayContent.Children.Add(imageHolder);

                    // Starts the banner and the slide timing; DisplayContent already holds
                    // imageHolder at this point, which AdvertisementDisplayed needs at child index
                    // 0.
                    if (DisplayContent.Children.Count > 0)
                    {
                        AdvertisementDisplayed();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An exception was thrown while attempting to load Advertisement content");
                // A failed slide goes straight to EndOfDisplay, so the slideshow moves on after
                // the usual 3 second gap.
                EndOfDisplay();
            }
        }

        /// <summary>
        /// Starts the one-second tracking poll once the MediaElement is in the visual tree;
        /// ClearEvents stops it.
        /// </summary>
        private void VideoContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                videoTimer = new DispatcherTimer();
                videoTimer.Interval = TimeSpan.FromSeconds(1);
                videoTimer.Tick += VideoTimer_Tick;
                videoTimer.Start();
            }
            catch(Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Sends each progress event once, when the polled position passes its mark. For a 20
        /// second clip, start goes on the first tick past 0, then the first quartile after 5 s, the
        /// midpoint after 10 s and the third quartile after 15 s, each up to about a second late.
        /// </summary>
        private void VideoTimer_Tick(object sender, EventArgs e)
        {

            long position = videoContent.Position.Ticks;
            if (position>0 && !videoStart)
            {
                vengo.AdTracking(adId, creativeId, VengoLibrary.EVENT_START);
                videoStart = true;
            }
            long duration = 0;
            if(videoContent.NaturalDuration.HasTimeSpan)
            {
                duration = videoContent.NaturalDuration.TimeSpan.Ticks;
                if(position>(0.25*duration) && !videoFirstQuartile)
                {
                    vengo.AdTracking(adId, creativeId, VengoLibrary.EVENT_FIRST_QUARTILE);
                    videoFirstQuartile = true;
                }
                if (position > (0.50 * duration) && !videoMidpoint)
                {
                    vengo.AdTracking(adId, creativeId, VengoLibrary.EVENT_MIDPOINT);
                    videoMidpoint = true;
                }
                if (position > (0.75 * duration) && !videoThirdQuartile)
                {
                    vengo.AdTracking(adId, creativeId, VengoLibrary.EVENT_THIRD_QUARTILE);
                    videoThirdQuartile = true;
                }
            }
        }

        /// <summary>
        /// Adds the banner and its storyboard, whose completion ends the slide. Timeline for an
        /// image: slide-in from 2 s to 4 s, fade-out from 17 s to 19 s; StoryCompleted then starts
        /// the 3 second delay, so the next slide starts about 22 s in. For a 30 second video the
        /// override makes the fade begin at 32 s.
        /// </summary>
        private void AdvertisementDisplayed(int animationTimeOverride = 0)
        {
            if(vengo != null && !String.IsNullOrEmpty(adId)){
                vengo.AdPlay(adId);
            }

            Style textStyle = Application.Current.FindResource("ScreenSaverTextBlock") as Style;
            int adDisplayTimeInSeconds = MAX_DISPLAY_TIME + PROMO_ANIMATION_DURATION;
            ColorSet nextColorSet;

            // Wraps the colour index, so banners cycle through sets 0, 1 and 2 in turn.
            if (CurrentColorSetIndex >= colorSets.Count())
            {
                CurrentColorSetIndex = 0;
            }

            nextColorSet = colorSets.Where(x => x.Key == CurrentColorSetIndex).FirstOrDefault().Value;

            if (nextColorSet == null)
            {
                nextColorSet = defaultColorSet;
            }

            Grid bannerHolder = new Grid() { Background = nextColorSet.Primary };

            //The display time is the duration of the video or 15 seconds, plus the animation time.
            if (animationTimeOverride > 0)
            {
                adDisplayTimeInSeconds = animationTimeOverride + PROMO_ANIMATION_DURATION;
            }


            TimeSpan translatedTime = TimeSpan.FromSeconds(PROMO_ANIMATION_DURATION);
            // The banner starts 200 units below its row and the slide-in animation brings the
            // offset back to 0.
            TranslateTransform translatedMessage = new TranslateTransform(0, 200);
            DoubleAnimation fadeOutAnimation = new DoubleAnimation { From = 1, To = 0, Duration = new Duration(translatedTime), BeginTime = TimeSpan.FromSeconds(adDisplayTimeInSeconds) };
            DoubleAnimation slideInAnimation = new DoubleAnimation { From = 200, To = 0, Duration = new Duration(translatedTime), BeginTime = TimeSpan.FromSeconds(PROMO_ANIMATION_DURATION), EasingFunction = new SineEase { EasingMode = EasingMode.EaseOut } };

            TextBlock tb = new TextBlock() { Style = textStyle, Foreground = nextColorSet.Secondary };
            tb.Text = BannerMessage;

            var messageViewbox = new Viewbox() { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
            messageViewbox.Child = tb;

            bannerHolder.Children.Add(messageViewbox);
            bannerHolder.RenderTransform = translatedMessage;
            bannerHolder.RenderTransform.BeginAnimation(TranslateTransform.YProperty, slideInAnimation);
            Grid.SetRow(bannerHolder, 1);
            DisplayContent.Children.Add(bannerHolder);

            // Reads the banner back from the grid; it is child 1 because the image holder or video
            // element is always added first.
            bannerHolder = DisplayContent.Children[1] as Grid;
            BannerStory = new Storyboard();
            Storyboard.SetTarget(fadeOutAnimation, bannerHolder);
            Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(UIElement.OpacityProperty));
            BannerStory.Children.Add(fadeOutAnimation);
            BannerStory.Completed += StoryCompleted;
            BannerStory.Begin(bannerHolder);

            // Advanced after use, so the next slide takes the next colour set.
            CurrentColorSetIndex++;
        }

        /// <summary>
        /// Sends the VengoLibrary complete event when an ad is tracked, then ends the slide only if
        /// the index has not moved since GetNextDisplay recorded it, so a completion after IndexAd
        /// changed the index does not advance it a second time.
        /// </summary>
        private void StoryCompleted(object sender, EventArgs e)
        {
            if (vengo != null && !String.IsNullOrEmpty(adId) && !String.IsNullOrEmpty(creativeId))
            {
                vengo.AdTracking(adId, creativeId, VengoLibrary.EVENT_COMPLETE);
            }

            if (LastPromoIndex == CurrentAdIndex)
            {
                EndOfDisplay();
            }
        }

        private void VideoContent_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Passes the clip length in whole seconds, so the banner fade waits for the video; a
            // clip shorter than one second gives 0 and falls back to the 15 second image timing.
            AdvertisementDisplayed((int)videoContent.NaturalDuration.TimeSpan.TotalSeconds);
        }

        private void VideoContent_MediaFailed (object sender, ExceptionRoutedEventArgs e)
        {
            // Falls back to the logo only when the element has no video; other failures are left
            // as they are.
            if (videoContent.HasVideo == false)
            {
                logger.Error("Advertisement video corrupted or type not supported");
                CreateAdDisplay(displayLogo: true);
            }
        }

        /// <summary>
        /// Stop then Start restarts the one-shot countdown from a full 3 seconds, even if one was
        /// already running.
        /// </summary>
        private void EndOfDisplay()
        {
            //display time plus animation time 
            delayTimer.Stop();
            delayTimer.Start();

            // When already on the UI thread, Invoke runs the clearing synchronously before the
            // index advances.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClearEvents();
            });

            GetNextPromoIndex();
        }


        //only needed if using vengo
        private void ClearEvents()
        {
            if(vast!=null)
            {
                vast = null;
                adId = null;
                creativeId = null;
                if (videoContent != null)
                {
                    videoTimer.Stop();
                    videoTimer = null;
                    videoStart = false;
                    videoFirstQuartile = false;
                    videoMidpoint = false;
                    videoThirdQuartile = false;
                    videoContent.Loaded -= VideoContent_Loaded;
                }
            }
           

            // Handlers are removed before the reference is dropped, so a late MediaOpened or
            // MediaFailed from an old element cannot start another slide.
            if (videoContent != null)
            {
                videoContent.MediaOpened -= VideoContent_MediaOpened;
                videoContent.MediaFailed -= VideoContent_MediaFailed;
                videoContent = null;
            }
            if (BannerStory != null)
            {
                BannerStory.Completed -= StoryCompleted;
            }

            DisplayContent?.Children.Clear();
        }
        /// <summary>
        /// Writes the bytes to the given path and returns it as an absolute Uri for MediaElement,
        /// or null when writing fails.
        /// </summary>
        private Uri ByteArrayToFile(string filename, byte[] videoBytes)
        {
            try
            {
                // FileMode.Create truncates an existing file, so the previous video at this path
                // is replaced.
                using (FileStream streamToWrite = new FileStream(filename, FileMode.Create))
                {
                    streamToWrite.Write(videoBytes, 0, videoBytes.Length);

                    return new Uri(filename, UriKind.Absolute);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex,"Unable to convert byte array to video");
                return null;
            }
        }

      


    }
}
