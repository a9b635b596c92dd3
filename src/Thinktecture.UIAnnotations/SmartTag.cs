/*
 * A button that opens and closes a menu and keeps its visual state in step with the mouse and
 * focus. Mouse movement and clicks switch between the "Normal", "Activated" and "Clicked" states.
 * A click while the menu is open closes it and then, on the dispatcher, clicks the menu's selected
 * item. Losing focus, or MenuVisibility becoming Collapsed by any route, returns the button to
 * "Normal".
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Represents the SmartTag button behind an adorned element.
    /// </summary>
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Activated", GroupName = "CommonStates")]
    public class SmartTag : Button
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="SmartTag"/>.
        /// </summary>
        public SmartTag()
            : base()
        {
            // The look comes from the default style keyed to this type.
            DefaultStyleKey = typeof(SmartTag);

            MouseMove += OnMouseMove;
            MouseLeave += OnMouseLeave;
            Click += OnClick;
            LostFocus += OnLostFocus;
        }

        /// <summary>
        /// Going to "Normal" also resets the selected menu item's state. IsSmartTagVisible is true
        /// only for "Activated" and "Clicked".
        /// </summary>
        private void SetState(string state)
        {
            if (state == "Normal" && Menu != null && Menu.SelectedMenuItem != null)
                Menu.SelectedMenuItem.SetState("Normal");

            VisualStateManager.GoToState(this, state, true);
            IsSmartTagVisible = state == "Activated" || state == "Clicked";
        }
        /// <summary>
        /// Losing focus closes the menu; the collapse also resets the state through
        /// OnMenuVisibilityChanged.
        /// </summary>
        void OnLostFocus(object sender, RoutedEventArgs e)
        {
            MenuVisibility = Visibility.Collapsed;

            SetState("Normal");
        }
        void OnClick(object sender, RoutedEventArgs e)
        {
            // While the menu is open, a click closes it and runs the selected item. While the menu
            // is closed, a click opens it and shows "Clicked".
            if (MenuVisibility == Visibility.Visible)
            {
                // The selected item is read before closing and restored in the deferred call, so
                // ForceMenuItemClick acts on the item that was selected at the time of the click.
                MenuItem selItem = null;

                if (Menu != null)
                    selItem = Menu.SelectedMenuItem;

                SetState("Normal");
                MenuVisibility = Visibility.Collapsed;

                // Deferred on the dispatcher, so the item's click runs after this handler has
                // reset the state and closed the menu.
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    if (Menu != null)
                    {
                        Menu.SelectedMenuItem = selItem;
                        Menu.ForceMenuItemClick();
                    }
                }));
            }
            else
            {
                SetState("Clicked");
                MenuVisibility = Visibility.Visible;
            }
        }
        void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // With the menu open, the state stays "Clicked"; otherwise it returns to "Normal".
            if (MenuVisibility == Visibility.Visible)
            {
                SetState("Clicked");
                MenuVisibility = Visibility.Visible;
            }
            else
                SetState("Normal");
        }
        /// <summary>
        /// Hovering shows "Activated" unless the menu is open, in which case "Clicked" is kept.
        /// </summary>
        void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (MenuVisibility == Visibility.Visible)
            {
                SetState("Clicked");
                MenuVisibility = Visibility.Visible;
            }
            else
                SetState("Activated");
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Defaults to Collapsed, so the menu starts closed.
        /// </summary>
        public static readonly DependencyProperty MenuVisibilityProperty = DependencyProperty.Register("MenuVisibility", typeof(Visibility), typeof(SmartTag), new PropertyMetadata(Visibility.Collapsed, new PropertyChangedCallback(OnMenuVisibilityPropertyChanged)));

        public Visibility MenuVisibility
        {
            get { return (Visibility)GetValue(MenuVisibilityProperty); }
            set { SetValue(MenuVisibilityProperty, value); }
        }

        private static void OnMenuVisibilityPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((SmartTag)sender).OnMenuVisibilityChanged(sender, e);
        }

        private void OnMenuVisibilityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to Collapsed acts; a change to Visible does not change the state here.
            if ((Visibility)e.NewValue == Visibility.Collapsed)
                SetState("Normal");
        }

        /// <summary>
        /// A plain field, not a dependency property, so bindings are not notified. Only SetState
        /// updates it.
        /// </summary>
        private bool _smartTagIsVisible;
        public bool IsSmartTagVisible
        {
            get { return _smartTagIsVisible; }
            set { _smartTagIsVisible = value; }
        }

        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("Menu", typeof(Menu), typeof(SmartTag), new PropertyMetadata(null, new PropertyChangedCallback(OnMenuPropertyChanged)));

        public Menu Menu
        {
            get { return (Menu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        private static void OnMenuPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((SmartTag)sender).OnMenuChanged(sender, e);
        }

        /// <summary>
        /// Has no body, so a Menu change does nothing beyond storing the value.
        /// </summary>
        private void OnMenuChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
    }
}
