// Stand-in for MahApps.Metro, written from this project's callers.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>Window with a bar of left/right commands above the content and a layer where dialogs show.</summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty LeftWindowCommandsProperty = DependencyProperty.Register(nameof(LeftWindowCommands), typeof(WindowCommands), typeof(MetroWindow));
        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow));
        private static readonly ControlTemplate WindowTemplate = BuildTemplate();
        private bool closeButtonEnabled = true;

        public MetroWindow()
        {
            Template = WindowTemplate;
        }

        public WindowCommands LeftWindowCommands { get => (WindowCommands)GetValue(LeftWindowCommandsProperty); set => SetValue(LeftWindowCommandsProperty, value); }
        public WindowCommands RightWindowCommands { get => (WindowCommands)GetValue(RightWindowCommandsProperty); set => SetValue(RightWindowCommandsProperty, value); }

        public bool IsCloseButtonEnabled
        {
            get => closeButtonEnabled;
            set { closeButtonEnabled = value; ApplyCloseButton(); }
        }

        internal Grid DialogHost
        {
            get { ApplyTemplate(); return (Grid)Template.FindName("PART_Dialogs", this); }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            ApplyCloseButton();
        }

        private void ApplyCloseButton()
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            if (handle != IntPtr.Zero)
                EnableMenuItem(GetSystemMenu(handle, false), 0xF060 /* SC_CLOSE */, closeButtonEnabled ? 0u : 1u /* MF_GRAYED */);
        }

        private static ControlTemplate BuildTemplate()
        {
            var bar = new FrameworkElementFactory(typeof(DockPanel));
            bar.SetValue(DockPanel.DockProperty, Dock.Top);
            bar.SetResourceReference(Panel.BackgroundProperty, "MahApps.Brushes.Accent");
            foreach (var commands in new[] { RightWindowCommandsProperty, LeftWindowCommandsProperty })
            {
                var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
                presenter.SetValue(DockPanel.DockProperty, commands == RightWindowCommandsProperty ? Dock.Right : Dock.Left);
                presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(commands));
                bar.AppendChild(presenter);
            }
            var content = new FrameworkElementFactory(typeof(AdornerDecorator));
            content.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(bar);
            dock.AppendChild(content);
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(dock);
            grid.AppendChild(new FrameworkElementFactory(typeof(Grid), "PART_Dialogs"));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.AppendChild(grid);
            return new ControlTemplate(typeof(MetroWindow)) { VisualTree = border };
        }

        [DllImport("user32.dll")] private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")] private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
    }

    /// <summary>Row of items shown in the window's command bar.</summary>
    public class WindowCommands : ItemsControl
    {
        private static readonly ItemsPanelTemplate RowPanel = BuildPanel();

        public WindowCommands()
        {
            ItemsPanel = RowPanel;
        }

        public bool ShowSeparators { get; set; }

        private static ItemsPanelTemplate BuildPanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return new ItemsPanelTemplate(panel);
        }
    }

    public class MetroContentControl : ContentControl { }

    public class MetroTabControl : TabControl { }

    public class MetroTabItem : TabItem
    {
        public bool CloseButtonEnabled { get; set; }
    }

    public class MetroProgressBar : ProgressBar { }

    public class NumericUpDown : Control
    {
        public double? Value { get; set; }
    }
}
