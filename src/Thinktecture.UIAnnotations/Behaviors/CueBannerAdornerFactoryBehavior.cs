/*
 * Builds a cue-banner adorner for the associated element and keeps its text in step with the Text
 * dependency property.
 */
namespace Thinktecture.UIAnnotations.Behaviors
{
  using System.Windows;
  public class CueBannerAdornerFactoryBehavior : AdornerFactoryBehavior
  {
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CueBannerAdornerFactoryBehavior), new PropertyMetadata(string.Empty, OnTextPropertyChanged));

    protected override Adorner CreateAdorner()
    {
        // Text is copied once here; later changes arrive through OnTextChanged.
        return new CueBannerAdorner(this.AssociatedObject) { CueBanner = this.Text };
    }

    public string Text
    {
      get { return (string) GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    private static void OnTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((CueBannerAdornerFactoryBehavior) sender).OnTextChanged(sender, e);
    }

    private void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      // Before an adorner exists the value is only stored for CreateAdorner; a null value keeps
      // the current banner.
      if (this.Adorner != null && e.NewValue != null)
        ((CueBannerAdorner) this.Adorner).CueBanner = e.NewValue.ToString();
    }
  }
}
