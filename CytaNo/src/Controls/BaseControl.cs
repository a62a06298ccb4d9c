/*
 * Base for the app's content controls that, on first load, applies the theme, finds the child
 * controls, translates their text and restores their settings from a registry path built from
 * Feature. Subclasses set Feature and the flags before the control is loaded;
 * TextAndConfigControls, ConfigControls and OnlyConfig cut the load sequence short at fixed
 * points. Release writes the settings back and relies on RegConfigPath and ConfigControlList
 * having been set during load.
 */
using CytaNo.Function;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;

namespace CytaNo.Controls
{
    public class BaseControl : MetroContentControl
    {
        #region parameters
        public string Feature;
        public string HelpURL;

        /// <summary>
        /// When set, a feature's settings are loaded once across all instances, tracked in the
        /// shared WindowHelperBase.OnlyConfigList.
        /// </summary>
        public bool OnlyConfig;
        public bool TextAndConfigControls = true;
        public bool ConfigControls = true;
        public string RegConfigPath;
        public bool Fristinitialize;

        public bool AllInitialized; // due to BaseControl_Loaded() could be called more than one time.

        public bool ShowWindow;
        public string DataContextPropertyPath;
        public Control LastControl;
        public List<Control> ContentControlList;
        public List<Control> ConfigControlList;
        /// <summary>
        /// Passed to TraverseChildControls together with the two lists it fills; subclasses add
        /// controls here before load.
        /// </summary>
        public List<Control> ConfigControlSkipList;
        public List<string> AutoExtractList;

        #endregion

        public BaseControl()
        {
            ConfigControlSkipList = new List<Control>();
            AutoExtractList = new List<string>();
            InitializeControlProperties();
        }

        private void BaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception stops the remaining steps and is swallowed, so loading never throws
            // into WPF.
            try
            {
                if (AllInitialized)
                {
                    return;
                }
                AllInitialized = true;


                GlobalHelperBase.CurrentTheme.LoadCurrentTheme(this);

                // The feature name is appended directly, e.g. a Feature of "Search" gives
                // RegistryWindowPath followed by "Search".
                RegConfigPath = GlobalHelperBase.CurrentRegistry.RegistryWindowPath + Feature;
                Fristinitialize = GlobalHelperBase.CurrentWindow.WindowIsFristinitialize(RegConfigPath);
                HelpURL = GlobalHelperBase.CurrentWindow.GetHelpURL(Feature);

                if(!TextAndConfigControls)
                {
                    return;
                }

                //ContentControlList, ConfigControlList
                GlobalHelperBase.CurrentWindow.TraverseChildControls(this.Content as DependencyObject, ConfigControlSkipList, ref ContentControlList, ref ConfigControlList);


                // Works on the lists that TraverseChildControls filled through its ref arguments
                // just before.
                GlobalHelperBase.CurrentWindow.UpdateControlText(Feature, ContentControlList, AutoExtractList);

                if(!ConfigControls)
                {
                    return;
                }

                // A feature already in the shared list skips config loading; it is added only
                // after InitializeControlConfig returns, so a load that throws is tried again by
                // the next instance.
                if (OnlyConfig && WindowHelperBase.OnlyConfigList.Contains(Feature))
                {
                    return;
                }

                //ConfigControlList
                GlobalHelperBase.CurrentWindow.InitializeControlConfig(Fristinitialize, RegConfigPath, ConfigControlList);

                if (OnlyConfig)
                {
                    WindowHelperBase.OnlyConfigList.Add(Feature);
                }
            }
            catch
            {
            }
        }

        #region inherit method
        /// <summary>
        /// due to close control click close button, give it been deleted from collection.
        /// </summary>
        public virtual void Release()
        {
            // Saves the values of the config controls found at load; an override that skips the
            // base call saves nothing.
            GlobalHelperBase.CurrentWindow.SaveControlConfig(RegConfigPath, ConfigControlList);
        }
        #endregion

        #region private method
        private void InitializeControlProperties()
        {
            // Subscribing in the constructor makes the setup run for every subclass without it
            // calling anything.
            this.Loaded += BaseControl_Loaded;
        }

        #endregion

        #region  inherit

        /// <summary>
        /// 是否显示原始数据。
        /// </summary>
        /// <param name="aShow"></param>
        public virtual void SetShowOriginal(bool aShow)
        { 
        }

        #endregion
    }
}
