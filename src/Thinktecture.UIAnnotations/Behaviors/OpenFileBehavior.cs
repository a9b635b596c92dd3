/*
 * Trigger action that shows an open-file dialog with DialogTitle and Filter and, when the user
 * confirms, writes the chosen file's name into a TextBox. TargetObject is checked before Target,
 * and if neither is a TextBox nothing is written.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
    public class OpenFileBehavior : TargetedTriggerAction<UIElement>
    {
        public static readonly DependencyProperty DialogTitleProperty =
            DependencyProperty.Register("DialogTitle",
                                        typeof(string),
                                        typeof(OpenFileBehavior),
                                        new PropertyMetadata("Select a file..."));


        /// <summary>
        /// Filter text is made of description|pattern pairs; the default offers one entry that
        /// matches every file.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter",
                                        typeof(string),
                                        typeof(OpenFileBehavior),
                                        new PropertyMetadata("All Files|*.*"));



        protected override void Invoke(object parameter)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = this.DialogTitle;
            dialog.Filter = this.Filter;

            // ShowDialog returns true only when the user confirms a selection.
            bool? result = dialog.ShowDialog();
            if (result.Value)
            {
                TextBox textBox = null;

                if (TargetObject is TextBox)
                    textBox = (TargetObject as TextBox);
                else if (Target is TextBox)
                    textBox = (Target as TextBox);

                if (textBox != null)
                    textBox.Text = dialog.SafeFileName;
            }
        }

        public string DialogTitle
        {
            get
            {
                return (string)GetValue(DialogTitleProperty);
            }
            set
            {
                SetValue(DialogTitleProperty, value);
            }
        }

        public string Filter
        {
            get
            {
                return (string)GetValue(FilterProperty);
            }
            set
            {
                SetValue(FilterProperty, value);
            }
        }
    }
}
