/*
 * Keeps five attached values on an element and mirrors them onto the GenericAdorner that
 * Annotations.GetOrCreateAdorner returns for it. Both the Set methods and the change callback call
 * UpdateAdorner, which copies all five values each time, so a change to one re-applies the others.
 * A Set that really changes a value therefore updates the adorner twice.
 */
using System.ComponentModel;
using System.Windows;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Attached properties that place and show one GenericAdorner per element. Each Set, and
    /// each change, applies all of them to the element's adorner at once.
    /// </summary>
    public static class GenericAdorners
    {
        /// <summary>
        /// With the defaults (Top, Left, inner placement, Visible true, VisibleOnFocus false), the
        /// marker sits inside the element at its top and left alignment and always shows.
        /// </summary>
        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.RegisterAttached("VerticalAlignment", typeof(AdornerVerticalAlignment), typeof(GenericAdorners),
                new PropertyMetadata(AdornerVerticalAlignment.Top, OnPropertyChanged));

        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.RegisterAttached("HorizontalAlignment", typeof(AdornerHorizontalAlignment), typeof(GenericAdorners),
                new PropertyMetadata(AdornerHorizontalAlignment.Left, OnPropertyChanged));

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.RegisterAttached("Placement", typeof(AdornerPlacement), typeof(GenericAdorners),
                new PropertyMetadata(AdornerPlacement.VerticalInnerHorizontalInner, OnPropertyChanged));

        /// <summary>
        /// Because Visible defaults to true, setting VisibleOnFocus alone changes nothing you can
        /// see; Visible must also be set to false.
        /// </summary>
        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.RegisterAttached("Visible", typeof(bool), typeof(GenericAdorners),
                new PropertyMetadata(true, OnPropertyChanged));

        public static readonly DependencyProperty VisibleOnFocusProperty =
            DependencyProperty.RegisterAttached("VisibleOnFocus", typeof(bool), typeof(GenericAdorners),
                new PropertyMetadata(false, OnPropertyChanged));

        public static AdornerVerticalAlignment GetVerticalAlignment(UIElement element)
        {
            return (AdornerVerticalAlignment)element.GetValue(VerticalAlignmentProperty);
        }

        /// <summary>
        /// When the value differs from the current one, the change callback has already run
        /// UpdateAdorner, so this is a second pass. When it equals the default, no callback fires
        /// and this pass alone sets up the adorner.
        /// </summary>
        public static void SetVerticalAlignment(UIElement element, AdornerVerticalAlignment value)
        {
            element.SetValue(VerticalAlignmentProperty, value);
            UpdateAdorner(element);
        }

        public static AdornerHorizontalAlignment GetHorizontalAlignment(UIElement element)
        {
            return (AdornerHorizontalAlignment)element.GetValue(HorizontalAlignmentProperty);
        }

        public static void SetHorizontalAlignment(UIElement element, AdornerHorizontalAlignment value)
        {
            element.SetValue(HorizontalAlignmentProperty, value);
            UpdateAdorner(element);
        }

        public static AdornerPlacement GetPlacement(UIElement element)
        {
            return (AdornerPlacement)element.GetValue(PlacementProperty);
        }

        public static void SetPlacement(UIElement element, AdornerPlacement value)
        {
            element.SetValue(PlacementProperty, value);
            UpdateAdorner(element);
        }

        public static bool GetVisible(UIElement element)
        {
            return (bool)element.GetValue(VisibleProperty);
        }

        public static void SetVisible(UIElement element, bool value)
        {
            element.SetValue(VisibleProperty, value);
            UpdateAdorner(element);
        }

        public static bool GetVisibleOnFocus(UIElement element)
        {
            return (bool)element.GetValue(VisibleOnFocusProperty);
        }

        public static void SetVisibleOnFocus(UIElement element, bool value)
        {
            element.SetValue(VisibleOnFocusProperty, value);
            UpdateAdorner(element);
        }

        /// <summary>
        /// Runs for every change of the effective value, including those from bindings and styles,
        /// which do not go through the static Set methods.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateAdorner(sender);
        }

        /// <summary>
        /// A Set that keeps a default value raises no change, so Set applies the values itself.
        /// </summary>
        private static void UpdateAdorner(DependencyObject sender)
        {
            // In the designer no adorner is fetched or created.
            if (DesignerProperties.GetIsInDesignMode(sender)) return;

            var element = sender as FrameworkElement;
            GenericAdorner adorner = Annotations.GetOrCreateAdorner<GenericAdorner>(element);

            // Each assignment runs the adorner's own update: UpdateSize for the three layout
            // values and UpdateVisibility for the two flags. The adorner is therefore placed and
            // shown by the end, without waiting for a layout pass.
            adorner.AdornerPlacement = GetPlacement(element);
            adorner.HorizontalAdornerAlignment = GetHorizontalAlignment(element);
            adorner.VerticalAdornerAlignment = GetVerticalAlignment(element);
            // After this line the visibility may briefly reflect Visible alone; the next
            // assignment recomputes it from both flags.
            adorner.Visible = GetVisible(element);
            adorner.VisibleOnFocus = GetVisibleOnFocus(element);
        }
    }
}
