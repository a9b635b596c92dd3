using System.Windows;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
    /// <summary>
    /// Base of behaviors that create an adorner for their element: the adorner is created and
    /// added to the element's adorner layer when the element is loaded, and disposed on detach.
    /// </summary>
    public abstract class AdornerFactoryBehavior : Behavior<FrameworkElement>
    {
        protected abstract Adorner CreateAdorner();

        /// <summary>
        /// The created adorner; null until the element is loaded.
        /// </summary>
        public Adorner Adorner { get; private set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            if (Adorner != null)
            {
                Adorner.Dispose();
                Adorner = null;
            }

            base.OnDetaching();
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            Adorner = CreateAdorner();
            AdornerLayer.GetAdornerLayer(AssociatedObject).Add(Adorner);
        }
    }
}
