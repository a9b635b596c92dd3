/*
 * Keeps Annotations.ShowEditTrackerProperty on the associated control equal to ShowEditTracker for
 * as long as the behavior is attached. OnAttached copies the current value once. Later changes
 * reach the control through the static change callback. OnDetaching writes false so the tracker is
 * removed. A value set before attaching only changes the behavior, because AssociatedObject is
 * still null then, and OnAttached copies it over.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
  /// <summary>
  /// Mirrors ShowEditTracker (default true) onto Annotations.ShowEditTrackerProperty of the
  /// associated control, which attaches the edit tracker to it.
  /// </summary>
  public class EditTrackerBahavior : Behavior<Control>
  {
    /// <summary>
    /// Defaults to true, so attaching the behavior without setting the property turns the tracker
    /// on.
    /// </summary>
    public static readonly DependencyProperty ShowEditTrackerProperty = DependencyProperty.Register(
      "ShowEditTracker", typeof(bool), typeof(EditTrackerBahavior), new PropertyMetadata(true, OnShowEditTrackerPropertyChanged));

    protected override void OnAttached()
    {
      AssociatedObject.SetValue(Annotations.ShowEditTrackerProperty, ShowEditTracker);

      base.OnAttached();
    }

    protected override void OnDetaching()
    {
      // Writes false rather than clearing the value, so the control ends with the tracker off.
      if (AssociatedObject != null)
        AssociatedObject.SetValue(Annotations.ShowEditTrackerProperty, false);

      base.OnDetaching();
    }

    #region Public properties
    /// <summary>
    /// Gets or sets whether the edit tracker should be shown
    /// </summary>
    public bool ShowEditTracker
    {
      get
      {
        return (bool)GetValue(ShowEditTrackerProperty);
      }
      set
      {
        SetValue(ShowEditTrackerProperty, value);
      }
    }
    #endregion
    #region DP Event handlers
    private static void OnShowEditTrackerPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((EditTrackerBahavior)sender).OnShowEditTrackerChanged(sender, e);
    }

    private void OnShowEditTrackerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (AssociatedObject != null)
        AssociatedObject.SetValue(Annotations.ShowEditTrackerProperty, (bool)e.NewValue);
    }
    #endregion
  }
}
