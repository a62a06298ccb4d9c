/*
 * Lets wheel scrolling over a MarkdownViewer move the scroll container around it. Setting the
 * attached flag to true on a viewer hooks its preview wheel event. The handler then raises a copy
 * of the event on the nearest ScrollViewer above the viewer.
 */
using Markdig.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenveRo.Function
{
	class ScrollForwarder
	{
		public static readonly DependencyProperty ForwardScrollFromMarkdownViewerProperty =
		DependencyProperty.RegisterAttached("ForwardScrollFromMarkdownViewer", typeof(bool), typeof(ScrollForwarder), new PropertyMetadata(false, OnForwardScrollFromMarkdownViewerChanged));

		public static void SetForwardScrollFromMarkdownViewer(UIElement element, bool value)
		{
			element.SetValue(ForwardScrollFromMarkdownViewerProperty, value);
		}

		public static bool GetForwardScrollFromMarkdownViewer(UIElement element)
		{
			return (bool)element.GetValue(ForwardScrollFromMarkdownViewerProperty);
		}

		/// <summary>
		/// Only MarkdownViewer instances are wired; on other elements the value is stored without
		/// effect.
		/// </summary>
		private static void OnForwardScrollFromMarkdownViewerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// 检查依附属性所在的控件是否为MarkdownViewer类型
			if (d is MarkdownViewer markdownViewer)
			{
				// 如果属性值为true，则在预览鼠标滚轮事件上添加处理程序
				if ((bool)e.NewValue)
				{
					markdownViewer.PreviewMouseWheel += MarkdownViewer_PreviewMouseWheel;
				}
				else
				{ 
					markdownViewer.PreviewMouseWheel -= MarkdownViewer_PreviewMouseWheel;
				}
			}
		}

		// 定义一个事件处理程序，用于处理鼠标滚轮事件
		private static void MarkdownViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// 检查是否正在使用Ctrl键进行缩放操作
			if (Keyboard.Modifiers == ModifierKeys.Control)
			{
				// 将事件标记为已处理，这样MarkdownViewer就不会处理它
				e.Handled = true;
				return;
			}
			// 寻找鼠标滚轮事件源的其他父级
			if (!e.Handled && sender is UIElement element)
			{
				// The incoming args carry the preview event, so a new args object is raised
				// instead, with the bubbling MouseWheel event and the viewer as its source.
				var newEvent = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
				{
					RoutedEvent = UIElement.MouseWheelEvent,
					Source = sender
				};

				// The search starts at the viewer's parent, so any ScrollViewer inside the viewer
				// is skipped; if no ancestor is a ScrollViewer, nothing is raised.
				DependencyObject parent = VisualTreeHelper.GetParent(element);
				while (parent != null && !(parent is ScrollViewer))
				{
					parent = VisualTreeHelper.GetParent(parent);
				}

				if (parent is ScrollViewer scrollViewer)
				{
					scrollViewer.RaiseEvent(newEvent);
				}
			}
		}
	}
}
