/*
 * Holds the control shown in the home screen's main area. It starts with the shopping cart and
 * switches when a SwitchCurrentContentViewMessage arrives. While the view is loaded it listens to
 * the messenger and to two shopping-cart events: any change to the cart collection sends the view
 * back to the cart, and a removal confirmation request opens a confirmation dialog. Unloaded
 * undoes each registration that Loaded makes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Service.ShoppingCart;

namespace Ui.Kiosk
{
    public class CurrentControlViewModel : ObservableObject
    {
        private readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IShoppingCartService shoppingCartService;
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        private UserControl _currentContent;
        public UserControl CurrentContent
        {
            get => _currentContent;
            set
            {
                // Skips the change notification when the same instance is assigned again;
                // SwitchViewContext always assigns a new instance, so there it is the type check
                // that prevents needless rebuilds.
                if (value != _currentContent)
                {
                    _currentContent = value;
                    OnPropertyChanged(nameof(CurrentContent));
                }
            }
        }

        public CurrentControlViewModel(IShoppingCartService shoppingCartService)
        {
            this.shoppingCartService = shoppingCartService;

            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);

            // The cart view is the default content until a switch message or ClearContent replaces
            // it.
            CurrentContent = new ShoppingCartControl();
        }

        private void Loaded()
        {
            // WeakReferenceMessenger throws if the same recipient registers twice for one message
            // type, so Loaded relies on Unloaded having unregistered first.
            WeakReferenceMessenger.Default.Register<SwitchCurrentContentViewMessage>(this, (r, m) =>
            {
                SwitchViewContext(m);
            });

            shoppingCartService.ConfirmRemoval += ShoppingCartService_ConfirmRemoval;
            shoppingCartService.ShoppingCart.CollectionChanged += ShoppingCart_CollectionChanged;
        }

        private void ShoppingCart_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Sends a switch back to the cart view through the messenger, on the UI thread; the
            // message reaches SwitchViewContext, which ignores it if the cart view is already
            // shown.
            Application.Current.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new SwitchCurrentContentViewMessage()
                {
                    UserControlType = typeof(ShoppingCartControl),
                    Notification = "SwitchCurrentViewContent"
                });
            });
        }

        private void Unloaded()
        {
            WeakReferenceMessenger.Default.Unregister<SwitchCurrentContentViewMessage>(this);

            shoppingCartService.ConfirmRemoval -= ShoppingCartService_ConfirmRemoval;
            shoppingCartService.ShoppingCart.CollectionChanged -= ShoppingCart_CollectionChanged;
        }

        private void ShoppingCartService_ConfirmRemoval(object sender, ShoppingCartItem item)
        {
            var removeProductConfirmationVM = App.Current.Services.GetService<RemoveProductConfirmationViewModel>();

            // The dialog receives a new item holding only Product, Quantity and ScannedBarcode,
            // not the cart's own item object.
            removeProductConfirmationVM.SelectedProduct = new ShoppingCartItem()
            {
                Product = item.Product,
                Quantity = item.Quantity,
                ScannedBarcode = item.ScannedBarcode
            };

            DialogWindowMessage dialogWindowMessage = new DialogWindowMessage()
            {
                UserControlType = typeof(RemoveProductConfirmationControl),
                Notification = "DisplayRemoveConfirm"
            };

            // The view model and message are built on the raising thread, and only the send is
            // dispatched to the UI thread.
            Application.Current.Dispatcher.Invoke(() => WeakReferenceMessenger.Default.Send(dialogWindowMessage));
        }

        /*
         * Resetting state back to showing the shopping cart products
         */
        public void ClearContent()
        {
            // A new cart control is created even if one is already shown, and the cart view model
            // then reloads its product list.
            CurrentContent = new ShoppingCartControl();

            var shoppingCartVM = App.Current.Services.GetService<ShoppingCartViewModel>();

            shoppingCartVM.DisplayProducts();
        }

        /*
         * Logic to determine which view to display on home screen
         */
        public void SwitchViewContext(SwitchCurrentContentViewMessage message)
        {
            // Avoid multiple invocations & switching to the same UserControl from being set
            if (message.Notification == "SwitchCurrentViewContent" && _currentContent.GetType() != message.UserControlType)
            {
                // Acts only on the SwitchCurrentViewContent notification and only when the
                // requested type differs from the current one; Activator.CreateInstance needs the
                // control type to have a public parameterless constructor.
                CurrentContent = (UserControl)Activator.CreateInstance(message.UserControlType);
            }
        }
    }
}
