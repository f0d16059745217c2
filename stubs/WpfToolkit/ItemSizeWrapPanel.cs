// Stand-in for the wrap-panel package (not served): a panel that lays its items out in rows, each at
// the size its ItemSizeProvider gives for the item's DataContext.
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfToolkit.Controls
{
    public interface IItemSizeProvider
    {
        Size GetSizeForItem(object item);
    }

    public class ItemSizeWrapPanel : Panel
    {
        public static readonly DependencyProperty ItemSizeProviderProperty = DependencyProperty.Register(
            nameof(ItemSizeProvider), typeof(IItemSizeProvider), typeof(ItemSizeWrapPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public IItemSizeProvider ItemSizeProvider
        {
            get => (IItemSizeProvider)GetValue(ItemSizeProviderProperty);
            set => SetValue(ItemSizeProviderProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize) => Layout(availableSize, false);

        protected override Size ArrangeOverride(Size finalSize) => Layout(finalSize, true);

        private Size Layout(Size space, bool arrange)
        {
            double x = 0, y = 0, rowHeight = 0, width = 0;
            foreach (UIElement child in InternalChildren)
            {
                Size? given = ItemSizeProvider?.GetSizeForItem((child as FrameworkElement)?.DataContext);
                if (!arrange)
                    child.Measure(given ?? new Size(double.PositiveInfinity, double.PositiveInfinity));
                Size size = given ?? child.DesiredSize;
                if (x > 0 && x + size.Width > space.Width)
                {
                    x = 0;
                    y += rowHeight;
                    rowHeight = 0;
                }
                if (arrange)
                    child.Arrange(new Rect(new Point(x, y), size));
                x += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
                width = Math.Max(width, x);
            }
            return new Size(width, y + rowHeight);
        }
    }
}
