// Stand-in for MahApps.Metro, written from this project's callers.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace MahApps.Metro.Controls
{
    /// <summary>List of items beside the content; choosing an item raises ItemInvoked.</summary>
    public class HamburgerMenu : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(HamburgerMenu));

        public HamburgerMenu()
        {
            var list = new FrameworkElementFactory(typeof(ListBox));
            list.SetValue(DockPanel.DockProperty, Dock.Left);
            list.SetValue(ItemsControl.DisplayMemberPathProperty, nameof(HamburgerMenuIconItem.Label));
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { RelativeSource = RelativeSource.TemplatedParent });
            list.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler((s, e) =>
            {
                if (e.OriginalSource == s && ((ListBox)s).SelectedItem != null)
                    ItemInvoked?.Invoke(this, new HamburgerMenuItemInvokedEventArgs { InvokedItem = ((ListBox)s).SelectedItem });
            }));
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(list);
            dock.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(HamburgerMenu)) { VisualTree = dock };
        }

        public event EventHandler<HamburgerMenuItemInvokedEventArgs> ItemInvoked;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    }

    public class HamburgerMenuItemCollection : ObservableCollection<HamburgerMenuIconItem> { }

    public class HamburgerMenuIconItem : DependencyObject
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(HamburgerMenuIconItem));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register(nameof(Tag), typeof(object), typeof(HamburgerMenuIconItem));

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public object Tag { get => GetValue(TagProperty); set => SetValue(TagProperty, value); }
    }

    public class HamburgerMenuItemInvokedEventArgs : EventArgs
    {
        public object InvokedItem { get; internal set; }
    }
}
