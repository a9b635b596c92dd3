using System.Windows;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
    /// <summary>
    /// Closes the window the element sits in, with DialogResult as its dialog result.
    /// </summary>
    public class CloseWindowBehavior : TriggerAction<FrameworkElement>
    {
        public bool DialogResult { get; set; }

        protected override void Invoke(object parameter)
        {
            CancelButtonBehavior.CloseWindow(AssociatedObject, DialogResult);
        }
    }
}
