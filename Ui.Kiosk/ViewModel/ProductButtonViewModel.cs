using CommunityToolkit.Mvvm.ComponentModel;

namespace Ui.Kiosk.ViewModel
{
    // Registered by IocContainer; no screen uses it yet (the product buttons are built by ProductSearchViewModel).
    public class ProductButtonViewModel : ObservableObject
    {
    }
}
