// Stand-in for gong-wpf-dragdrop, written from this project's callers.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
        void DragEnter(IDropInfo dropInfo);
        void DragLeave(IDropInfo dropInfo);
    }

    /// <summary>
    /// gong-wpf-dragdrop's IDropInfo also carries the insert index and position, the drag source
    /// information and more; this one has only these five members.
    /// </summary>
    public interface IDropInfo
    {
        object Data { get; }
        object TargetItem { get; }
        IEnumerable TargetCollection { get; }
        Type DropTargetAdorner { get; set; }
        DragDropEffects Effects { get; set; }
    }

    public static class DropTargetAdorners
    {
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    /// <summary>Drags items out of an ItemsControl and lets a drop handler take them on the target.</summary>
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";
        private static readonly DependencyProperty DragStartProperty = DependencyProperty.RegisterAttached("DragStart", typeof(Point?), typeof(DragDrop));
        private static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached("Adorner", typeof(Adorner), typeof(DragDrop));
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));
        public static readonly DependencyProperty DropTargetAdornerBrushProperty = DependencyProperty.RegisterAttached("DropTargetAdornerBrush", typeof(Brush), typeof(DragDrop));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);
        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);
        public static void SetDropTargetAdornerBrush(UIElement element, Brush value) => element.SetValue(DropTargetAdornerBrushProperty, value);
        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= SourceMouseDown;
            element.PreviewMouseMove -= SourceMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += SourceMouseDown;
                element.PreviewMouseMove += SourceMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragEnter -= TargetDragEnter;
            element.DragOver -= TargetDragOver;
            element.DragLeave -= TargetDragLeave;
            element.Drop -= TargetDrop;
            if ((bool)e.NewValue)
            {
                element.DragEnter += TargetDragEnter;
                element.DragOver += TargetDragOver;
                element.DragLeave += TargetDragLeave;
                element.Drop += TargetDrop;
            }
        }

        private static void SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            var source = (UIElement)sender;
            source.SetValue(DragStartProperty, ItemAt(source, e.OriginalSource, out _) != null ? e.GetPosition(source) : (Point?)null);
        }

        private static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            var source = (UIElement)sender;
            var start = (Point?)source.GetValue(DragStartProperty);
            if (start == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(source) - start.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            source.SetValue(DragStartProperty, null);
            object item = ItemAt(source, e.OriginalSource, out _);
            if (item == null)
                return;
            object data = item;
            if (source is MultiSelector selector && selector.SelectedItems.Count > 1 && selector.SelectedItems.Contains(item))
                data = selector.SelectedItems.Cast<object>().ToList();
            System.Windows.DragDrop.DoDragDrop(source, new DataObject(DataFormat, data), DragDropEffects.Move | DragDropEffects.Copy);
        }

        private static void TargetDragEnter(object sender, DragEventArgs e) => Ask(sender, e, (handler, info) => handler.DragEnter(info));

        private static void TargetDragOver(object sender, DragEventArgs e) => Ask(sender, e, (handler, info) => handler.DragOver(info));

        private static void TargetDragLeave(object sender, DragEventArgs e)
        {
            ShowAdorner((UIElement)sender, null);
            Ask(sender, e, (handler, info) => handler.DragLeave(info));
        }

        private static void TargetDrop(object sender, DragEventArgs e)
        {
            ShowAdorner((UIElement)sender, null);
            Ask(sender, e, (handler, info) => handler.Drop(info));
        }

        /// <summary>Passes the handler what is dragged and where, then applies the effect and adorner it chose.</summary>
        private static void Ask(object sender, DragEventArgs e, Action<IDropTarget, DropInfo> call)
        {
            var target = (UIElement)sender;
            var handler = (IDropTarget)target.GetValue(DropHandlerProperty);
            // Without a drop handler the event is left unhandled and nothing is dropped, unlike
            // the library, which falls back to its default drop handler and inserts the dragged
            // items into the target collection.
            if (handler == null)
                return;
            object item = ItemAt(target, e.OriginalSource, out FrameworkElement container);
            var info = new DropInfo
            {
                Data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : e.Data,
                TargetItem = item,
                TargetCollection = target is ItemsControl items ? items.ItemsSource ?? items.Items : null
            };
            call(handler, info);
            e.Effects = info.Effects;
            e.Handled = true;
            if (e.RoutedEvent == UIElement.DragOverEvent)
                ShowAdorner(target, info.DropTargetAdorner != null && container != null
                    ? (Adorner)Activator.CreateInstance(info.DropTargetAdorner, target, container.TransformToAncestor(target).TransformBounds(new Rect(container.RenderSize)), (Brush)target.GetValue(DropTargetAdornerBrushProperty) ?? Brushes.Gray)
                    : null);
        }

        private static void ShowAdorner(UIElement target, Adorner adorner)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
            if (layer == null)
                return;
            if (target.GetValue(AdornerProperty) is Adorner old)
                layer.Remove(old);
            target.SetValue(AdornerProperty, adorner);
            if (adorner != null)
                layer.Add(adorner);
        }

        /// <summary>The item of the ItemsControl whose container holds the element under the mouse.</summary>
        private static object ItemAt(UIElement owner, object originalSource, out FrameworkElement container)
        {
            container = null;
            if (!(owner is ItemsControl items) || !(originalSource is DependencyObject hit))
                return null;
            container = ItemsControl.ContainerFromElement(items, hit) as FrameworkElement;
            object item = container == null ? null : items.ItemContainerGenerator.ItemFromContainer(container);
            return item == DependencyProperty.UnsetValue || item == CollectionView.NewItemPlaceholder ? null : item;
        }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public object TargetItem { get; set; }
        public IEnumerable TargetCollection { get; set; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    /// <summary>Line drawn along the top of the target item: the dragged items go in before it.</summary>
    internal class DropTargetInsertionAdorner : Adorner
    {
        private readonly Rect itemBounds;
        private readonly Pen pen;

        public DropTargetInsertionAdorner(UIElement target, Rect itemBounds, Brush brush) : base(target)
        {
            this.itemBounds = itemBounds;
            pen = new Pen(brush, 2);
            IsHitTestVisible = false;
        }

        /// <summary>
        /// The line always follows the top edge of the item under the mouse, and over empty space
        /// no adorner appears. The library's insertion adorner instead draws before or after the
        /// item, depending on which half of it the mouse is over, and after the last item at the
        /// end of the list.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext) => drawingContext.DrawLine(pen, itemBounds.TopLeft, itemBounds.TopRight);
    }
}
