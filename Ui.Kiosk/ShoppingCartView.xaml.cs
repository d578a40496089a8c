using System.Windows.Controls;
namespace Ui.Kiosk;

/// <summary>
/// Interaction logic for ShoppingCartView.xaml
/// </summary>
public partial class ShoppingCartView : UserControl
{
    public ShoppingCartView(ShoppingCartViewModel viewModel)
    {
        InitializeComponent();
        // Bindings declared in the XAML resolve against this view model.
        this.DataContext = viewModel;
    }
}
