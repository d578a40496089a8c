/*
 * Maps four routed events (Loaded, Unloaded, PreviewMouseDown, PreviewKeyDown) to attached
 * ICommand properties. Each Get/Set pair is the accessor XAML needs to set one of them. Register
 * builds every property together with the single handler that serves it.
 */
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    // Runs a view model's command on a view event (Microsoft.Xaml.Behaviors.Wpf is not available):
    // local:ViewCommands.Loaded="{Binding ViewLoadedCommand}" local:ViewCommands.Unloaded="{Binding ViewUnloadedCommand}"
    public static class ViewCommands
    {
        public static readonly DependencyProperty LoadedProperty = Register("Loaded", FrameworkElement.LoadedEvent);
        public static readonly DependencyProperty UnloadedProperty = Register("Unloaded", FrameworkElement.UnloadedEvent);
        public static readonly DependencyProperty PreviewMouseDownProperty = Register("PreviewMouseDown", UIElement.PreviewMouseDownEvent);
        public static readonly DependencyProperty PreviewKeyDownProperty = Register("PreviewKeyDown", UIElement.PreviewKeyDownEvent);

        public static ICommand GetLoaded(DependencyObject d) { return (ICommand)d.GetValue(LoadedProperty); }
        public static void SetLoaded(DependencyObject d, ICommand value) { d.SetValue(LoadedProperty, value); }
        public static ICommand GetUnloaded(DependencyObject d) { return (ICommand)d.GetValue(UnloadedProperty); }
        public static void SetUnloaded(DependencyObject d, ICommand value) { d.SetValue(UnloadedProperty, value); }
        public static ICommand GetPreviewMouseDown(DependencyObject d) { return (ICommand)d.GetValue(PreviewMouseDownProperty); }
        public static void SetPreviewMouseDown(DependencyObject d, ICommand value) { d.SetValue(PreviewMouseDownProperty, value); }
        public static ICommand GetPreviewKeyDown(DependencyObject d) { return (ICommand)d.GetValue(PreviewKeyDownProperty); }
        public static void SetPreviewKeyDown(DependencyObject d, ICommand value) { d.SetValue(PreviewKeyDownProperty, value); }

        // The handler is added once to an element, when the property is set; it runs whatever command the property holds
        // then, with the event args as parameter.
        private static DependencyProperty Register(string name, RoutedEvent routedEvent)
        {
            // Declared before the handler so the lambda can capture it. RegisterAttached below
            // fills it in before any element can carry the property.
            DependencyProperty property = null;
            RoutedEventHandler handler = (sender, args) =>
            {
                // The cast to UIElement holds because the callback below adds the handler only to
                // UIElements.
                ICommand command = (ICommand)((UIElement)sender).GetValue(property);
                // CanExecute and Execute both get the routed event args, so the command's
                // parameter must accept them. A command whose CanExecute is false is skipped
                // without notice.
                if (command != null && command.CanExecute(args))
                {
                    command.Execute(args);
                }
            };
            property = DependencyProperty.RegisterAttached(name, typeof(ICommand), typeof(ViewCommands),
                new PropertyMetadata(null, (d, e) =>
                {
                    // Only a change from no command to a command adds the handler. Swapping
                    // commands, or clearing to null, leaves the handler in place, and it then
                    // finds the new command or null.
                    if (d is UIElement element && e.OldValue == null && e.NewValue != null)
                    {
                        // Removing first keeps the element at one subscription when the property
                        // goes from a command to null and back, which passes the test above again.
                        element.RemoveHandler(routedEvent, handler);
                        element.AddHandler(routedEvent, handler);
                    }
                }));
            return property;
        }
    }
}
