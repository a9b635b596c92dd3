/*
 * Routes mouse clicks and programmatic clicks into one PerformClick path, which applies the item
 * type, raises Click and then runs Command if it can execute. MouseEnter makes the item its Menu's
 * SelectedMenuItem, which the Menu uses to click it later, and switches the visual state between
 * MouseOver and Normal. Changing Command moves the CanExecuteChanged subscription from the old
 * command to the new one and keeps IsEnabled equal to CanExecute(null). Every change of IsChecked
 * raises CheckedChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// An entry of a Menu. A CheckedItem toggles IsChecked when clicked; a RadioItem checks itself
    /// and unchecks the other radio items of its menu.
    /// </summary>
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    public class MenuItem : ContentControl
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuItem),
                new PropertyMetadata(null, OnCommandPropertyChanged));

        /// <summary>
        /// CheckedChanged fires on each real change, whether it comes from a click or from direct
        /// assignment; setting the current value again raises nothing.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(MenuItem),
                new PropertyMetadata(false, OnIsCheckedPropertyChanged));

        /// <summary>
        /// Normal by default, which leaves IsChecked untouched on a click.
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(MenuItemType), typeof(MenuItem),
                new PropertyMetadata(MenuItemType.Normal));

        /// <summary>
        /// Held here because the command manager keeps only weak references to its handlers.
        /// </summary>
        private EventHandler _canExecuteChangedHandler;

        public MenuItem()
        {
            DefaultStyleKey = typeof(MenuItem);
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
            MouseLeftButtonUp += OnMouseLeftButtonUp;
        }

        public event EventHandler Click;

        public event EventHandler CheckedChanged;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public MenuItemType Type
        {
            get { return (MenuItemType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public void SetState(string stateName)
        {
            VisualStateManager.GoToState(this, stateName, true);
        }

        /// <summary>
        /// Applies the item type, raises Click and runs the command.
        /// </summary>
        internal void PerformClick()
        {
            // For example, a CheckedItem with IsChecked false becomes true and raises
            // CheckedChanged before Click fires.
            if (Type == MenuItemType.CheckedItem)
            {
                IsChecked = !IsChecked;
            }
            else if (Type == MenuItemType.RadioItem)
            {
                // Only the items of the same ItemsControl are unchecked; a radio item outside any
                // ItemsControl just checks itself.
                var menu = ItemsControl.ItemsControlFromItemContainer(this);
                if (menu != null)
                {
                    // In a Menu each MenuItem is its own container, so the items are the MenuItems
                    // themselves; any other item is skipped.
                    foreach (object item in menu.Items)
                    {
                        var other = item as MenuItem;
                        if (other != null && other != this && other.Type == MenuItemType.RadioItem)
                            other.IsChecked = false;
                    }
                }
                // This runs after the others are cleared, so a radio item clicked while already
                // checked stays checked and raises no CheckedChanged.
                IsChecked = true;
            }

            if (Click != null)
                Click(this, EventArgs.Empty);

            // Click has already fired even when the command cannot execute. Both CanExecute and
            // Execute receive null as their parameter.
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // In another kind of ItemsControl, or in none, only the visual state changes.
            var menu = ItemsControl.ItemsControlFromItemContainer(this) as Menu;
            if (menu != null)
                menu.SelectedMenuItem = this;
            SetState("MouseOver");
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetState("Normal");
        }

        /// <summary>
        /// Inside a SmartTag the tag's button captures the mouse, so this only runs for a menu that
        /// stands on its own; the SmartTag clicks its item through Menu.ForceMenuItemClick.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the button-up does not go on routing to the containers.
            e.Handled = true;
            PerformClick();
        }

        private static void OnCommandPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((MenuItem)sender).OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            // Removes the same delegate instance that was added, so the old command releases this
            // item.
            if (oldCommand != null)
                oldCommand.CanExecuteChanged -= _canExecuteChangedHandler;

            _canExecuteChangedHandler = null;
            if (newCommand != null)
            {
                _canExecuteChangedHandler = OnCanExecuteChanged;
                newCommand.CanExecuteChanged += _canExecuteChangedHandler;
            }
            // Called at once so that IsEnabled reflects the new command immediately; with no
            // command, IsEnabled becomes true.
            OnCanExecuteChanged(this, EventArgs.Empty);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            // Overwrites IsEnabled on each re-query, so a value set by hand lasts only until the
            // next one.
            IsEnabled = Command == null || Command.CanExecute(null);
        }

        private static void OnIsCheckedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = (MenuItem)sender;
            if (item.CheckedChanged != null)
                item.CheckedChanged(item, EventArgs.Empty);
        }
    }
}
