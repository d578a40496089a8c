/*
 * Rotates time-limited banner advertisements through a button that the view binds to, and shows a
 * logo image when there are none. Loading the view subscribes to advertisement updates, reads the
 * active banners from the equipment repository and shows the first one. Each ad fades in, holds,
 * then fades out through a storyboard. When the storyboard completes, a one-shot timer starts, and
 * when it fires the next ad is built on the UI thread. An advertisement update reloads the list
 * and starts the timer only when nothing was rotating, so two rotation loops never run at once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NLog;
using DataModel;
using DataModel.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Threading;
using Service.Middleware;
using System.Windows.Shell;

namespace Ui.Kiosk
{
    public class AdBannerViewModel : ObservableObject
    {
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        private Button _adBannerContent;
        public Button AdBannerContent
        {
            get { return _adBannerContent; }
            set
            {
                _adBannerContent = value;
                OnPropertyChanged("AdBannerContent");
            }

        }
        /// <summary>
        /// Seconds an ad stays at full opacity before its fade-out begins.
        /// </summary>
        const int MAX_DISPLAY_TIME = 30;
        /// <summary>
        /// Milliseconds for each fade. With 30 seconds of display, one storyboard ends after 32
        /// seconds, and the 5-second timer adds the gap before the next ad, about 37 seconds per
        /// ad.
        /// </summary>
        const int ANIMATION_DURATION = 2000;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Banner ads that are active as of the last load. An empty list means the logo is shown
        /// and the rotation is stopped.
        /// </summary>
        List<Advertisement> advertisements;
        /// <summary>
        /// Index of the next ad to show. It is wrapped back to 0 when it runs past the list.
        /// </summary>
        int currentAdIndex;
        private Service.Middleware.IMiddlewareService middlewareService;
        private IEquipmentRepository equipmentRepository;
        private System.Timers.Timer delayTimer;
        private Storyboard story;

        public AdBannerViewModel(IMiddlewareService middlewareService, IEquipmentRepository equipmentRepository)
        {
            this.middlewareService = middlewareService;
            this.equipmentRepository = equipmentRepository;

            this.ViewLoadedCommand = new RelayCommand(Loaded);
            this.ViewUnloadedCommand = new RelayCommand(Unloaded);

            this.currentAdIndex = 0;
            this.advertisements = new List<Advertisement>();
            this.delayTimer = new System.Timers.Timer();
            this.delayTimer.Interval = 5000;
            // The timer fires once per Start. Each ad's completed storyboard restarts it, so the
            // rotation stops as soon as nothing restarts it.
            this.delayTimer.AutoReset = false;
        }
        private void Loaded()
        {
            this.middlewareService.AdvertisementUpdate += MiddlewareService_AdvertisementUpdate;
            this.LoadBannerAds();

            // The Elapsed handler is attached here and detached on unload, so a view that is
            // loaded again does not fire it twice.
            this.delayTimer.Elapsed += DelayTimer_Elapsed;

            this.GetNextBannerAd();
        }
        private void Unloaded()
        {
            this.middlewareService.AdvertisementUpdate -= MiddlewareService_AdvertisementUpdate;
            // Emptying the list makes a storyboard that completes after unload skip restarting the
            // timer.
            this.advertisements = new List<Advertisement>();

            this.delayTimer.Elapsed -= DelayTimer_Elapsed;
            this.delayTimer.Stop();
        }

        private void MiddlewareService_AdvertisementUpdate(object sender, EventArgs e)
        {
            // An ad on display starts the timer when its storyboard completes
            var adShown = this.advertisements.Any();
            Application.Current.Dispatcher.Invoke(() =>
            {
                LoadBannerAds();
            });
            if (!adShown)
            {
                // Shows the first new ad after 5 seconds. If the reload found none,
                // GetNextBannerAd shows the logo and stops the timer again.
                delayTimer.Start();
            }
        }

        private void DelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Timers.Timer raises Elapsed on a pool thread, so building the WPF controls has to
            // move onto the dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                GetNextBannerAd();
            });
        }

        private void LoadBannerAds()
        {
            try
            {
                var banners = this.equipmentRepository.GetAdvertisements();
                // Keeps banner-type ads whose window contains the current time. A null start or
                // end date leaves that side open.
                this.advertisements = banners.Where(p =>
                    p.AdvertisementType == DataModel.AdvertisementTypes.BannerAd &&
                    (p.StartDate == null || p.StartDate < DateTime.Now) &&
                    (p.EndDate == null || p.EndDate > DateTime.Now)).ToList();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An exception was thrown while attempting to load Advertisement marquee banners");
                // A failed load falls back to an empty list, so the banner shows the logo instead
                // of stale or partial data.
                this.advertisements = new List<Advertisement>();
            }
        }

        private void GetNextBannerAd()
        {
            if (this.advertisements.Any())
            {
                // This also covers a list that shrank on reload. For example, with 3 ads and an
                // index of 3, the index resets to 0, ad 0 is shown and the index becomes 1.
                if (this.currentAdIndex >= this.advertisements.Count)
                {
                    this.currentAdIndex = 0;
                }
                var currentAdvertisement = this.advertisements.ElementAtOrDefault(this.currentAdIndex++);
                this.CreateBannerAd(currentAdvertisement);
            }
            else
            {
                this.CreateBannerAd();
                delayTimer.Stop();
            }
        }

        private void CreateBannerAd(Advertisement currentAdvertisement = null)
        {
            try
            {
                // A fresh button is assigned for each ad, and the property setter raises the
                // change so the view swaps in the new content.
                AdBannerContent = new Button();
                AdBannerContent.Style = App.Current.FindResource("DefaultButton") as Style;
                AdBannerContent.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                AdBannerContent.VerticalContentAlignment = VerticalAlignment.Stretch;
                AdBannerContent.Background = new SolidColorBrush
                {
                    Color = System.Windows.Media.Colors.Transparent,
                };
                AdBannerContent.BorderBrush = new SolidColorBrush
                {
                    Color = System.Windows.Media.Colors.Transparent,
                };

                if (currentAdvertisement != null)
                {
                    try
                    {
                        var image = new BitmapImage();
                        image.BeginInit();

                        // The bytes are copied into a stream owned by the image. The position is
                        // rewound to 0 because CopyTo leaves it at the end, and decoding would
                        // otherwise read nothing.
                        image.StreamSource = new MemoryStream();
                        using (var donorStream = new MemoryStream(currentAdvertisement.DataFile.Data))
                        {
                            donorStream.CopyTo(image.StreamSource);
                            image.StreamSource.Seek(0, SeekOrigin.Begin);
                        }

                        image.EndInit();
                        // Freezing makes the bitmap immutable so it can be used from any thread.
                        image.Freeze();

                        AdBannerContent.Content = new System.Windows.Controls.Image
                        {
                            Source = image,
                            Stretch = Stretch.Uniform
                        };
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "An exception was thrown while attempting to load Advertisement banner");
                        // An ad whose data cannot be decoded is replaced by the logo, and the
                        // rotation continues.
                        AdBannerContent.Content = new System.Windows.Controls.Image
                        {
                            Source = (ImageSource)App.Current.FindResource("LogoImage"),
                        };
                    }
                }
                else
                {
                    AdBannerContent.Content = new System.Windows.Controls.Image
                    {
                        Source = (ImageSource)App.Current.FindResource("LogoImage"),
                    };
                }

                if (story != null)
                {
                    // The old storyboard's handler is detached so that only the current storyboard
                    // can restart the timer.
                    story.Completed -= Story_Completed;
                }
                story = new Storyboard();

                var animationDuration = TimeSpan.FromMilliseconds(ANIMATION_DURATION); //animation duration

                // With ads, each one fades 0→1→0. With no ads, both animations run from 1 to 1, so
                // the logo stays fully visible.
                var opacityFrom = this.advertisements.Count > 0 ? 0 : 1;

                var opacityIn = new DoubleAnimation()
                {
                    From = opacityFrom,
                    To = 1,
                    Duration = new Duration(animationDuration),
                };

                // Fade out is delayed until MAX_DISPLAY_TIME has elapsed
                var opacityOut = new DoubleAnimation()
                {
                    From = 1,
                    To = opacityFrom,
                    Duration = new Duration(animationDuration),
                    BeginTime = TimeSpan.FromSeconds(MAX_DISPLAY_TIME)
                };

                Storyboard.SetTarget(opacityIn, AdBannerContent);
                Storyboard.SetTargetProperty(opacityIn, new PropertyPath(UIElement.OpacityProperty));
                story.Children.Add(opacityIn);
                story.Begin(AdBannerContent);

                Storyboard.SetTarget(opacityOut, AdBannerContent);
                Storyboard.SetTargetProperty(opacityOut, new PropertyPath(UIElement.OpacityProperty));
                story.Children.Add(opacityOut);

                story.Completed += Story_Completed;
                // Beginning again after the fade-out is added runs both animations together, with
                // the fade-out starting 30 seconds in.
                story.Begin(AdBannerContent);
            }
            catch (Exception ex) {
                logger.Error(ex, "An exception was thrown while attempting to load banner ad");
                if (story != null)
                {
                    story.Completed -= Story_Completed;
                }
                // If building the ad failed, no storyboard will complete, so the timer is started
                // here to keep the rotation going.
                if (this.advertisements.Any())
                {
                    delayTimer.Start();
                }
            }
        }

        private void Story_Completed(object sender, EventArgs e)
        {
            // The handler removes itself so that each storyboard starts the timer at most once.
            story.Completed -= Story_Completed;
            if (this.advertisements.Any())
            {
                delayTimer.Start();
            }
        }
    }
}
