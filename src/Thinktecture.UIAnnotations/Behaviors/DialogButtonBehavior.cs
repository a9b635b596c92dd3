/*
 * A behavior for a dialog button that sets itself up when the button first loads. It turns the
 * button into an Ok, Cancel or Close button: it adds a Loaded trigger on the root element that
 * runs a default or cancel button action on the button. It also adds a Click trigger that closes
 * the window, with DialogResult true only for Ok, and sets the enum name as the button's caption.
 * The Attach attached property lets markup add the behavior by setting a ButtonType value on an
 * element.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Thinktecture.UIAnnotations.Behaviors
{
    public class DialogButtonBehavior : Behavior<Button>
    {
        /// <summary>
        /// Defaults to None. With None, the root-element trigger is skipped, but the close-on-click
        /// trigger and the caption are still set.
        /// </summary>
        public static readonly DependencyProperty ButtonTypeProperty = DependencyProperty.Register("ButtonType", typeof(ButtonType), typeof(DialogButtonBehavior), new PropertyMetadata(ButtonType.None));
        /// <summary>
        /// Setting this on an element creates a DialogButtonBehavior for that value and adds it to
        /// the element's behaviors.
        /// </summary>
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached("Attach", typeof(ButtonType), typeof(DefaultButtonBehavior), new PropertyMetadata(ButtonType.None, new PropertyChangedCallback(OnAttachPropertyChanged)));

        protected override void OnAttached()
        {
            base.OnAttached();

            // Setup waits for Loaded, because the root element can only be found once the button
            // is in the visual tree.
            AssociatedObject.Loaded += OnLoaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;

            base.OnDetaching();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Wired once; the triggers stay when the button is loaded again.
            AssociatedObject.Loaded -= OnLoaded;

            // Walks visual parents to the topmost element; the trigger is attached there.
            FrameworkElement rootElement = TreeHelper.GetRootElement(AssociatedObject);

            if (rootElement != null && ButtonType != ButtonType.None)
            {
                TargetedTriggerAction action = null;

                // Cancel and Close share the cancel action; Ok gets the default action.
                if (ButtonType == ButtonType.Cancel || ButtonType == ButtonType.Close)
                {
                    action = new CancelButtonBehavior();
                }
                else if (ButtonType == ButtonType.Ok)
                {
                    action = new DefaultButtonBehavior();
                }

                // Runs the action, aimed at this button, when the root element raises Loaded.
                System.Windows.Interactivity.EventTrigger trigger = new System.Windows.Interactivity.EventTrigger("Loaded");

                action.TargetObject = AssociatedObject;
                trigger.Actions.Add(action);
                Interaction.GetTriggers(rootElement).Add(trigger);
            }

            System.Windows.Interactivity.EventTrigger clickTrigger = new System.Windows.Interactivity.EventTrigger("Click");
            // For example, Cancel or Close gives DialogResult false, and Ok gives true.
            CloseWindowBehavior closeAction = new CloseWindowBehavior() { DialogResult = this.ButtonType == ButtonType.Ok };
            clickTrigger.Actions.Add(closeAction);
            Interaction.GetTriggers(this.AssociatedObject).Add(clickTrigger);

            // Enum.GetName returns the member name, for example "Cancel". "Ok" is shown as "OK".
            // The caption replaces any content the button had.
            string name = Enum.GetName(typeof(ButtonType), this.ButtonType);

            if (name == "Ok")
                name = "OK";

            AssociatedObject.Content = name;
        }

        public ButtonType ButtonType
        {
            get { return (ButtonType)GetValue(ButtonTypeProperty); }
            set { SetValue(ButtonTypeProperty, value); }
        }

        public static ButtonType GetAttach(UIElement element)
        {
            return (ButtonType)element.GetValue(AttachProperty);
        }

        public static void SetAttach(UIElement element, ButtonType value)
        {
            element.SetValue(AttachProperty, value);
        }

        private static void OnAttachPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // In the designer, no behavior is added.
            if (DesignerProperties.GetIsInDesignMode(sender))
                return;

            ButtonType result;

            // A null value, a text that does not parse, or None adds nothing. Each change to any
            // other value adds one more behavior.
            if (e.NewValue != null && Enum.TryParse(e.NewValue.ToString(), out result) && result != ButtonType.None)
            {
                var behavior = new DialogButtonBehavior()
                {
                    ButtonType = result
                };

                Interaction.GetBehaviors(sender).Add(behavior);
            }
        }
    }
}
