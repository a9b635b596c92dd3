using System.Windows;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// The edit commands of EditContextMenuAdorner as a row of buttons above the element, shown
    /// while the element has keyboard focus. The adorner takes no focus itself, so the element
    /// keeps its selection while a button is clicked.
    /// </summary>
    public class EditorToolbarAdorner : EditContextMenuAdorner
    {
        public EditorToolbarAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            DefaultStyleKey = typeof(EditorToolbarAdorner);
            Focusable = false;
            AdornerPlacement = AdornerPlacement.VerticalOuterHorizontalInner;
            AdornedElement.IsKeyboardFocusWithinChanged += OnFocusChanged;
        }

        /// <summary>
        /// The commands hide the menu when they are done; the toolbar stays while the element has
        /// focus.
        /// </summary>
        protected override void SetVisibility(bool visible)
        {
            base.SetVisibility(visible);
            UpdateVisibility();
        }

        private void OnFocusChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            bool shown = AdornedElement != null && AdornedElement.IsKeyboardFocusWithin;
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
