/*
 * Mirrors the behavior's ShowElementTracker value, which defaults to true, onto the attached
 * Annotations.ShowElementTrackerProperty of its control. The value is copied when the behavior
 * attaches, pushed on each change while attached, and set to false on detaching.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
  public class ElementTrackerBahavior : Behavior<Control>
  {
    public static readonly DependencyProperty ShowElementTrackerProperty = 
      DependencyProperty.Register(
      "ShowElementTracker",
      typeof(bool),
      typeof(ElementTrackerBahavior),
      new PropertyMetadata(true, OnShowElementTrackerPropertyChanged));

    protected override void OnAttached()
    {
      AssociatedObject.SetValue(Annotations.ShowElementTrackerProperty, ShowElementTracker);
      base.OnAttached();
    }

    /// <summary>
    /// Detaching sets false rather than clearing the value, so the control keeps a local false.
    /// </summary>
    protected override void OnDetaching()
    {
      if(AssociatedObject != null)
        AssociatedObject.SetValue(Annotations.ShowElementTrackerProperty, false);
      base.OnDetaching();
    }

    public bool ShowElementTracker
    {
      get { return (bool)GetValue(ShowElementTrackerProperty); }
      set { SetValue(ShowElementTrackerProperty, value); }
    }

    private static void OnShowElementTrackerPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((ElementTrackerBahavior)sender).OnShowElementTrackerChanged(sender, e);
    }

    /// <summary>
    /// Changes made before attaching are ignored here; OnAttached copies the current value at that
    /// point.
    /// </summary>
    private void OnShowElementTrackerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (AssociatedObject != null)
        AssociatedObject.SetValue(Annotations.ShowElementTrackerProperty, ((bool)e.NewValue));
    }
  }
}
