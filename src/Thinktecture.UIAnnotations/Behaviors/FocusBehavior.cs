/*
 * Focuses its control once it is both attached and loaded: at once if it is already loaded,
 * otherwise on the first Loaded event, after which the handler removes itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
    /// <summary>
    /// Gives its control the keyboard focus once the control is loaded.
    /// </summary>
    public class FocusBehavior : Behavior<Control>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject.IsLoaded)
                AssociatedObject.Focus();
            else
                AssociatedObject.Loaded += OnAssociatedObjectLoaded;
        }

        protected override void OnDetaching()
        {
            // Removing a handler that was never added or is already gone does nothing, so this can
            // run unconditionally.
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            base.OnDetaching();
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.Focus();
        }
    }
}
