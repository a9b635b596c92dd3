/*
 * Mirrors a bool onto the Annotations.AttachEditContextMenu attached property of the control it is
 * attached to. The value is pushed when the behavior attaches and on each later change, and it is
 * reset to false when the behavior detaches.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;

namespace Thinktecture.UIAnnotations.Behaviors
{
    public class EditContextMenuBehavior : Behavior<Control>
    {
        /// <summary>
        /// Defaults to true, so attaching the behavior without setting the property turns the edit
        /// context menu on.
        /// </summary>
        public static readonly DependencyProperty AttachEditContextMenuProperty = DependencyProperty.Register("AttachEditContextMenu", typeof(bool), typeof(EditContextMenuBehavior), new PropertyMetadata(true, new PropertyChangedCallback(OnAttachEditContextMenuPropertyChanged)));

        protected override void OnAttached()
        {
            // A value set before attaching is held only by the behavior; this line copies it to
            // the control.
            AssociatedObject.SetValue(Annotations.AttachEditContextMenuProperty, AttachEditContextMenu);

            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
                AssociatedObject.SetValue(Annotations.AttachEditContextMenuProperty, false);

            base.OnDetaching();
        }

        public bool AttachEditContextMenu
        {
            get { return (bool)GetValue(AttachEditContextMenuProperty); }
            set { SetValue(AttachEditContextMenuProperty, value); }
        }

        private static void OnAttachEditContextMenuPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((EditContextMenuBehavior)sender).OnAttachEditContextMenuChanged(sender, e);
        }

        private void OnAttachEditContextMenuChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Before the behavior attaches, AssociatedObject is null, and OnAttached pushes the
            // value later.
            if (AssociatedObject != null)
                AssociatedObject.SetValue(Annotations.AttachEditContextMenuProperty, (bool)e.NewValue);
        }
    }
}
