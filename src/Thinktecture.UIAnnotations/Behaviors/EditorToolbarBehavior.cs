/*
 * Drives Annotations.AttachEditorToolbarProperty on the associated control from this behavior's
 * AttachEditorToolbar value. OnAttached pushes the current value. Each later change flows through
 * the static callback to the instance handler and onto the control. OnDetaching sets the control's
 * value to false. Changes made while no control is associated are held only by the behavior and
 * applied when OnAttached runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
  /// <summary>
  /// Mirrors AttachEditorToolbar (default true) onto Annotations.AttachEditorToolbarProperty of the
  /// associated control, which attaches the editor toolbar to it.
  /// </summary>
  public class EditorToolbarBehavior : Behavior<Control>
  {
    /// <summary>
    /// Defaults to true, so a behavior left unset attaches the toolbar as soon as it is attached.
    /// </summary>
    public static readonly DependencyProperty AttachEditorToolbarProperty = DependencyProperty.Register(
      "AttachEditorToolbar", typeof(bool), typeof(EditorToolbarBehavior), new PropertyMetadata(true, OnAttachEditorToolbarPropertyChanged));

    protected override void OnAttached()
    {
      AssociatedObject.SetValue(Annotations.AttachEditorToolbarProperty, AttachEditorToolbar);

      base.OnAttached();
    }

    protected override void OnDetaching()
    {
      if (AssociatedObject != null)
        AssociatedObject.SetValue(Annotations.AttachEditorToolbarProperty, false);

      base.OnDetaching();
    }

    #region Public properties
    /// <summary>
    /// Gets or sets whether the editor toolbar should be attached.
    /// </summary>
    public bool AttachEditorToolbar
    {
      get
      {
        return (bool)GetValue(AttachEditorToolbarProperty);
      }
      set
      {
        SetValue(AttachEditorToolbarProperty, value);
      }
    }
    #endregion
    #region DP Event handlers
    /// <summary>
    /// Property-changed callbacks are static, and the property is registered on
    /// EditorToolbarBehavior, so the sender is cast to route the change to that instance's handler.
    /// </summary>
    private static void OnAttachEditorToolbarPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((EditorToolbarBehavior)sender).OnAttachEditorToolbarChanged(sender, e);
    }

    private void OnAttachEditorToolbarChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (AssociatedObject != null)
        AssociatedObject.SetValue(Annotations.AttachEditorToolbarProperty, (bool)e.NewValue);
    }
    #endregion
  }
}
