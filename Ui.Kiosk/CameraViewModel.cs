/*
 * Streams live camera frames into the bound VideoFrame image and takes a snapshot when a
 * ShoppingCartCancelledMessage arrives. When the camera setting is enabled, ViewLoaded fetches the
 * camera from the device service, subscribes to its frame event and registers for the message;
 * ViewUnloaded undoes both. Frames are converted on the UI thread. The snapshot path clones
 * whatever frame is current and hands it to the snapshot view model, then saves it, optionally
 * uploads it and asks the host window to show the snapshot dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Device;
using System;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Ui.Kiosk
{
    public class CameraViewModel : ObservableObject
    {
        private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The Command to invoked when the view is loaded.
        /// </summary>
        public ICommand ViewLoadedCommand { get; private set; }

        /// <summary>
        /// The Command to invoked when the view is unloaded.
        /// </summary>
        public ICommand ViewUnloadedCommand { get; private set; }
        private BitmapImage videoFrame;
        public BitmapImage VideoFrame
        {
            get
            {
                return videoFrame;
            }
            set
            {
                videoFrame = value;
                OnPropertyChanged("VideoFrame");
            }
        }

        private IDeviceService deviceService;
        private ICamera camera;
        private AutoResetEvent takeNextTrigger;

        private IConfigurationService configurationService;
        private IEquipmentRepository equipmentRepository;
        /// <summary>
        /// Placeholder shown until the first frame arrives. TakeSnapShot also compares against it
        /// to tell that no real frame has been captured.
        /// </summary>
        BitmapImage noCameraImage;



        public CameraViewModel(IDeviceService deviceService, IConfigurationService configurationService, IEquipmentRepository equipmentRepository)
        {
            this.deviceService = deviceService;
            this.configurationService = configurationService;
            this.equipmentRepository = equipmentRepository;
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            takeNextTrigger = new AutoResetEvent(true);
            noCameraImage = (BitmapImage)(Application.Current).FindResource("NoCameraImage");

        }

        // Used to release the camera resource
        private void ViewUnloaded()
        {
            // Only a camera obtained in ViewLoaded has a frame handler and a message registration
            // to remove, so both are undone together.
            if (camera != null)
            {
                camera.FrameChanged -= Camera_FrameChanged;
                WeakReferenceMessenger.Default.Unregister<ShoppingCartCancelledMessage>(this);
            }
        }

        private void ViewLoaded()
        {
            if (configurationService.GetValue(SettingNames.CAMERAENABLED, true) == true)
            {
                camera = deviceService.GetDevice<ICamera>();

                camera.FrameChanged += Camera_FrameChanged;
                // Starts on the placeholder so the view has an image before the camera raises its
                // first frame.
                VideoFrame = noCameraImage;
                WeakReferenceMessenger.Default.Register<ShoppingCartCancelledMessage>(this, (r, m) =>
                {
                    TakeSnapShot(m);
                });
            }
            else
            {
                // With the camera disabled, no device is fetched and no message handler is
                // registered, so TakeSnapShot is never reached.
                VideoFrame = null;

            }
        }

        // Event Handler for Frame changed
        private void Camera_FrameChanged(object sender, Bitmap bitmap)
        {
            try
            {
                // Dispatcher.Invoke runs the conversion and the bound property update on the UI
                // thread and blocks the calling thread until they finish. Errors are logged rather
                // than passed back to the camera's event.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    VideoFrame = bitmap.ToBitmapImage();
                }));
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An exception was thrown by the camera");
            }
        }

        // Takes a snapshot of the current image and saves it to the configured snapshot path
        private void TakeSnapShot(ShoppingCartCancelledMessage msg)
        {
            try
            {
                if (configurationService.GetValue(SettingNames.CAMERAENABLED, true) == true)
                {

                    // Cloning copies the current frame, so later frames that replace VideoFrame do
                    // not alter the snapshot.
                    var image = videoFrame.Clone();

                    var snapshotViewModel = App.Current.Services.GetService<ShowSnapshotViewModel>();
                    snapshotViewModel.SetImageBrush(image);
                    // If only the placeholder is showing, nothing is saved, uploaded or displayed,
                    // though the snapshot view model has already been given the image.
                    if (!image.IsEqual(noCameraImage))
                    {
                        image.Save(configurationService.GetValue(SettingNames.CAMERASNAPSHOTPATH));

                        if (configurationService.GetValue(SettingNames.CAMERASNAPSHOTUPLOAD, false) == true)
                        {
                            var imageFile = new DataFile()
                            {
                                Id = Guid.NewGuid().ToString(),
                                Data = image.ToBytes(),
                            };

                            // The new GUID is given to the snapshot view model before the file is
                            // stored, so it is set even if the upsert throws.
                            snapshotViewModel.SnapshotGuid = imageFile.Id;
                            equipmentRepository.UpsertDataFile(imageFile);
                        }
                        WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                        {
                            UserControlType = typeof(ShowSnapshotControl),
                            DialogTimeout = new DialogTimeoutMessage { Name = "DisplaySnapShot", Timeout = 7000 },
                            Notification = "TakeSnapshot"
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An exception was thrown while attempting to take a camera snapshot");
            }
        }
    }
}
