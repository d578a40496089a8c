/*
 * Holds the Areas, Id, Max, Offset and Shutdown values as bindable properties whose setters raise
 * a change notification only when the new value differs from the stored one.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Ui.Kiosk
{
    public class TemperatureMonitorViewModel : ObservableObject
    {
        #region Properties

        private string areas;
        private string id;
        private decimal max;
        private int offset;
        private int shutdown;
        public string Areas
        {
            get => areas;
            set
            {
                // The strings are compared by value, so assigning an equal string raises no
                // notification; every setter below follows the same pattern.
                if (value != areas)
                {
                    areas = value;
                    OnPropertyChanged(nameof(Areas));
                }
            }
        }
        public string Id
        {
            get => id;
            set
            {
                if (value != id)
                {
                    id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }
        public decimal Max
        {
            get => max;
            set
            {
                // Decimal equality ignores scale, so after Max is 1.0, assigning 1.00 changes
                // nothing and raises no notification.
                if (value != max)
                {
                    max = value;
                    OnPropertyChanged(nameof(Max));
                }
            }
        }
        public int Offset
        {
            get => offset;
            set
            {
                if (value != offset)
                {
                    offset = value;
                    OnPropertyChanged(nameof(Offset));
                }
            }
        }
        public int Shutdown
        {
            get => shutdown;
            set
            {
                if (value != shutdown)
                {
                    shutdown = value;
                    OnPropertyChanged(nameof(Shutdown));
                }
            }
        }

        #endregion Properties
    }
}
