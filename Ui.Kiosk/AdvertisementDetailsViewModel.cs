/*
 * Shows a single Advertisement as a dialog: an image with optional title, description and
 * offer-date rows, built in code as a Grid exposed through PromoContent. Promo must be set before
 * the view loads, because ViewLoaded calls DisplayPromo, which reads it straight away. While the
 * view is loaded, the view model listens for DialogTimeoutMessage, so a timeout closes the dialog
 * the same way the OK button does. Unloading stops the listening and drops the content.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using Service.Language;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Ui.Kiosk
{
    /// <summary>
    ///  This is the AdvertisementDetails View Model class.  This class handles the ability to display Advertisement data.
    /// </summary>
    public class AdvertisementDetailsViewModel : ObservableObject
    {
        public ICommand OKCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }

        public ICommand ViewUnloadedCommand { get; private set; }

        private ILanguageService languageService;

        private Advertisement promo;
        public Advertisement Promo
        {
            get
            {
                return promo;
            }
            set
            {
                promo = value;
                OnPropertyChanged("Promo");
            }
        }

        private Grid promoContent;
        public Grid PromoContent
        {
            get
            {
                return promoContent;
            }
            set
            {
                promoContent = value;
                OnPropertyChanged("PromoContent");
            }
        }

        private string title;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }

        private string _okText;
        public string OKText
        {
            get
            {
                return _okText;
            }
            set
            {
                _okText = value;
                OnPropertyChanged("OKText");
            }
        }

        public AdvertisementDetailsViewModel(ILanguageService lngSvc)
        {
            languageService = lngSvc;
            OKCommand = new RelayCommand(OK);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);

            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        /// <summary>
        /// The registration is keyed to this instance so that ViewUnloaded can remove it; otherwise
        /// a later timeout message would still reach this view model.
        /// </summary>
        private void ViewLoaded()
        {
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => OK());
            DisplayPromo();
            OKText = languageService.GetValue("OK");
        }

        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            // Setting the content to null lets go of the grid and its decoded image once the view
            // is gone.
            PromoContent = null;
        }
        /// <summary>
        /// Row heights are star weights, so each row gets its weight divided by the total. With a
        /// title, description and start date the weights are 4, 1, 1 and 0.5, so the image row
        /// takes 4 of 6.5 parts. A missing part gets weight 0 and its row collapses, even though
        /// its Viewbox is still added.
        /// </summary>
        private void DisplayPromo()
        {
            var imageWeight = 4;
            var titleSegment = (Promo.ShowTitle) ? 1 : 0;
            var descriptionSegment = (!string.IsNullOrEmpty(Promo.Description)) ? 1 : 0;
            double dateWeight = (Promo.StartDate == null) ? 0 : .5;

            Style textBlockStyle = App.Current.FindResource("DialogueTextBlock") as Style;
            PromoContent = new Grid();
            PromoContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(imageWeight, GridUnitType.Star) });
            PromoContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(titleSegment, GridUnitType.Star) });
            PromoContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(descriptionSegment, GridUnitType.Star) });
            PromoContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(dateWeight, GridUnitType.Star) });
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // The image bytes are copied into a separate stream that becomes the source. That
            // stream is then rewound to position 0 so decoding starts at the first byte.
            bitmapImage.StreamSource = new MemoryStream();

            // note if cache is not deactivated, it is going to lock your file, don't forget to close your stream
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            // Ignoring embedded colour profiles makes the decoder skip colour management for this
            // image.
            bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            // DataFile.Data must not be null; a null array makes the MemoryStream constructor
            // throw, and the dialog content is never built.
            using (MemoryStream ms = new MemoryStream(Promo.DataFile.Data))
            {
                ms.CopyTo(bitmapImage.StreamSource);
                bitmapImage.StreamSource.Seek(0, SeekOrigin.Begin);
            }
            bitmapImage.EndInit();
            // Because of the OnLoad cache option, EndInit decodes the image now. Freeze then makes
            // the bitmap read-only so it can be shared across threads.
            bitmapImage.Freeze();
            var img = new Image() { Source = bitmapImage, Stretch = System.Windows.Media.Stretch.Uniform };
            PromoContent.Children.Add(img);
            var tb = new TextBlock() { Style = textBlockStyle, Padding = new Thickness(10) };
            tb.Text = Promo.Title;
            // DownOnly lets each Viewbox shrink its text to fit the row but never enlarge it.
            var vb = new Viewbox() { Stretch = System.Windows.Media.Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
            vb.Child = tb;
            Grid.SetRow(vb, 1);
            PromoContent.Children.Add(vb);
            tb = new TextBlock() { Style = textBlockStyle, TextWrapping = TextWrapping.Wrap, Padding = new Thickness(10) };
            // Descriptions longer than 250 characters are cut to their first 246 characters plus
            // "..."; for example, 300 characters become 249.
            tb.Text = (Promo.Description?.Length > 250) ? Promo.Description?.Substring(0, 246) + "..." : Promo?.Description;
            vb = new Viewbox() { Stretch = System.Windows.Media.Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
            vb.Child = tb;
            Grid.SetRow(vb, 2);
            PromoContent.Children.Add(vb);
            tb = new TextBlock() { Style = textBlockStyle, Padding = new Thickness(10) };
            // The end date is appended only when a start date exists. With no start date the row's
            // weight is 0 and its empty text stays hidden.
            if (Promo.StartDate != null)
            {
                tb.Text = "OFFER GOOD " + Promo.StartDate.Value.ToShortDateString();
                if (Promo.EndDate != null)
                {
                    tb.Text += " THRU " + Promo.EndDate.Value.ToShortDateString();
                }
            }
            vb = new Viewbox() { Stretch = System.Windows.Media.Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
            vb.Child = tb;
            Grid.SetRow(vb, 3);
            PromoContent.Children.Add(vb);
        }

        /// <summary>
        /// Used both by the OK button and by a dialog timeout. It sends the OKSelected notification
        /// with no control type to the host window.
        /// </summary>
        private void OK()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = null,
                Notification = "OKSelected"
            });
        }
    }
}
