/*
 * Mirrors a Menu onto the Annotations.AttachSmartTag attached property of the control it is
 * attached to. The menu is pushed when the behavior attaches and on each later change, and it is
 * cleared to null when the behavior detaches.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;

namespace Thinktecture.UIAnnotations.Behaviors
{
    public class SmartTagBehavior : Behavior<Control>
    {
        /// <summary>
        /// Defaults to null, which attaches no menu.
        /// </summary>
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("Menu", typeof(Menu), typeof(SmartTagBehavior), new PropertyMetadata(null, new PropertyChangedCallback(OnMenuPropertyChanged)));

        protected override void OnAttached()
        {
            // A menu set before attaching is held only by the behavior; this line copies it to the
            // control.
            AssociatedObject.SetValue(Annotations.AttachSmartTagProperty, Menu);

            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
                AssociatedObject.SetValue(Annotations.AttachSmartTagProperty, null);

            base.OnDetaching();
        }

        public Menu Menu
        {
            get { return (Menu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        private static void OnMenuPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((SmartTagBehavior)sender).OnMenuChanged(sender, e);
        }

        private void OnMenuChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Changes made before the behavior attaches are kept only in the behavior; OnAttached
            // applies them.
            if (AssociatedObject != null)
                AssociatedObject.SetValue(Annotations.AttachSmartTagProperty, e.NewValue);
        }
    }
}
