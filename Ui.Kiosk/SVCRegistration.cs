/*
 * Holds the registration form's fields as strings that start empty rather than null, and raises
 * PropertyChanged on every set. Screens can clear or validate a field by its property name, which
 * is resolved through reflection.
 */
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;

namespace Ui.Kiosk
{
    // What the card-registration screens collect: the card's numbers and security code, then the card holder.
    public class SVCRegistration : INotifyPropertyChanged
    {
        private string cardNumberFull = string.Empty;
        private string cardNumberAuto = string.Empty;
        private string csv = string.Empty;
        private string firstName = string.Empty;
        private string lastName = string.Empty;
        private string accountName = string.Empty;
        private string password = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public string CardNumberFull { get => cardNumberFull; set { cardNumberFull = value; Changed(nameof(CardNumberFull)); } }
        public string CardNumberAuto { get => cardNumberAuto; set { cardNumberAuto = value; Changed(nameof(CardNumberAuto)); } }
        public string CSV { get => csv; set { csv = value; Changed(nameof(CSV)); } }
        public string FirstName { get => firstName; set { firstName = value; Changed(nameof(FirstName)); } }
        public string LastName { get => lastName; set { lastName = value; Changed(nameof(LastName)); } }
        public string AccountName { get => accountName; set { accountName = value; Changed(nameof(AccountName)); } }
        public string Password { get => password; set { password = value; Changed(nameof(Password)); } }
        public bool EmailIsAccountName { get; set; }

        // Empties the named field.
        public void ClearField(string field)
        {
            // An unknown name is ignored; the value is set through the property, so bindings see
            // the change.
            GetType().GetProperty(field)?.SetValue(this, string.Empty);
        }

        // The number of errors in the named field: 0 when it is valid.
        public int Validate(string field)
        {
            // An unknown name, or a property that is not a string, reads as empty and so fails the
            // default rule.
            string value = (GetType().GetProperty(field)?.GetValue(this) as string) ?? string.Empty;
            // Only digits are counted, so spaces or dashes in a card number do not count against
            // it: "4111 1111 1111 1111" has 16 digits and passes.
            int digits = value.Count(char.IsDigit);
            bool valid;
            switch (field)
            {
                case nameof(CardNumberFull): valid = digits >= 15 && digits <= 19; break;
                case nameof(CardNumberAuto): valid = digits >= 8 && digits <= 12; break;
                // The code must be all digits: "12a" has 2 digits in 3 characters and fails.
                case nameof(CSV): valid = digits >= 3 && digits <= 4 && digits == value.Length; break;
                // With EmailIsAccountName set, the name must parse as a mail address; otherwise
                // any non-blank text passes.
                case nameof(AccountName): valid = !EmailIsAccountName ? value.Trim().Length > 0 : MailAddress.TryCreate(value, out _); break;
                // Any six characters pass, spaces included.
                case nameof(Password): valid = value.Length >= 6; break;
                // FirstName and LastName fall here and need only non-blank text.
                default: valid = value.Trim().Length > 0; break;
            }
            return valid ? 0 : 1;
        }

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
