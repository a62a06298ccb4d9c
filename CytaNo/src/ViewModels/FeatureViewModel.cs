/*
 * Base view model exposing two public fields: Feature, which derived constructors assign, and a
 * window reference, MainWindow, which starts null.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CytaNo.Function;
using _Data = CytaNo.Properties.Resources;

using System.Windows;
using AIService;
using System.Net.Http;
using System.Windows.Media.Animation;
using CytaNo.Models;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;


namespace CytaNo.ViewModels
{
    public class FeatureViewModel : ViewModelBase
    {
        public string Feature = "";
        public Window MainWindow = null;

    }
}
