using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
    /// <summary>
    /// Event Trigger to Implemen the Escape Key press event handling for CancelButton Behavior
    /// on a button.
    /// </summary>
    public class CancelButtonBehavior : TargetedTriggerAction<FrameworkElement>
    {
        /// <summary>
        /// This will call when this behavior is attached with a presentation element
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // AssociatedObject is typed DependencyObject here; the action attaches only to a
            // FrameworkElement, so the cast cannot return null.
            var presentation = this.AssociatedObject as FrameworkElement;
            // KeyUp bubbles, so attaching this to a container such as a ChildWindow catches Escape
            // from any focused child that does not mark it handled.
            presentation.KeyUp += OnKeyUp;
        }

        /// <summary>
        /// This will call when the behavior is detached from the presentation element
        /// </summary>        
        protected override void OnDetaching()
        {
            base.OnDetaching();
            var presentation = this.AssociatedObject as FrameworkElement;
            presentation.KeyUp -= OnKeyUp;
        }

        /// <summary>
        /// Adding the handle for the Escape Key press on ChildWindow visual
        /// ChildWindow design will handle this event where xaml has button with this behavior
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Close the current view when the Escape (Esc) key is pressed.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Only Button targets react; any other target makes Escape do nothing, including
                // not closing the window.
                if (TargetObject != null && TargetObject is Button)
                {
                    var btnTarget = TargetObject as Button;
                    
                    // When the Cancel Key (Escape) is pressed, invoke the targeted Cancel button
                    var peerBtn = new ButtonAutomationPeer(btnTarget);
                    // Invoking through the automation peer raises the button's Click and runs its
                    // Command as a real click would. For a Button the Invoke pattern is always
                    // present; a disabled button refuses it, as it takes no click.
                    var invokeProv = peerBtn.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                    if (btnTarget.IsEnabled)
                        invokeProv.Invoke();
                    
                    // The window is closed even if the button's own handler already closed it.
                    CloseWindow(this.AssociatedObject, false);
                }
            }
        }

        /// <summary>
        /// Will set the DialogResult - if exist - and closes the dialog/window
        /// </summary>
        internal static void CloseWindow(DependencyObject element, bool dialogResult)
        {
            bool result = false;

            // The ancestor is matched by type name, so this works without a compile-time reference
            // to ChildWindow; a plain WPF Window is found as "Window".
            DependencyObject window = TreeHelper.FindAncestor("ChildWindow", element) ?? TreeHelper.FindAncestor("Window", element);
            if (window != null)
            {
                PropertyInfo propertyInfo = window.GetType().GetProperty("DialogResult");
                if (propertyInfo != null)
                {
                    try
                    {
                        // Setting DialogResult on a ChildWindow also closes it, so Close is called
                        // only when this fails.
                        propertyInfo.SetValue(window, dialogResult, new object[] { });
                        result = true;
                    }
                    catch  // It should not throw at all, but who knows?
                    { }
                }

                // If we couldn't reset the DialogResult (maybe it didn't exist) use the Close function
                MethodInfo methodInfo = window.GetType().GetMethod("Close");
                if (!result && methodInfo != null)
                {
                    methodInfo.Invoke(window, new object[] { });
                }
            }
        }

        /// <summary>
        /// Required override; all behavior runs from the KeyUp handler, so triggers that fire this
        /// action do nothing.
        /// </summary>
        protected override void Invoke(object parameter)
        {
        }
    }
}
