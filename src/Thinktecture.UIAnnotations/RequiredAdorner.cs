/*
 * Shows a mandatory-field marker with a fixed tooltip next to the adorned element. UpdateSize
 * recalculates its size on each of its own LayoutUpdated events and, for a FrameworkElement, on
 * each SizeChanged of the adorned element. Detach removes both subscriptions before base.Detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Thinktecture.UIAnnotations
{
  public class RequiredAdorner : Adorner
  {
    #region Constructor
    public RequiredAdorner(UIElement adornedElement)
      : base(adornedElement)
    {
      DefaultStyleKey = typeof(RequiredAdorner);
      ToolTip = "This field is mandatory!";
      AdornerPlacement = AdornerPlacement.VerticalInnerHorizontalOuter;
      // Uses the edit tracker's placement and margin, but Right instead of Left horizontal
      // alignment.
      HorizontalAdornerAlignment = AdornerHorizontalAlignment.Right;
      VerticalAdornerAlignment = AdornerVerticalAlignment.Center;
      Margin = new Thickness(5, 0, 0, 0);
      LayoutUpdated += RequiredAdorner_LayoutUpdated;
      if (AdornedElement is FrameworkElement)
        ((FrameworkElement)AdornedElement).SizeChanged += RequiredAdorner_SizeChanged;
    }
    #endregion

    #region Private methods
    private void RequiredAdorner_LayoutUpdated(object sender, System.EventArgs e)
    {
      UpdateSize();
    }

    private void RequiredAdorner_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
      UpdateSize();
    }

    #endregion
    #region Adorner overrides
    public override void Detach()
    {
      if (AdornedElement is FrameworkElement)
        ((FrameworkElement)AdornedElement).SizeChanged -= RequiredAdorner_SizeChanged;
      LayoutUpdated -= RequiredAdorner_LayoutUpdated;

      base.Detach();
    }

    #endregion
  }
}
