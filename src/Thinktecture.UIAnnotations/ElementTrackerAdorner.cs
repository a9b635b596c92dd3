/*
 * Adorner that shows a marker to the left of its element while the element has focus and
 * ShowTracker is true. The marker is hidden through Opacity rather than removed, and it takes no
 * hits, so clicks pass through to the element. In a popup layer the margin is recomputed once the
 * template is applied, centering the marker vertically beside the element.
 */
using System.Windows;
using System.Windows.Controls;

namespace Thinktecture.UIAnnotations
{
    public class ElementTrackerAdorner : Adorner
    {
        public static readonly DependencyProperty ShowTrackerProperty =
            DependencyProperty.Register("ShowTracker",
                                        typeof(bool),
                                        typeof(ElementTrackerAdorner),
                                        new PropertyMetadata(false, new PropertyChangedCallback(OnShowTrackerPropertyChanged)));

        public ElementTrackerAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            DefaultStyleKey = typeof(ElementTrackerAdorner);
            Opacity = 0;
            IsHitTestVisible = false;
            AdornerPlacement = AdornerPlacement.VerticalInnerHorizontalOuter;
            HorizontalAdornerAlignment = AdornerHorizontalAlignment.Left;
            VerticalAdornerAlignment = AdornerVerticalAlignment.Center;
            // The default margin moves the marker 15 units left of the element's edge.
            Margin = new Thickness(-15, 0, 0, 0);
            AdornedElement.GotFocus += OnGotFocus;
            AdornedElement.LostFocus += OnLostFocus;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Example: a marker measured 10 wide and 8 high beside an element 20 high gets a left
            // margin of (10+5)*-1 = -15 and a top margin of (20-8)/2 = 6.
            if (this._layer._isPopLayer)
            {
                this.Measure(AdornedElement.DesiredSize);

                var size = this.DesiredSize;

                this.Margin = new Thickness((size.Width + 5) * -1, (AdornedElement.DesiredSize.Height - size.Height) / 2, 0, 0);
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // ShowTracker is checked only when focus arrives.
            if (this.ShowTracker)
                Opacity = 1;
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            Opacity = 0;
        }

        public bool ShowTracker
        {
            get { return (bool)GetValue(ShowTrackerProperty); }
            set { SetValue(ShowTrackerProperty, value); }
        }

        private static void OnShowTrackerPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as ElementTrackerAdorner).OnShowTrackerChanged(sender, e);
        }

        private void OnShowTrackerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The focus handlers are removed before base.Detach, while AdornedElement is still
        /// available.
        /// </summary>
        public override void Detach()
        {
            if (AdornedElement != null)
            {
                AdornedElement.GotFocus -= OnGotFocus;
                AdornedElement.LostFocus -= OnLostFocus;
            }

            base.Detach();
        }
    }
}
