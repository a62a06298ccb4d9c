/*
 * Turns a bound bool into a theme image. True gives CurrentTheme's image for ResourceName; false,
 * null or any non-bool value gives null. ConvertBack returns Binding.DoNothing, so two-way
 * bindings never write back.
 */
using CytaNo.Function;
using System;
using System.Globalization;
using System.Windows.Data;

namespace CytaNo.Converters
{
    /// <summary>
    /// 绑定值为 true 时显示 ResourceName 的图片，否则不显示
    /// </summary>
    public class BooleanToImageConverter : IValueConverter
    {
        public string ResourceName { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool aShow && aShow ? GlobalHelperBase.CurrentTheme.GetImageSource(ResourceName) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
