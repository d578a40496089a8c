/*
 * Drives a portrait kiosk layout made of three regions: a main content area, a hot-button strip
 * and a horizontal menu, each exposed as a UserControl plus a star-sized row height for binding.
 * The constructor fills all three regions with default controls. The view's load and unload
 * commands then start and stop listening on the shared WeakReferenceMessenger for messages that
 * swap the main control or show and hide the two strips. Visibility messages become row heights
 * sized from the work area, so hiding a strip means setting its row to zero stars while its
 * control stays in place.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel.Repositories;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ui.Kiosk;

namespace Ui.Kiosk
{
    /// <summary>
    /// Plain data holder with settable properties and no behaviour of its own.
    /// </summary>
    public class TempatureCountDown
    {
        public int Id { get; set; }
        public int CountDown { get; set; }
        public int CountDownSeconds { get; set; }
        public bool isFirstCountdown { get; set; }
        public bool isAddingTimer { get; set; }
    }

    public class PotraitViewModel : ObservableObject
    {
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        private UserControl _currentContent;
        private UserControl _hotButtonControl;
        private UserControl _menuControl;
        private GridLength mainContentHeight;
        private GridLength hotButtonContentHeight;
        private GridLength horizontalMenuContentHeight;
        IEquipmentRepository equipmentRepository;

        /// <summary>
        /// Raises a change only when a different control instance is assigned, so re-setting the
        /// same control does not rebuild the bound view; the other two control properties notify on
        /// every set.
        /// </summary>
        public UserControl CurrentContent
        {
            get { return _currentContent; }
            set
            {
                if (value != _currentContent)
                {
                    _currentContent = value;
                    OnPropertyChanged("CurrentContent");
                }
            }
        }
        public UserControl HotButtonControl
        {
            get { return _hotButtonControl; }
            set
            {
                _hotButtonControl = value;
                OnPropertyChanged("HotButtonControl");
            }
        }
        public UserControl MenuControl
        {
            get { return _menuControl; }
            set
            {
                _menuControl = value;
                OnPropertyChanged("MenuControl");
            }
        }
        public GridLength MainContentHeight
        {
            get { return mainContentHeight; }
            set
            {

                mainContentHeight = value;
                OnPropertyChanged("MainContentHeight");
            }
        }
        public GridLength HotButtonContentHeight
        {
            get { return hotButtonContentHeight; }
            set
            {

                hotButtonContentHeight = value;
                OnPropertyChanged("HotButtonContentHeight");
            }
        }
        public GridLength HorizontalMenuContentHeight
        {
            get { return horizontalMenuContentHeight; }
            set
            {

                horizontalMenuContentHeight = value;
                OnPropertyChanged("HorizontalMenuContentHeight");
            }
        }

        /// <summary>
        /// CurrentContent must be non-null before any SwitchViewContext call, since that method
        /// reads its type; assigning a default control first guarantees this.
        /// </summary>
        public PotraitViewModel(IEquipmentRepository equipmentRepository)
        {
            CurrentContent = new CurrenContentControl();
            HotButtonControl = new HotButtonControl();
            MenuControl = new HorizontalButtonMenuControl();
            this.ViewLoadedCommand = new RelayCommand(Loaded);
            this.ViewUnloadedCommand = new RelayCommand(Unloaded);
            this.equipmentRepository = equipmentRepository;
        }
        /// <summary>
        /// Registers this instance for the three layout messages. WeakReferenceMessenger throws if
        /// the same recipient registers twice for one message type, so each load must be followed
        /// by Unloaded before the next load.
        /// </summary>
        private void Loaded()
        {
            WeakReferenceMessenger.Default.Register<SwitchViewMessage>(this, (r, m) =>
            {
                this.SwitchViewContext(m);
            });
            WeakReferenceMessenger.Default.Register<HotButtonsVisible>(this, (r, m) =>
            {
                this.HotButtonsVisible(m);
            });
            WeakReferenceMessenger.Default.Register<HorizontalMenuVisible>(this, (r, m) =>
            {
                this.HorizontalMenuVisible(m);
            });
        }

        private void Unloaded()
        {
            WeakReferenceMessenger.Default.Unregister<SwitchViewMessage>(this);
            WeakReferenceMessenger.Default.Unregister<HotButtonsVisible>(this);
            WeakReferenceMessenger.Default.Unregister<HorizontalMenuVisible>(this);
        }

        /// <summary>
        /// A height is chosen only for a portrait work area, where width is less than height. For a
        /// 1024x1280 area the width is over 1000 and matches a listed size, giving 1.8 stars;
        /// 1080x1920 gives 1.4 and 800x1280 gives 1.6. In a landscape or square area a visible
        /// message leaves the current height unchanged.
        /// </summary>
        private void HorizontalMenuVisible(HorizontalMenuVisible m)
        {
            if (m.Visible)
            {
                if (SystemParameters.WorkArea.Width < SystemParameters.WorkArea.Height)
                {
                    if (SystemParameters.WorkArea.Width > 1000)
                    {
                        if ((SystemParameters.WorkArea.Height == 1240 && SystemParameters.WorkArea.Width == 1024) ||
                             (SystemParameters.WorkArea.Height == 1280 && SystemParameters.WorkArea.Width == 1024))
                            HorizontalMenuContentHeight = new GridLength(1.8, GridUnitType.Star);
                        else
                            HorizontalMenuContentHeight = new GridLength(1.4, GridUnitType.Star);
                    }
                    else
                        HorizontalMenuContentHeight = new GridLength(1.6, GridUnitType.Star);
                }
            }
            else
            {
                HorizontalMenuContentHeight = new GridLength(0, GridUnitType.Star);
            }
        }
        private void HotButtonsVisible(HotButtonsVisible m)
        {
            // When no product carries a non-empty HotButton value, the strip is collapsed to zero
            // whatever the message says; a null HotButton counts as empty.
            if (equipmentRepository.GetProducts().Where(x => (x.HotButton ?? string.Empty) != string.Empty).ToList().Count == 0)
            {
                HotButtonContentHeight = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                // Uses the same sizing as the horizontal menu with smaller factors: 1024x1240 or
                // 1024x1280 gives 1.6 stars, other portrait widths over 1000 give 1.2, and
                // narrower portrait widths give 1.4. A landscape area leaves the height as it was.
                if (m.Visible)
                {
                    if (SystemParameters.WorkArea.Width < SystemParameters.WorkArea.Height)
                    {
                        if (SystemParameters.WorkArea.Width > 1000)
                        {
                            if ((SystemParameters.WorkArea.Height == 1240 && SystemParameters.WorkArea.Width == 1024) ||
                                 (SystemParameters.WorkArea.Height == 1280 && SystemParameters.WorkArea.Width == 1024))
                                HotButtonContentHeight = new GridLength(1.6, GridUnitType.Star);
                            else
                                HotButtonContentHeight = new GridLength(1.2, GridUnitType.Star);
                        }
                        else
                            HotButtonContentHeight = new GridLength(1.4, GridUnitType.Star);
                    }
                }
                else
                {
                    HotButtonContentHeight = new GridLength(0, GridUnitType.Star);
                }
            }
        }

        /// <summary>
        /// Ignores messages whose Notification is not exactly "SwitchViewContent", and keeps the
        /// existing instance when the requested type already matches, so that control's state
        /// survives. Otherwise a new control is built through Activator, which needs a public
        /// parameterless constructor and throws for a type lacking one.
        /// </summary>
        public void SwitchViewContext(SwitchViewMessage message)
        {
            if (message.Notification == "SwitchViewContent" && _currentContent.GetType() != message.UserControlType)
                CurrentContent = (UserControl)Activator.CreateInstance(message.UserControlType);
        }
    }
}
