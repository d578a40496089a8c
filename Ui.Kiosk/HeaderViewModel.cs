/*
 * Holds the header's child views for binding: the ad banner, the time and weather menu and the
 * camera control are each created once, when the view model is constructed. The loaded and
 * unloaded commands are wired to empty handlers, so loading or unloading the header changes no
 * state here.
 */
using DataModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Language;
using Service.ShoppingCart;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Ui.Kiosk
{
    public class HeaderViewModel : ObservableObject
    {
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        private UserControl adBannerControl;
        public UserControl AdBannerControl
        {
            get { return adBannerControl; }
            set
            {
                adBannerControl = value;
                OnPropertyChanged("AdBannerControl");
            }
        }

        /// <summary>
        /// Row height for the banner area; nothing in this class assigns it, so it keeps its
        /// default value until set from outside.
        /// </summary>
        private GridLength adBannerHeight;
        public GridLength AdBannerHeight
        {
            get { return adBannerHeight; }
            set
            {
                adBannerHeight = value;
                OnPropertyChanged("AdBannerHeight");
            }
        }

        private UserControl timeAndWeatherMenu;
        public UserControl TimeAndWeatherMenu
        {
            get
            {
                return timeAndWeatherMenu;
            }
            set
            {
                timeAndWeatherMenu = value;
                OnPropertyChanged(nameof(TimeAndWeatherMenu));
            }
        }
        private UserControl _cameraControl;

        public UserControl CameraControl
        {
            get { return _cameraControl; }
            set { _cameraControl = value; OnPropertyChanged(nameof(CameraControl)); }
        }

        /// <summary>
        /// The controls are built here rather than on load, so repeated loads of the header reuse
        /// the same instances.
        /// </summary>
        public HeaderViewModel()
        {            
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            AdBannerControl = new AdBannerControl();
            TimeAndWeatherMenu = new TimeAndWeatherControl();
            CameraControl = new CameraControl();
        }

        private void Loaded()
        {
        }

        private void Unloaded()
        {
        }
    }
}
