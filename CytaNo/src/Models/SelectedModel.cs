/*
 * Bindable Selected flag, false by default, that notifies listeners whenever its value changes.
 */
using GalaSoft.MvvmLight;

namespace CytaNo.Models
{
    public class SelectedModel : ObservableObject
    {
        private bool _Selected = false;
        public bool Selected
        {
            get => _Selected;
            set => Set(ref _Selected, value);
        }
    }
}
