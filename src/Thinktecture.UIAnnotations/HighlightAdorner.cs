/*
 * The constructor sets the frame up to surround the element. AutoSize with a margin of -2 makes it
 * 4 units larger than the element on each axis: a 100 by 20 element gives 104 by 24. The negative
 * margin lets it reach past the element's edges.
 */
using System.Windows;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Frame around the adorned element, shown while Show is set and the element has keyboard
    /// focus.
    /// </summary>
    public class HighlightAdorner : Adorner
    {
        private bool _show;

        public HighlightAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            DefaultStyleKey = typeof(HighlightAdorner);
            IsHitTestVisible = false;
            AdornerPlacement = AdornerPlacement.VerticalInnerHorizontalInner;
            HorizontalAdornerAlignment = AdornerHorizontalAlignment.Left;
            VerticalAdornerAlignment = AdornerVerticalAlignment.Top;
            // Set before AutoSize, whose setter runs UpdateSize, which reads Margin to compute the
            // size.
            Margin = new Thickness(-2);
            AutoSize = true;
            // Starts collapsed because Show is false; the Show setter and the focus handler
            // recompute the visibility later.
            Visibility = Visibility.Collapsed;
            AdornedElement.IsKeyboardFocusWithinChanged += OnFocusChanged;
        }

        public bool Show
        {
            get { return _show; }
            set { _show = value; UpdateVisibility(); }
        }

        private void OnFocusChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // Needs both Show and focus within the element. After Detach, AdornedElement is null,
            // so the frame stays collapsed.
            Visibility = Show && AdornedElement != null && AdornedElement.IsKeyboardFocusWithin ? Visibility.Visible : Visibility.Collapsed;
        }

        public override void Detach()
        {
            if (AdornedElement != null)
                AdornedElement.IsKeyboardFocusWithinChanged -= OnFocusChanged;

            base.Detach();
        }
    }
}
