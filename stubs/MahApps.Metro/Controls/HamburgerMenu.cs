// Stand-in for MahApps.Metro, written from this project's callers.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    /// <summary>List of items beside the content; clicking an item raises ItemInvoked.</summary>
    public class HamburgerMenu : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(HamburgerMenu));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(HamburgerMenu), new PropertyMetadata(-1));

        public HamburgerMenu()
        {
            var list = new FrameworkElementFactory(typeof(ListBox));
            list.SetValue(DockPanel.DockProperty, Dock.Left);
            list.SetValue(ItemsControl.DisplayMemberPathProperty, nameof(HamburgerMenuIconItem.Label));
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { RelativeSource = RelativeSource.TemplatedParent });
            list.SetBinding(Selector.SelectedIndexProperty, new Binding(nameof(SelectedIndex)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            // A click on an item invokes it, also when it is already selected.
            list.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler((s, e) =>
            {
                var item = ItemsControl.ContainerFromElement((ListBox)s, (DependencyObject)e.OriginalSource) as ListBoxItem;
                if (item != null)
                    ItemInvoked?.Invoke(this, new HamburgerMenuItemInvokedEventArgs { InvokedItem = ((ListBox)s).ItemContainerGenerator.ItemFromContainer(item) });
            }), true);
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(list);
            dock.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(HamburgerMenu)) { VisualTree = dock };
        }

        public event EventHandler<HamburgerMenuItemInvokedEventArgs> ItemInvoked;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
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
