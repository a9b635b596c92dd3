/*
 * Overlays a busy indicator on the window or user control that contains a control. Setting IsBusy
 * to true finds the nearest enclosing ContentControl's content panel and adds a half-transparent
 * Canvas to it; IsBusy can be set directly or through the attached Attach property, which adds or
 * reuses a behavior on the element. Each Loaded event then builds the next layer in order: the
 * canvas adds a Border, the border adds a BusyIndicator, and the indicator centers itself and
 * starts the fade-in. Setting IsBusy to false removes the canvas with everything on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interactivity;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace Thinktecture.UIAnnotations.Behaviors {
  public class BusyBehavior : Behavior<Control> {
    public static readonly DependencyProperty IsBusyProperty =
      DependencyProperty.Register("IsBusy",
      typeof(bool),
      typeof(BusyBehavior),
      new PropertyMetadata(false, OnIsBusyPropertyChanged));

    /// <summary>
    /// Set while AttachBusyIndicator writes IsBusy itself, so the change callback does not start a
    /// second attach from inside the first.
    /// </summary>
    private bool _busyStateChanging;

    protected override void OnAttached() {
      base.OnAttached();
      // IsBusy set before the behavior had an element is applied now.
      if (IsBusy)
        AttachBusyIndicator(AssociatedObject, IsBusy);
    }

    protected override void OnDetaching() {
      base.OnDetaching();
      DetachBusyIndicator(AssociatedObject);
    }

    /// <summary>
    /// Walks up from the element until its parent is a ContentControl, which becomes the root, or
    /// until the parent is no longer a FrameworkElement. The root's content, or its descendant
    /// named ContentRoot when FindName finds one, must be a Panel; otherwise nothing is added.
    /// </summary>
    private void AttachBusyIndicator(FrameworkElement element, bool isBusy) {
      _busyStateChanging = true;
      IsBusy = isBusy;
      _busyStateChanging = false;

      while (element.Parent != null) {
        if (element.Parent is ContentControl) {
          element = element.Parent as ContentControl;
          break;
        } else if (element.Parent is FrameworkElement) {
          element = element.Parent as FrameworkElement;
        } else {
          break;
        }
      }
      if (element != null && element is ContentControl || element is UserControl) {
        // The window's or user control's content; the template's Border is not searched.
        var content = (element as ContentControl).Content as DependencyObject;
        if (content != null) {
          var named = (content as FrameworkElement).FindName("ContentRoot");
          if (named != null) content = named as DependencyObject;
          if (typeof(Panel).IsAssignableFrom(content.GetType())) {
            // The canvas starts invisible, and its Loaded handler continues the build, since only
            // then is it in the live tree.
            var canvas = new Canvas();
            canvas.Opacity = 0;
            canvas.Loaded += OnPanelLoaded;
            // Alpha 127 of 255 gives black at about half opacity.
            canvas.Background = new SolidColorBrush(Color.FromArgb(127, 0, 0, 0));
            (content as Panel).Children.Add(canvas);
            canvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            canvas.VerticalAlignment = VerticalAlignment.Stretch;
            // In a Grid the overlay goes to row 0, column 0 and spans every defined row and
            // column, so a 3x2 grid gives RowSpan 3 and ColumnSpan 2. A grid with no definitions
            // has a single cell, which the default span of 1 already covers.
            if (content is Grid) {
              var grid = content as Grid;
              Grid.SetRow(canvas, 0);
              Grid.SetColumn(canvas, 0);
              if (grid.RowDefinitions.Count > 0)
                Grid.SetRowSpan(canvas, grid.RowDefinitions.Count);
              if (grid.ColumnDefinitions.Count > 0)
                Grid.SetColumnSpan(canvas, grid.ColumnDefinitions.Count);
            }
            return;
          }
        }
      }
    }

    private void OnPanelLoaded(object sender, RoutedEventArgs e) {
      var panel = sender as Panel;
      if (panel != null) {
        // Each Loaded handler unhooks itself so that a later reload does not add a second layer.
        panel.Loaded -= OnPanelLoaded;
        var border = new Border() {
          Name = "overlayBorder",
          Background = new SolidColorBrush(Color.FromArgb(127, 0, 0, 0)),
          Opacity = 0,
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Stretch
        };
        border.Loaded += OnBorderLoaded;
        panel.Children.Add(border);
      }
    }

    private void OnBorderLoaded(object sender, RoutedEventArgs e) {
      var border = sender as Border;
      border.Loaded -= OnBorderLoaded;
      // A Canvas does not stretch its children, so the border is sized to the canvas's rendered
      // size at the moment it loads. It is not resized afterwards.
      border.Width = (border.Parent as Panel).RenderSize.Width;
      border.Height = (border.Parent as Panel).RenderSize.Height;
      var panel = border.Parent as Panel;
      var indicator = new BusyIndicator() {
        Name = "busyIndicator"
      };
      indicator.Loaded += OnIndicatorLoaded;
      panel.Children.Add(indicator);
    }

    private void OnIndicatorLoaded(object sender, RoutedEventArgs e) {
      var indicator = sender as BusyIndicator;
      indicator.Loaded -= OnIndicatorLoaded;
      var fe = indicator.Parent as FrameworkElement;
      if (fe != null) {
        // A canvas with zero rendered width falls back to its parent's size for centering.
        if (fe.RenderSize.Width == 0) { fe = fe.Parent as FrameworkElement; };
        Size size = fe.RenderSize;
        indicator.Measure(size);
        // Centers by offset: in a 400x300 area, a 100x50 indicator gets Left 150 and Top 125.
        indicator.SetValue(Canvas.LeftProperty, (size.Width - indicator.DesiredSize.Width) / 2);
        indicator.SetValue(Canvas.TopProperty, (size.Height - indicator.DesiredSize.Height) / 2);
        indicator.IsBusy = IsBusy;

        fe = indicator.Parent as FrameworkElement;
        // A name set in code is in no name scope, so the border is looked up in the tree.
        var border = TreeHelper.FindDescendent(fe, "overlayBorder") as Border;
        DoubleAnimation anim = new DoubleAnimation() {
          Duration = new TimeSpan(0, 0, 0, 1),
          To = 1
        };
        // BeginAnimation animates the parent of the element it is given, so this fades in the
        // canvas that holds the border, from 0 to 1 over one second.
        BeginAnimation(border, "Opacity", anim);
      }
    }

    /// <summary>
    /// Runs a one-timeline storyboard on the parent of element, not on element itself. The
    /// storyboard is taken from wherever TryFindResource finds "storyboard_" plus the property
    /// name, or else added to the parent's resources. It is reused with its children cleared, so a
    /// later call for the same property swaps in the new timeline.
    /// </summary>
    private static void BeginAnimation(FrameworkElement element, string prop, Timeline timeline) {
      element = element.Parent as FrameworkElement;
      if (element == null) return;
      Storyboard storyboard = element.TryFindResource("storyboard_" + prop) as Storyboard;
      if (storyboard == null) {
        storyboard = new Storyboard();
        element.Resources.Add("storyboard_" + prop, storyboard);
      } else {
        storyboard.Children.Clear();
      }
      storyboard.Children.Add(timeline);
      Storyboard.SetTarget(storyboard, element);
      Storyboard.SetTargetProperty(storyboard, new PropertyPath(prop));
      storyboard.Begin();
    }

    /// <summary>
    /// Removes the indicator's parent, the overlay canvas, from its own parent panel, which takes
    /// the border and the indicator with it. Nothing happens when no indicator is found.
    /// </summary>
    private void DetachBusyIndicator(FrameworkElement element) {
      var indicator = GetBusyIndicator(element);
      if (indicator != null) {
        var panel = ((Panel)indicator.Parent).Parent as Panel;
        panel.Children.Remove(indicator.Parent as UIElement);
      }
    }

    /// <summary>
    /// Unlike AttachBusyIndicator, climbs to the topmost FrameworkElement ancestor and searches
    /// that tree by name. Returns null when that top element is not a ContentControl.
    /// </summary>
    private BusyIndicator GetBusyIndicator(FrameworkElement element) {
      while (element.Parent != null) {
        if (element.Parent is FrameworkElement) {
          element = element.Parent as FrameworkElement;
        } else {
          break;
        }
      }
      if (element != null && element is ContentControl) {
        return TreeHelper.FindDescendent(element, "busyIndicator") as BusyIndicator;
      }
      return null;
    }

    public bool IsBusy {
      get { return (bool)GetValue(IsBusyProperty); }
      set { SetValue(IsBusyProperty, value); }
    }

    static void OnIsBusyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
      (sender as BusyBehavior).OnIsBusyChanged(sender, e);
    }

    /// <summary>
    /// Changes made while the behavior has no element are ignored here; OnAttached picks up a true
    /// value later.
    /// </summary>
    void OnIsBusyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
      if (!_busyStateChanging && AssociatedObject != null) {
        if ((bool)e.NewValue)
          AttachBusyIndicator(AssociatedObject, IsBusy);
        else
          DetachBusyIndicator(AssociatedObject);
      }
    }

    /// <summary>
    /// Attached property that lets markup switch the busy state on an element without declaring the
    /// behavior.
    /// </summary>
    public static readonly DependencyProperty AttachProperty =
      DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(BusyBehavior),
      new PropertyMetadata(false, OnAttachPropertyChanged));

    public static bool GetAttach(UIElement element) {
      return (bool)element.GetValue(AttachProperty);
    }

    public static void SetAttach(UIElement element, bool value) {
      element.SetValue(AttachProperty, value);
    }

    static void OnAttachPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
      // Each change creates a throwaway instance, which becomes the behavior only when the element
      // has none yet.
      new BusyBehavior().OnAttachChanged(sender, e);
    }

    void OnAttachChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
      if (DesignerProperties.GetIsInDesignMode(sender)) return;
      bool attach = (bool)e.NewValue;
      BusyBehavior behavior;
      if (attach) {
        behavior = GetBehavior<BusyBehavior>(sender);
        if (behavior == null) {
          behavior = this;
          // Adding the behavior attaches it while IsBusy is still false, so the overlay is built
          // by the IsBusy assignment that follows.
          Interaction.GetBehaviors(sender).Add(behavior);
        }
        behavior.IsBusy = true;
      } else {
        // Clearing leaves the behavior in the element's collection and only turns IsBusy off.
        behavior = GetBehavior<BusyBehavior>(sender);
        if (behavior != null)
          behavior.IsBusy = false;
      }
    }

    /// <summary>
    /// Matches the exact type only, so subclasses of TAction are not returned.
    /// </summary>
    static TAction GetBehavior<TAction>(DependencyObject element)
        where TAction : Behavior {
      return Interaction.GetBehaviors(element)
          .Where(b => b.GetType().Equals(typeof(TAction)))
          .FirstOrDefault() as TAction;
    }
  }
}
