/*
 * Lays out the landscape screen. The constructor creates the main content, hot-button and
 * horizontal menu controls once per instance, and HotButtonContentWidth sets the star width of the
 * hot-button column. While loaded, it listens for HotButtonsVisible messages, and each one
 * rechecks the product list. The column collapses to zero when no product has a hot button or the
 * message asks to hide it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel.Repositories;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class LandscapeViewModel : ObservableObject
    {
        private UserControl _currentContent;
        private GridLength hotButtonContentWidth;
        private UserControl _hotButtonControl;
        private UserControl _menuControl;
        private IEquipmentRepository equipmentRepository;
        #region Commands
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        #endregion
        #region Data

        public UserControl CurrentContent
        {
            get
            {
                return _currentContent;
            }
            set
            {
                // Assigning the same control reference again raises no change notification, so
                // bindings are not refreshed for it.
                if (value != _currentContent)
                {
                    _currentContent = value;
                    OnPropertyChanged("CurrentContent");
                }
            }
        }

        public GridLength HotButtonContentWidth
        {
            get
            {
                return hotButtonContentWidth;
            }
            set
            {
                hotButtonContentWidth = value;
                OnPropertyChanged("HotButtonContentWidth");
            }
        }
        public UserControl HotButtonControl
        {
            get
            {
                return _hotButtonControl;
            }
            set
            {
                _hotButtonControl = value;
                OnPropertyChanged("HotButtonControl");
            }
        }
        public UserControl MenuControl
        {
            get
            {
                return _menuControl;
            }
            set
            {
                _menuControl = value;
                OnPropertyChanged("MenuControl");
            }
        }
        #endregion
        #region Constructor
        public LandscapeViewModel(IEquipmentRepository equipmentRepository)
        {
            // The controls are built here rather than in Loaded, so the same instances remain
            // across unload and reload of the view.
            CurrentContent = new CurrenContentControl();
            HotButtonControl = new HotButtonControl();
            MenuControl = new HorizontalButtonMenuControl();
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            this.equipmentRepository = equipmentRepository;
        }
        #endregion
        #region Methods
        private void Loaded()
        {
            // Messages are handled only between Loaded and Unloaded; the toolkit's Register throws
            // if this recipient is already registered for the type, so the two must alternate.
            WeakReferenceMessenger.Default.Register<HotButtonsVisible>(this, (r, m) =>
            {
                this.HotButtonsVisible(m);
            });
        }
        private void Unloaded()
        {
            WeakReferenceMessenger.Default.Unregister<HotButtonsVisible>(this);
        }
        /// <summary>
        /// show hot buttons beside the main menu content
        /// </summary>
        private void HotButtonsVisible(HotButtonsVisible m)
        {
            // Products are read again on every message, so a change in which products have hot
            // buttons takes effect on the next message.
            var products = equipmentRepository.GetProducts();
            // The ?? turns a null HotButton into an empty string, so null and empty both count as
            // having no hot button.
            var hotButtonItems = products.Where(x => (x.HotButton ?? string.Empty) != string.Empty).ToList();
            // With no hot-button products the column is zero even when m.Visible is true.
            if (hotButtonItems.Count == 0)
            {
                HotButtonContentWidth = new GridLength(0, GridUnitType.Star);
                return;
            }
            if (m.Visible)
            {
                // A work area wider than tall counts as landscape. For example, 1920x1040 gives
                // 1.7 star, while 1080x1880 or a square area gives 1.5.
                if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
                {
                    HotButtonContentWidth = new GridLength(1.7, GridUnitType.Star);
                }
                else
                {
                    HotButtonContentWidth = new GridLength(1.5, GridUnitType.Star);
                }
            }
            else
            {
                // Hidden, the column is zero width whatever the orientation.
                HotButtonContentWidth = new GridLength(0, GridUnitType.Star);
            }
        } 
        #endregion
    }
}
