/*
 * Asks CurrentTheme for ResourceName's image template on every conversion. A bound true passes
 * true as the size flag; false, null or non-bool values pass false. ConvertBack returns
 * Binding.DoNothing, so nothing writes back.
 */
using CytaNo.Function;
using System;
using System.Globalization;
using System.Windows.Data;

namespace CytaNo.Converters
{
    /// <summary>
    /// 按绑定值（true 为大图）返回 ResourceName 的图片模板
    /// </summary>
    public class ImageContentConverterSize : IValueConverter
    {
        public string ResourceName { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GlobalHelperBase.CurrentTheme.GetImageTemplate(ResourceName, value is bool aBigSize && aBigSize);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
