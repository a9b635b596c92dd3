/*
 * Shows the CueBanner text as a hint over a TextBox, a DatePicker's inner text box or a ComboBox,
 * at opacity 0.5 while the field is empty and 0 once it has content. The constructor only hooks
 * the adorned element's LayoutUpdated. The first layout pass unhooks it, finds the inner TextBox
 * or the ComboBox, subscribes to text, focus and selection events and sets the starting opacity.
 * Each of those events then recomputes opacity through GetOpacity, and Detach removes the
 * subscriptions and drops both references.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Thinktecture.UIAnnotations
{
  public class CueBannerAdorner : Adorner
  {
    public static readonly DependencyProperty CueBannerProperty =
        DependencyProperty.Register("CueBanner", typeof(string), typeof(CueBannerAdorner), null);


    public CueBannerAdorner(UIElement adornedElement)
      : base(adornedElement)
    {
      DefaultStyleKey = typeof(CueBannerAdorner);
      // Not hit-testable, so clicks go to the control beneath the hint.
      IsHitTestVisible = false;
      AdornerPlacement = AdornerPlacement.VerticalInnerHorizontalInner;
      HorizontalAdornerAlignment = AdornerHorizontalAlignment.Left;
      VerticalAdornerAlignment = AdornerVerticalAlignment.Center;

      if (adornedElement is ComboBox)
        Margin = new Thickness(5, 0, 7, 0);
      else
        Margin = new Thickness(5, 0, 0, 0);

      AutoSize = true;
      if (AdornedElement is FrameworkElement)
        ((FrameworkElement)AdornedElement).LayoutUpdated += CueBannerAdorner_LayoutUpdated;
    }

    private void CueBannerAdorner_LayoutUpdated(object sender, System.EventArgs e)
    {
      if (_layer != null)
      {
        _layer.SetValue(Canvas.ZIndexProperty, 1);
      }

      ((FrameworkElement)AdornedElement).LayoutUpdated -= CueBannerAdorner_LayoutUpdated;
      // Runs the lookup only while neither control has been found, so the handlers are not
      // subscribed twice.
      if (_textBox == null && _comboBox == null)
      {
        _textBox = GetTextBox(AdornedElement);
        if (_textBox != null)
        {
          _textBox.TextChanged += OnTextChanged;
          AdornedElement.GotFocus += OnGotFocus;
          AdornedElement.LostFocus += OnLostFocus;
        }
        else if (AdornedElement is ComboBox)
        {
          _comboBox = AdornedElement as ComboBox;
          _comboBox.GotFocus += OnGotFocus;
          _comboBox.LostFocus += OnLostFocus;
          _comboBox.SelectionChanged += OnComboBoxSelectionChanged;
        }
        Opacity = GetOpacity();
      }
    }

    /// <summary>
    /// Hides the hint on focus only when the adorned element is itself a TextBox. For a DatePicker
    /// or ComboBox the hint stays until text or selection changes.
    /// </summary>
    private void OnGotFocus(object sender, RoutedEventArgs e)
    {
      if (AdornedElement is TextBox)
        Opacity = 0;
    }

    private void OnLostFocus(object sender, RoutedEventArgs e)
    {
      Opacity = GetOpacity();
    }

    private void OnTextChanged(object sender, TextChangedEventArgs e)
    {
      Opacity = GetOpacity();
    }

    private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      Opacity = GetOpacity();
    }

    /// <summary>
    /// Example: an empty TextBox gives 0.5 and "abc" gives 0. A ComboBox with SelectedIndex -1
    /// gives 0.5. When neither control was found, the hint stays invisible at 0.
    /// </summary>
    private double GetOpacity()
    {
      if (_textBox != null)
      {
        if (string.IsNullOrEmpty(_textBox.Text))
        {
          return 0.5;
        }
        else
        {
          return 0;
        }
      }
      else if (_comboBox != null)
      {
        if (_comboBox.SelectedIndex == -1)
        {
          return 0.5;
        }
        else
        {
          return 0;
        }
      }
      else
        return 0;
    }

    private static TextBox GetTextBox(object element)
    {
      if (element is TextBox)
      {
        return (TextBox)element;
      }
      else if (element.GetType().Name == "DatePicker")
      {
        Control datePicker = element as Control;

        //--- hide standard watermark
        ContentControl watermark = TreeHelper.FindDescendent(datePicker, "PART_Watermark") as ContentControl;
        // Clears the built-in watermark, where the template has one, so it does not overlap the
        // cue banner.
        if (watermark != null)
          watermark.Content = null;

        return TreeHelper.FindDescendent(datePicker, "PART_TextBox") as TextBox;
      }

      return null;
    }

    public string CueBanner
    {
      get
      {
        return (string)GetValue(CueBannerProperty);
      }
      set
      {
        SetValue(CueBannerProperty, value);
      }
    }

    /// <summary>
    /// When AdornedElement is null, nothing is unsubscribed and base.Detach is not called.
    /// </summary>
    public override void Detach()
    {
      if (AdornedElement != null)
      {
        ((FrameworkElement)AdornedElement).LayoutUpdated -= CueBannerAdorner_LayoutUpdated;
        if (_textBox != null)
        {
          _textBox.TextChanged -= OnTextChanged;
          AdornedElement.GotFocus -= OnGotFocus;
          AdornedElement.LostFocus -= OnLostFocus;
        }
        else if (AdornedElement is ComboBox)
        {
          _comboBox = AdornedElement as ComboBox;
          _comboBox.GotFocus -= OnGotFocus;
          _comboBox.LostFocus -= OnLostFocus;
          _comboBox.SelectionChanged -= OnComboBoxSelectionChanged;
        }
        _textBox = null;
        _comboBox = null;
        base.Detach();
      }
    }

    private TextBox _textBox;
    private ComboBox _comboBox;
  }
}
