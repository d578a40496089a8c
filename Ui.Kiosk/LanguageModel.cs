/*
 * One editable translation row holding a key, a language code and a value. Each value assignment
 * raises change notification and passes the new text to the LanguageViewModel resolved from
 * App.Current.Services, which applies it to the matching shown entry.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    public class LanguageModel : ObservableObject
    {
        public string LanguageModelKey { get; set; }

        public string LanguageCode { get; set; }

        private string languageModelValue;

        public string LanguageModelValue
        {
            get { return languageModelValue; }
            set 
            { 
                languageModelValue  = value;
                OnPropertyChanged(nameof(LanguageModelValue));
                ValueChanged();
            }
        }

        private void ValueChanged()
        {
            var languageViewModel = App.Current.Services.GetService<LanguageViewModel>();
            languageViewModel.SaveValueChanges(this.LanguageModelKey,this.LanguageModelValue,this.LanguageCode);
        }
    }
}
