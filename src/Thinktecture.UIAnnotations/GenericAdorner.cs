/*
 * Each flag setter and each focus change of the adorned element recomputes Visibility from both
 * flags, so the order in which they are set does not matter. Detach removes the focus handler
 * before the base releases the element.
 */
using System.Windows;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// The adorner of GenericAdorners: a marker whose placement and alignment the attached
    /// properties set, shown always (Visible) or while the element has focus (VisibleOnFocus).
    /// </summary>
    public class GenericAdorner : Adorner
    {
        private bool _visible;
        private bool _visibleOnFocus;

        public GenericAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            DefaultStyleKey = typeof(GenericAdorner);
            // Not hit-testable, so mouse input passes through the marker to the element beneath.
            IsHitTestVisible = false;
            AdornedElement.IsKeyboardFocusWithinChanged += OnFocusChanged;
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; UpdateVisibility(); }
        }

        public bool VisibleOnFocus
        {
            get { return _visibleOnFocus; }
            set { _visibleOnFocus = value; UpdateVisibility(); }
        }

        private void OnFocusChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // Visible wins: while it is true the marker shows whatever the focus. With Visible
            // false and VisibleOnFocus true, it shows only while focus is within the element.
            // After Detach AdornedElement is null, so only Visible counts.
            bool shown = Visible || (VisibleOnFocus && AdornedElement != null && AdornedElement.IsKeyboardFocusWithin);
            Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
        }

        public override void Detach()
        {
            if (AdornedElement != null)
                AdornedElement.IsKeyboardFocusWithinChanged -= OnFocusChanged;

            base.Detach();
        }
    }
}
