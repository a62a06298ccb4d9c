/*
 * Draws one extra element, such as a tooltip icon, on the adorner layer just right of the adorned
 * element and centred on its height. The element is added as both logical and visual child so the
 * adorner can render it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CytaNo.Function
{
    public class ToolTipAdorner : Adorner
    {
        private FrameworkElement AddElement;

        public ToolTipAdorner(UIElement adornedElement, FrameworkElement aToolTipIcon) : base(adornedElement)
        {
            AddElement = aToolTipIcon;
            AddLogicalChild(AddElement);
            AddVisualChild(AddElement);
        }

        protected override int VisualChildrenCount
        {
            // Exactly one child, the icon; GetVisualChild rejects every other index.
            get { return 1; }
        }
        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            return AddElement;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            FrameworkElement element = AdornedElement as FrameworkElement;
            if (element != null)
            {
                double startX = element.Margin.Left;
                // Desired size includes margins, so subtracting the left margin gives the right
                // edge in the element's own coordinates, e.g. desired width 110 with left margin
                // 10 puts the icon at x 100.
                double x = (element.DesiredSize.Width - startX);

                if (element is Label)
                {
                    x -= 3.0;
                }
                // E.g. height 24 and icon height 16 give y = (24 - 16) / 2 + 1 = 5, one pixel
                // below centre.
                double y = (element.RenderSize.Height - AddElement.DesiredSize.Height) / 2 + 1;

                Point location = new Point(x, y);
                Rect addRect = new Rect(location, AddElement.DesiredSize);

                AddElement.Arrange(addRect);
            }
            return finalSize;
        }
    }
}
