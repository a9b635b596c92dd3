/*
 * Behavior that copies its CueBanner value into the associated control's
 * Annotations.CueBannerTextProperty on attach, keeps it updated while attached, and clears it to
 * null on detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
    public class CueBannerBehavior : Behavior<Control>
    {
        public static readonly DependencyProperty CueBannerProperty =
            DependencyProperty.Register("CueBanner",
                                        typeof(string),
                                        typeof(CueBannerBehavior),
                                        new PropertyMetadata("", new PropertyChangedCallback(OnCueBannerPropertyChanged)));



        protected override void OnAttached()
        {
            AssociatedObject.SetValue(Annotations.CueBannerTextProperty, this.CueBanner);
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
                AssociatedObject.SetValue(Annotations.CueBannerTextProperty, null);

            base.OnDetaching();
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
        /// Before attach, AssociatedObject is null, so a change is only stored and OnAttached
        /// copies it later.
        /// </summary>
        private static void OnCueBannerPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as CueBannerBehavior).OnCueBannerChanged(sender, e);
        }

        private void OnCueBannerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (AssociatedObject != null)
                AssociatedObject.SetValue(Annotations.CueBannerTextProperty, e.NewValue as string);
        }
    }
}
