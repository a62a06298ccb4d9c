/*
 * Picks the MahApps.Metro theme that matches the host Office application and its light or dark
 * setting, then serves brushes, styles and images from cached resource dictionaries.
 * IsOfficeDarkTheme reads the registry on every call, and ThemeStylesName and FixAccentName
 * combine its answer with CurrentOffice to build ThemeUri. InitializeAllResource loads the theme,
 * generic and image dictionaries once, and every lookup calls it first, so callers need no setup
 * order. LoadCurrentTheme strips any MahApps theme dictionary from an element before adding the
 * cached one. Failures are swallowed and become null or a fixed fallback brush.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CytaNo.Function
{
    public class ThemeHelper
    {
        /// <summary>
        /// Pack URIs into this assembly's Themes folder for the generic styles and the image
        /// resources.
        /// </summary>
        public static readonly Uri GenericUri = new Uri("/CytaNo;component/Themes/Generic.xaml", UriKind.RelativeOrAbsolute);
        public static readonly Uri ImageUri = new Uri("/CytaNo;component/Themes/Image.xaml", UriKind.RelativeOrAbsolute);

        /// <summary>
        /// Must match the start of ThemeUri, because RemoveThemeFromDictionaries recognises theme
        /// dictionaries only by this prefix.
        /// </summary>
        public static readonly string ThemesPrefix = "pack://application:,,,/MahApps.Metro;component/Styles/Themes/";
        public static readonly string ThemeLight = "Light";
        public static readonly string ThemeDark = "Dark";
        public static readonly string AccentLightExcel = "Emerald";
        public static readonly string AccentDarkExcel = "Green";
        public static readonly string AccentLightOutlook = "Blue";
        public static readonly string AccentDarkOutlook = "Cyan";
        public static readonly string AccentLightWord = "Blue";
        public static readonly string AccentDarkWord = "Cyan";
        public static readonly string AccentLightPowerPoint = "Orange";
        public static readonly string AccentDarkPowerPoint = "Orange";
        /// <summary>
        /// Cached after the first successful load and built from the dark setting read at that
        /// moment, so a later Office theme change is not picked up unless the field is set back to
        /// null.
        /// </summary>
        public ResourceDictionary ThemeResource;
        public ResourceDictionary GenericResource;
        public ResourceDictionary ImageResource;
        /// <summary>
        /// Office major version used to build the registry key that IsOfficeDarkTheme reads.
        /// </summary>
        public int Version = 0;

        public OfficeType CurrentOffice = OfficeType.Excel;

        public string ThemeStylesName
        {
            get
            {
                if (IsOfficeDarkTheme())
                {
                    return ThemeDark;
                }
                return ThemeLight;
            }
        }

        public string FixAccentName
        {
            get
            {
                // Each Office type maps to a light and a dark accent name; a value outside the
                // four defined members falls through to the dark PowerPoint accent.
                switch (CurrentOffice)
                {
                    case OfficeType.Excel:
                        if (IsOfficeDarkTheme())
                        {
                            return AccentDarkExcel;
                        }
                        return AccentLightExcel;
                    case OfficeType.Outlook:
                        if (IsOfficeDarkTheme())
                        {
                            return AccentDarkOutlook;
                        }
                        return AccentLightOutlook;
                    case OfficeType.Word:
                        if (IsOfficeDarkTheme())
                        {
                            return AccentDarkWord;
                        }
                        return AccentLightWord;
                    case OfficeType.PowerPoint:
                        if (IsOfficeDarkTheme())
                        {
                            return AccentDarkPowerPoint;
                        }
                        return AccentLightPowerPoint;
                }
                return AccentDarkPowerPoint;
            }
        }

        /// <summary>
        /// Reads the registry twice, once for the style name and once for the accent; Excel in dark
        /// mode gives ".../Themes/Dark.Green.xaml".
        /// </summary>
        public Uri ThemeUri { get { return new Uri($"pack://application:,,,/MahApps.Metro;component/Styles/Themes/{ThemeStylesName}.{FixAccentName}.xaml", UriKind.Absolute); } }
        public Brush ThemeBackground
        {
            get
            {
                try
                {
                    // A missing key makes the dictionary indexer return null, so ?? supplies the
                    // fixed fallback colour.
                    return GetThemeBrush("MahApps.Brushes.ThemeBackground") ?? Brushes.White;
                }
                catch { }
                return Brushes.White;
            }
        }
        public Brush ThemeForeground
        {
            get
            {
                try
                {
                    return GetThemeBrush("MahApps.Brushes.ThemeForeground") ?? Brushes.Black;
                }
                catch { }
                return Brushes.Black;
            }
        }
        public Brush ThemeAccent
        {
            get
            {
                try
                {
                    return GetThemeBrush("MahApps.Brushes.Accent") ?? Brushes.DarkGreen;
                }
                catch { }
                return Brushes.DarkGreen;
            }
        }
        public Brush ThemeLightAccent
        {
            get
            {
                try
                {
                    // Dark mode uses the full accent and light mode the paler Accent4. The mode is
                    // read now, so it can differ from the mode the cached ThemeResource was built
                    // with.
                    return (IsOfficeDarkTheme() ? GetThemeBrush("MahApps.Brushes.Accent") : GetThemeBrush("MahApps.Brushes.Accent4")) ?? Brushes.OrangeRed;
                }
                catch { }
                return Brushes.OrangeRed;
            }
        }
        public Brush White => Brushes.White;
        public Brush Black => Brushes.Black;
        /// <summary>
        /// Unlike the brushes above, these have no fallback and are null when the theme failed to
        /// load or lacks the key.
        /// </summary>
        public Brush LightGray => GetThemeBrush("MahApps.Brushes.Gray7");
        public Brush Gray => GetThemeBrush("MahApps.Brushes.Gray2");
        public Brush Transparent => Brushes.Transparent;

        public System.Drawing.Color ConvertWPFColorToDrawingColor(Brush aWPFBrush)
        {
            // Only a SolidColorBrush converts; any other brush throws InvalidCastException, a null
            // brush throws too, and nothing here catches either.
            System.Windows.Media.Color color = ((System.Windows.Media.SolidColorBrush)aWPFBrush).Color;
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public ThemeHelper(OfficeType aOfficeType, int aVersion)
        {
            try
            {
                CurrentOffice = aOfficeType;
                Version = aVersion;
                // Leaving the dictionaries null defers loading to the first InitializeAllResource
                // call.
                ThemeResource = null;
                GenericResource = null;
            }
            catch { }
        }

        public void InitializeAllResource()
        {
            try
            {
                // Each dictionary loads only while its field is null. If one load throws, the
                // later ones are skipped for this call and retried on the next.
                if (ThemeResource == null)
                {
                    ThemeResource = new ResourceDictionary() { Source = ThemeUri };
                }
                if (GenericResource == null)
                {
                    GenericResource = new ResourceDictionary() { Source = GenericUri };
                }
                if (ImageResource == null)
                {
                    ImageResource = new ResourceDictionary() { Source = ImageUri };
                }
            }
            catch { }
        }

        public void RemoveExistingTheme(FrameworkElement aElement)
        {
            try
            {
                RemoveThemeFromDictionaries(aElement.Resources.MergedDictionaries);
            }
            catch { }
        }

        private void RemoveThemeFromDictionaries(System.Collections.ObjectModel.Collection<ResourceDictionary> dictionaries)
        {
            ResourceDictionary themeDictionaryToRemove = null;
            // Matches are only recorded during the loop and removed afterwards, because removing
            // from the collection while enumerating it would throw. Nested dictionaries are
            // searched only under entries that do not match.
            foreach (var dictionary in dictionaries)
            {
                if (dictionary.Source != null && dictionary.Source.ToString().StartsWith(ThemesPrefix))
                {
                    // When several dictionaries at one level match, only the last one seen is
                    // removed.
                    themeDictionaryToRemove = dictionary;
                }
                else
                {
                    RemoveThemeFromDictionaries(dictionary.MergedDictionaries);
                }
            }
            if (themeDictionaryToRemove != null)
            {
                dictionaries.Remove(themeDictionaryToRemove);
            }
        }

        public void LoadCurrentTheme(FrameworkElement aElement)
        {
            try
            {
                InitializeAllResource();
                // A null ThemeResource means the theme failed to load, so the element keeps
                // whatever theme it already has.
                if (ThemeResource == null)
                {
                    return;
                }
                // Removing first keeps the element from holding two theme dictionaries at once.
                RemoveExistingTheme(aElement);
                aElement.Resources.MergedDictionaries.Add(ThemeResource);
            }
            catch { }
        }

        public Brush GetThemeBrush(string aBrushName)
        {
            try
            {
                InitializeAllResource();
                return (System.Windows.Media.Brush)ThemeResource[aBrushName];
            }
            catch { }
            return null;
        }

        public bool IsOfficeDarkTheme()
        {
            try
            {
                // With Version N the key read is software\Microsoft\Office\N.0\Common\.
                string keyPath = string.Format(@"software\Microsoft\Office\{0}.0\Common\", Version);
                int value = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<int>(keyPath, "UI Theme",
                    GlobalHelperBase.CurrentRegistry.DefaultIntegerNegative, false);

                if (value == 3 || value == 4)
                {
                    return true; //Dark theme gray or black.
                }

                // AppsUseLightTheme equal to 0 means Windows apps are in dark mode; any other
                // value read counts as light.
                if (value == 6) //Use Windows theme
                {
                    var windowsDarkValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<int>(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme",
                        GlobalHelperBase.CurrentRegistry.DefaultIntegerNegative, false);
                    return windowsDarkValue == 0;
                }
            }
            catch { }
            // Any other UI Theme value, or an exception while reading, counts as light.
            return false;
        }

        public Style GetGenericStyle(string aStyleName)
        {
            try
            {
                InitializeAllResource();
                // A missing key gives null; a resource that is not a Style throws the cast, which
                // is caught and also gives null.
                return (Style)GenericResource[aStyleName];
            }
            catch { }
            return null;
        }

        public DataTemplate GetImageTemplate(string aResourceName, bool aBigSize = false)
        {
            try
            {
                if (string.IsNullOrEmpty(aResourceName))
                {
                    return null;
                }
                InitializeAllResource();
                // Large variants use the same key with "32" appended, so "Save" becomes "Save32".
                string name = aBigSize ? aResourceName + "32" : aResourceName;
                return (DataTemplate)ImageResource[name];
            }
            catch { }
            return null;
        }

        public ContentControl GetContentControl(string aResourceName)
        {
            var content = new ContentControl();
            // The template may be null, which leaves an empty control.
            content.ContentTemplate = GetImageTemplate(aResourceName);
            return content;
        }

        public ContentControl GetContentControl(string aResourceName, string aBindingPath)
        {
            var content = new ContentControl();
            try
            {
                // ContentTemplate is bound to aBindingPath on the control's DataContext and passed
                // through the converter, which is given aResourceName. Any failure returns the
                // control unbound.
                var binding = new Binding(aBindingPath);
                var converter = new Converters.ImageContentConverterSize();
                converter.ResourceName = aResourceName;
                binding.Converter = converter;
                content.SetBinding(ContentControl.ContentTemplateProperty, binding);
            }
            catch { }
            return content;
        }

        public ImageSource GetImageSource(string aResourceName, bool aBigSize = false)
        {
            try
            {
                InitializeAllResource();
                string name = aBigSize ? aResourceName + "32" : aResourceName;
                return (ImageSource)ImageResource[name];
            }
            catch { }
            return null;
        }

        public System.Windows.Controls.Image GetImageControl(string aResourceName, string aBindingPath)
        {
            var image = new System.Windows.Controls.Image();
            try
            {
                var binding = new Binding(aBindingPath);
                // Follows the same pattern as the binding overload of GetContentControl, but binds
                // the Image's Source instead of a template.
                var converter = new Converters.BooleanToImageConverter();
                converter.ResourceName = aResourceName;
                binding.Converter = converter;
                image.SetBinding(System.Windows.Controls.Image.SourceProperty, binding);
            }
            catch { }
            return image;
        }

        public ImageSource ConvertIconToImageSource(System.Drawing.Icon aIcon)
        {
            try
            {
                using (System.Drawing.Bitmap bitmap = aIcon.ToBitmap())
                using (MemoryStream memory = new MemoryStream())
                {
                    bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                    // Rewinds the stream so the decoder reads the PNG from its start rather than
                    // from where Save stopped.
                    memory.Position = 0;
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    // OnLoad decodes everything during EndInit, which lets the using block dispose
                    // the stream afterwards; Freeze then makes the image usable from other
                    // threads.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = memory;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                    return bitmapImage;
                }
            }
            catch { }
            return null;
        }

        public System.Windows.Controls.Image GetViewImageControl(string aResourceName)
        {
            return null;
        }

        /// <summary>
        /// Selects which accent pair FixAccentName returns.
        /// </summary>
        public enum OfficeType
        {
            Excel,
            Outlook,
            Word,
            PowerPoint,
        }
    }
}
