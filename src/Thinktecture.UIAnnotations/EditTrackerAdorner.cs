/*
 * Marks an edited field: the adorner starts collapsed and becomes Visible when the adorned control
 * reports a text, check, selection or date change through the handlers below. Its own
 * LayoutUpdated calls AttachChangeEvent once for a FrameworkElement, guarded by _isAttached. Every
 * layout pass or size change of the adorned element calls UpdateSize. Detach undoes both
 * subscriptions, calls DetachChangeEvent and then base.Detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Thinktecture.UIAnnotations
{
  public partial class EditTrackerAdorner : Adorner
  {
    #region Constructor
    public EditTrackerAdorner(UIElement adornedElement)
      : base(adornedElement)
    {
      DefaultStyleKey = typeof(EditTrackerAdorner);
      ToolTip = "Changed field";
      AdornerPlacement = AdornerPlacement.VerticalInnerHorizontalOuter;
      HorizontalAdornerAlignment = AdornerHorizontalAlignment.Left;
      VerticalAdornerAlignment = AdornerVerticalAlignment.Center;
      Margin = new Thickness(5, 0, 0, 0);
      LayoutUpdated += EditTrackerAdorner_LayoutUpdated;
      if (AdornedElement is FrameworkElement)
        ((FrameworkElement)AdornedElement).SizeChanged += EditTrackerAdorner_SizeChanged;
      //--- Default: do not show edit tracker adorner
      Visibility = Visibility.Collapsed;
    }
    #endregion

    #region Private methods
    private void EditTrackerAdorner_LayoutUpdated(object sender, System.EventArgs e)
    {
      // LayoutUpdated fires repeatedly, so the flag keeps AttachChangeEvent from running more than
      // once.
      if (!_isAttached && (AdornedElement is FrameworkElement))
      {
        _isAttached = true;
        AttachChangeEvent(AdornedElement as FrameworkElement);
      }  

      UpdateSize();
    }

    private void EditTrackerAdorner_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
      UpdateSize();
    }

    #endregion
    #region Adorner overrides
    public override void Detach()
    {
      LayoutUpdated -= EditTrackerAdorner_LayoutUpdated;
      if (AdornedElement is FrameworkElement)
      {
        ((FrameworkElement)AdornedElement).SizeChanged -= EditTrackerAdorner_SizeChanged;
        DetachChangeEvent(AdornedElement as FrameworkElement);
      }

      base.Detach();
    }

    #endregion

    #region Event handlers
    /// <summary>
    /// Same lookup as the cue banner's, but it leaves the DatePicker's PART_Watermark untouched. It
    /// returns null for other controls or when PART_TextBox is absent.
    /// </summary>
    private static TextBox GetTextBox(object element)
    {
      if (element is System.Windows.Controls.TextBox)
      {
        return (System.Windows.Controls.TextBox)element;
      }
      else if (element.GetType().Name == "DatePicker")
      {
        Control datePicker = element as Control;

        return TreeHelper.FindDescendent(datePicker, "PART_TextBox") as System.Windows.Controls.TextBox;
      }

      return null;
    }

    /// <summary>
    /// These change handlers only set Visible and never collapse the adorner.
    /// </summary>
    void OnSelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      Visibility = System.Windows.Visibility.Visible;
    }

    void OnCheckedChanged(object sender, RoutedEventArgs e)
    {
      Visibility = System.Windows.Visibility.Visible;
    }

    void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      Visibility = System.Windows.Visibility.Visible;
    }

    void OnTextValueChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      Visibility = System.Windows.Visibility.Visible;
    }
    #endregion

    #region Private data
    /// <summary>
    /// Set on the first layout pass that finds a FrameworkElement; Detach does not reset it.
    /// </summary>
    private bool _isAttached = false;
    #endregion
  }
}
