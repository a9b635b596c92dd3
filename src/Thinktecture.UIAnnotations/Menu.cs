using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// A list of MenuItem and Separator controls, as shown by a SmartTag or an
    /// EditContextMenuAdorner.
    /// </summary>
    public class Menu : ItemsControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Menu),
                new PropertyMetadata(true, OnIsOpenPropertyChanged));

        public Menu()
        {
            DefaultStyleKey = typeof(Menu);
            MouseLeave += OnMouseLeave;
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// The item under the pointer, or null.
        /// </summary>
        public MenuItem SelectedMenuItem { get; set; }

        /// <summary>
        /// Clicks the selected item, as the SmartTag does when its own button receives the click.
        /// </summary>
        public void ForceMenuItemClick()
        {
            if (SelectedMenuItem != null)
                SelectedMenuItem.PerformClick();
        }

        private static void OnIsOpenPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((Menu)sender).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A SmartTag's button captures the mouse on mouse-down, so the menu inside it leaves while
        /// the pointer stays on the item; that leave keeps the item for the button's click.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            var captured = e.MouseDevice.Captured as Visual;
            if (captured == null || !IsDescendantOf(captured))
                SelectedMenuItem = null;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem || item is Separator;
        }
    }
}
