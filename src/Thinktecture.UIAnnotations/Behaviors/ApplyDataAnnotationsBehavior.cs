using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
    /// <summary>
    /// Represents a target class that applies a specific data annotation to the elements in the tree. All blocking elements in the tree will not have the data annotations applied.
    /// </summary>
    public class ApplyDataAnnotationsBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Identifies the <see cref="ApplyDataAnnotations"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ApplyDataAnnotationsProperty = DependencyProperty.Register(
            "ApplyDataAnnotations",
            typeof(bool),
            typeof(ApplyDataAnnotationsBehavior),
            new PropertyMetadata(true, OnApplyDataAnnotationsPropertyChanged));


        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            // Pushes the current value to the attached property on the element, so the setting
            // applies at attach time and not only when ApplyDataAnnotations changes later.
            AssociatedObject.SetValue(Annotations.ApplyDataAnnotationsProperty, ApplyDataAnnotations);

            base.OnAttached();
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>
        /// Override this to unhook functionality from the AssociatedObject.
        /// </remarks>
        protected override void OnDetaching()
        {
            // Detaching sets false instead of clearing, so annotations stay off for this element
            // after the behavior is removed, whatever the original value was.
            if (AssociatedObject != null)
                AssociatedObject.SetValue(Annotations.ApplyDataAnnotationsProperty, false);

            base.OnDetaching();
        }


        /// <summary>
        /// Gets or sets whether data annotations must be enabled for this element and its children.
        /// </summary>
        public bool ApplyDataAnnotations
        {
            get
            {
                return (bool)GetValue(ApplyDataAnnotationsProperty);
            }
            set
            {
                SetValue(ApplyDataAnnotationsProperty, value);
            }
        }

        private static void OnApplyDataAnnotationsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ApplyDataAnnotationsBehavior)sender).OnApplyDataAnnotationsChanged(sender, e);
        }

        private void OnApplyDataAnnotationsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Changes made before attach are only stored; OnAttached copies the value at that
            // point.
            if (AssociatedObject != null)
                AssociatedObject.SetValue(Annotations.ApplyDataAnnotationsProperty, (bool)e.NewValue);
        }
    }
}
