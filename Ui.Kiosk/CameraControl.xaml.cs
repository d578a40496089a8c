/*
 * Loads the camera control's markup and binds it to the CameraViewModel supplied by the
 * application's service container.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class CameraControl : UserControl
    {
        public CameraControl()
        {
            InitializeComponent();
            this.DataContext = App.Current.Services.GetService<CameraViewModel>();
        }
    }
}
