/*
 * Subscribes the tracker's change handlers to the edit events of the adorned element and removes
 * them again. Attach and Detach must stay mirror images, so that each handler that is added is
 * also removed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Thinktecture.UIAnnotations
{
  /// <summary>
  /// Hooks and unhooks the change handlers by the kind of the adorned element.
  /// </summary>
  public partial class EditTrackerAdorner
  {
    private void AttachChangeEvent(FrameworkElement element)
    {
      // A TextBox, or the text box inside a DatePicker.
      TextBox textBox = GetTextBox(element);
      if (textBox != null)
        textBox.TextChanged += OnTextValueChanged;

      // The else chain gives an element at most one of these three kinds. A DatePicker also had
      // its inner text box hooked above, so it reports both text and date changes.
      if (element is DatePicker)
        ((DatePicker)element).SelectedDateChanged += OnSelectedDateChanged;
      else if (element is ToggleButton)
      {
        ((ToggleButton)element).Checked += OnCheckedChanged;
        ((ToggleButton)element).Unchecked += OnCheckedChanged;
      }
      else if (element is Selector)
        ((Selector)element).SelectionChanged += OnSelectionChanged;
    }

    private void DetachChangeEvent(FrameworkElement element)
    {
      // The text box is looked up again rather than stored, so it must be the same one found when
      // attaching, or its handler stays on.
      TextBox textBox = GetTextBox(element);
      if (textBox != null)
        textBox.TextChanged -= OnTextValueChanged;

      if (element is DatePicker)
        ((DatePicker)element).SelectedDateChanged -= OnSelectedDateChanged;
      else if (element is ToggleButton)
      {
        ((ToggleButton)element).Checked -= OnCheckedChanged;
        ((ToggleButton)element).Unchecked -= OnCheckedChanged;
      }
      else if (element is Selector)
        ((Selector)element).SelectionChanged -= OnSelectionChanged;
    }
  }
}
