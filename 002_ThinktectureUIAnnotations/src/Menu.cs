using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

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

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            SelectedMenuItem = null;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem || item is Separator;
        }
    }
}
