/*
 * Bindable model for a preview entry. It holds the source text, its converted output, the brush
 * used to draw that output, any error details, and whether conversion took place. Each setter goes
 * through MvvmLight's Set, which raises PropertyChanged only when the value actually changes.
 */
using GalaSoft.MvvmLight;
using System.Windows.Media;

namespace CytaNo.Models
{
    public class PreviewModel : ObservableObject
    {
        private string _Original;
        public string Original
        {
            get => _Original;
            set => Set(ref _Original, value);
        }

        private string _Output;
        public string Output
        {
            get => _Output;
            set => Set(ref _Output, value);
        }

        private Brush _OutputForegroundColor = null;
        public Brush OutputForegroundColor
        {
            get => _OutputForegroundColor;
            set => Set(ref _OutputForegroundColor, value);
        }

        private string _ErrorDetails;
        public string ErrorDetails
        {
            get => _ErrorDetails;
            set => Set(ref _ErrorDetails, value);
        }

        private bool _IsConverted = false;
        public bool IsConverted
        {
            get => _IsConverted;
            set => Set(ref _IsConverted, value);
        }
    }
}
