using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
    /// <summary>
    /// Represents a target class that accepts specific description text for the element and sets that element to the specified visual element.
    /// </summary>
    public class FieldDescriptionBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Identifies the <see cref="DescriptionDisplayControlName"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DescriptionDisplayControlProperty = DependencyProperty.Register(
            "DescriptionDisplayControlName",
            typeof(string),
            typeof(FieldDescriptionBehavior),
            new PropertyMetadata(string.Empty, OnDescriptionDisplayControlPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="DescriptionDefaultText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DescriptionDefaultTextProperty = DependencyProperty.Register(
            "DescriptionDefaultText",
            typeof(string),
            typeof(FieldDescriptionBehavior),
            new PropertyMetadata(string.Empty, OnDescriptionDefaultTextPropertyChanged));


        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            // The named display control is looked up on Loaded because FindName may not resolve
            // names in the namescope before the element is in the tree.
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;

            base.OnAttached();
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooking after the first Loaded makes this run once, even when the element is
            // unloaded and loaded again.
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;

            AssociatedObject.SetValue(Annotations.DescriptionDefaultTextProperty, DescriptionDefaultText);
            // If no element has this name, FindName returns null and the attached display control
            // is set to null.
            var descriptionDisplay = AssociatedObject.FindName(DescriptionDisplayControlName);
            AssociatedObject.SetValue(Annotations.DescriptionDisplayControlProperty, descriptionDisplay);
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>
        /// Override this to unhook functionality from the AssociatedObject.
        /// </remarks>
        protected override void OnDetaching()
        {
            // Detaching resets both attached properties to empty values, so the description
            // display stops working for this element.
            if (AssociatedObject != null)
            {
                AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
                AssociatedObject.SetValue(Annotations.DescriptionDisplayControlProperty, null);
                AssociatedObject.SetValue(Annotations.DescriptionDefaultTextProperty, string.Empty);
            }

            base.OnDetaching();
        }

        /// <summary>
        /// Gets or sets name of the visual element that represents the description text.
        /// </summary>
        public string DescriptionDisplayControlName
        {
            get
            {
                return (string)GetValue(DescriptionDisplayControlProperty);
            }
            set
            {
                SetValue(DescriptionDisplayControlProperty, value);
            }
        }

        private static void OnDescriptionDisplayControlPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((FieldDescriptionBehavior)sender).OnDescriptionDisplayControlChanged(sender, e);
        }

        private void OnDescriptionDisplayControlChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (AssociatedObject != null)
            {
                // A name change after load is resolved at once. A change before attach only
                // updates the stored value, which the Loaded handler uses later.
                var descriptionDisplay = AssociatedObject.FindName((string)e.NewValue);
                AssociatedObject.SetValue(Annotations.DescriptionDisplayControlProperty, descriptionDisplay);
            }
        }

        /// <summary>
        /// Gets or sets the description text.
        /// </summary>
        public string DescriptionDefaultText
        {
            get
            {
                return (string)GetValue(DescriptionDefaultTextProperty);
            }
            set
            {
                SetValue(DescriptionDefaultTextProperty, value);
            }
        }

        private static void OnDescriptionDefaultTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((FieldDescriptionBehavior)sender).OnDescriptionDefaultTextChanged(sender, e);
        }

        private void OnDescriptionDefaultTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Text changes are forwarded immediately once attached. Before that, the Loaded
            // handler copies the current value.
            if (AssociatedObject != null)
                AssociatedObject.SetValue(Annotations.DescriptionDefaultTextProperty, (string)e.NewValue);
        }
    }
}
