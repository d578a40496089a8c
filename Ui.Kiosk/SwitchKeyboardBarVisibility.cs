/*
 * Plain message payloads, one for keyboard bar visibility and one for cart-button visibility.
 */
namespace Ui.Kiosk
{
    public class SwitchKeyboardBarVisibility
    {
        public bool IsVisible { get; set; }
    }

    public class ViewCartButtonVisible
    {
        public bool Visible { get; set; }
        public string Notification { get; set; }
    }

}
