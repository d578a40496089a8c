/*
 * Drives the cancelled-transaction dialog that shows a snapshot image. On load it plays an alert
 * sound when the cancellation-alert setting allows. It then fills the localized texts, listens for
 * DialogTimeoutMessage so that a timeout acts like pressing OK, and records a
 * ShoppingCartCancelled message with CancelledSale and SnapshotGuid. Those two values and the
 * image (given through SetImageBrush) are used on each load and wiped on unload, so they must be
 * set again before each showing. OK asks the dialog host to close with a CloseSnapshot
 * notification and then resets the session's activities.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using NLog;
using Service.Configuration.Enums;
using Service.Language;
using Service.Middleware;
using Service.Session;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ui.Kiosk
{
    public class ShowSnapshotViewModel : ObservableObject
    {
        private ImageBrush _snapShotImage;
        private string _transactionCanceledText;
        private string _messageText;
        private string _thankYouText;
        private string _okText;

        #region Brush

        public ICommand OkCommand { get; set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public ImageBrush SnapShotImage
        {
            get { return _snapShotImage; }
            set
            {
                _snapShotImage = value;
                OnPropertyChanged(nameof(SnapShotImage));
            }
        }

        /// <summary>
        /// The transaction cancelled resource
        /// </summary>
        public string TransactionCanceledText
        {
            get { return _transactionCanceledText; }
            set
            {
                _transactionCanceledText = value;
                OnPropertyChanged(nameof(TransactionCanceledText));
            }
        }

        /// <summary>
        /// The transaction cancelled message resource
        /// </summary>
        public string MessageText
        {
            get { return _messageText; }
            set
            {
                _messageText = value;
                OnPropertyChanged(nameof(MessageText));
            }
        }

        /// <summary>
        /// The thank you resource
        /// </summary>
        public string ThankYouText
        {
            get { return _thankYouText; }
            set
            {
                _thankYouText = value;
                OnPropertyChanged(nameof(ThankYouText));
            }
        }

        /// <summary>
        /// The OK resource
        /// </summary>
        public string OKText
        {
            get { return _okText; }
            set
            {
                _okText = value;
                OnPropertyChanged(nameof(OKText));
            }
        }

        /// <summary>
        /// Passed as the snapshot key of the cancellation message at load; reset to an empty string
        /// on unload.
        /// </summary>
        public string SnapshotGuid { get; set; }
        /// <summary>
        /// Sale attached to the cancellation message at load; set to null on unload.
        /// </summary>
        public Sale CancelledSale { get; set; }

        #endregion Brush

        private ISessionService sessionService;
        private ILanguageService languageService;
        private Service.Configuration.IConfigurationService configurationService;
        private IEquipmentRepository equipmentRepository;
        private Logger logger = LogManager.GetCurrentClassLogger();

        public ShowSnapshotViewModel(ISessionService sessionService, ILanguageService languageService, Service.Configuration.IConfigurationService configurationService, IEquipmentRepository equipmentRepository)
        {
            this.sessionService = sessionService;
            this.languageService = languageService;
            this.configurationService = configurationService;
            this.equipmentRepository = equipmentRepository;

            OkCommand = new RelayCommand(OK);

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        /// <summary>
        /// The sound block has its own try, so a player error is only logged. The texts, the
        /// timeout listener and the cancellation message below still run.
        /// </summary>
        private void ViewLoaded()
        {
            try
            {
                // Reads the alert flag, passing true as the second argument to GetValue.
                bool playCancelationAudioAlert = configurationService.GetValue(SettingNames.CREDITHANDLER_CANCELATIONAUDIOALERT, true);
                if (playCancelationAudioAlert)
                {
                    // Playback goes through the application dispatcher, so the player held on App
                    // is driven from the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ((App)Application.Current).MediaPlayer.Open(new System.Uri("Sounds/TransactionCanceled.wav", UriKind.Relative));
                        ((App)Application.Current).MediaPlayer.Play();
                    });
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "An exception occurred while playing cancelation audio alert");
            }

            TransactionCanceledText = languageService.GetValue("TRANSACTION_CANCELLED");
            MessageText = languageService.GetValue("TRANSACTION_CANCELLED_MESSAGE");
            ThankYouText = languageService.GetValue("THANK_YOU");
            OKText = languageService.GetValue("OK");
            // A timeout calls OK on the UI thread, closing the dialog as if the button were
            // pressed. WeakReferenceMessenger rejects a second registration of the same recipient
            // for the same message type, so every load must be matched by the Unregister in
            // ViewUnloaded.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => Application.Current.Dispatcher.Invoke(OK));

            // Log the cancellation in messages

            equipmentRepository.AddMessage(MessageTypes.ScanSales, string.Empty, "ShoppingCartCancelled", null, CancelledSale, SnapshotGuid);
        }

        /// <summary>
        /// Clears the snapshot state so that a later showing cannot log or display the previous
        /// sale or image.
        /// </summary>
        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            SnapShotImage = null;
            CancelledSale = null;
            SnapshotGuid = string.Empty;
        }

        /// <summary>
        /// Wraps the bitmap in a new brush and assigns it through SnapShotImage, so the view is
        /// notified of the change.
        /// </summary>
        public void SetImageBrush(BitmapImage bmp)
        {
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = bmp;
            SnapShotImage = brush;
        }

        /// <summary>
        /// Shared by OkCommand and the timeout handler. The close request carries no control type,
        /// only the CloseSnapshot notification, and activities are reset after it is sent.
        /// </summary>
        public void OK()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = null,
                Notification = "CloseSnapshot"
            });
            sessionService.ResetActivities();
        }
    }
}
