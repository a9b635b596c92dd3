/*
 * Shows a SmartTag at the top-left corner, inside the adorned element. The tag is hidden with
 * Opacity 0 until the pointer is over the element or the adorner, or the element has focus. It
 * stays visible while its menu is open or the element is focused. On the first layout pass, the
 * adorner raises its layer's z-order and, for text boxes, combo boxes and date pickers, moves the
 * tag down near the element's bottom edge. The template part PART_SmartTag supplies the SmartTag
 * that these checks read, and Detach unhooks every handler.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace Thinktecture.UIAnnotations
{
	/// <summary>
	/// Represents a SmartTag for an adorned element.
	/// </summary>
	[TemplatePart(Name = "PART_SmartTag", Type = typeof(SmartTag))]
	public class SmartTagAdorner : Adorner
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance for the given adorned element.
		/// </summary>
		public SmartTagAdorner(UIElement adornedElement)
			: base(adornedElement)
		{
			DefaultStyleKey = typeof(SmartTagAdorner);
            // Starts hidden; mouse and focus handlers set Opacity to 1 or back to 0.
            Opacity = 0;

            AdornerPlacement = AdornerPlacement.VerticalInnerHorizontalInner;

            HorizontalAdornerAlignment = AdornerHorizontalAlignment.Left;
            VerticalAdornerAlignment = AdornerVerticalAlignment.Top;

            // The element's pointer and focus events drive visibility. The adorner's own
            // MouseEnter is also hooked, so pointing at the tag keeps it shown.
            AdornedElement.MouseEnter += OnMouseEnter;
            AdornedElement.MouseLeave += OnMouseLeave;
            AdornedElement.GotFocus += OnGotFocus;
            AdornedElement.LostFocus += OnLostFocus;

            MouseEnter += OnMouseEnter;
            KeyDown += OnKeyDown;

            LayoutUpdated += SmartTagAdorner_LayoutUpdated;
		}

        void OnGotFocus(object sender, RoutedEventArgs e)
        {
            _focused = true;

            Opacity = 1;
        }

        void OnLostFocus(object sender, RoutedEventArgs e)
        {
            _focused = false;

            // After focus is lost, the tag hides unless it is visible through its state. A null
            // _smartTag, before the template is applied, leaves the opacity as it is.
            if (_smartTag != null && !_smartTag.IsSmartTagVisible)
                Opacity = 0;
        }

        void SmartTagAdorner_LayoutUpdated(object sender, EventArgs e)
        {
            // Runs only on the first layout pass, when RenderSize and the layer are available.
            LayoutUpdated -= SmartTagAdorner_LayoutUpdated;

            if (_layer != null)
            {
                // A z-index of 100 puts the layer above siblings with a lower z-index in the same
                // panel.
                _layer.SetValue(Canvas.ZIndexProperty, 100);
            }

            // For these controls, the tag moves 4 to the right and near the bottom. For example, a
            // box 23 high gives a top margin of 16. The DatePicker is matched by type name.
            if (AdornedElement is System.Windows.Controls.TextBox ||
                AdornedElement is System.Windows.Controls.ComboBox ||
                AdornedElement.GetType().Name == "DatePicker")
                SmartTagMargin = new Thickness(4, AdornedElement.RenderSize.Height - 7, 0, 0);
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape closes the menu; the SmartTag's collapse handler then resets its state.
                _smartTag.MenuVisibility = Visibility.Collapsed;
            }
        }
        void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the element keeps the tag shown while its menu is open or the element has
            // focus.
            if ((_smartTag != null && _smartTag.MenuVisibility == Visibility.Visible) || _focused)
                Opacity = 1;
            else
                Opacity = 0;
        }
        void OnMouseEnter(object sender, MouseEventArgs e)
        {
            Opacity = 1;
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Taken from the template in OnApplyTemplate; it is null until then, or when the part is
        /// missing or of another type.
        /// </summary>
        private SmartTag _smartTag;
        /// <summary>
        /// Tracks focus on the adorned element, so OnMouseLeave does not hide the tag while the
        /// element is focused.
        /// </summary>
        private bool _focused;
        #endregion

		#region Public Properties
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("Menu", typeof(Menu), typeof(SmartTagAdorner), new PropertyMetadata(null));

        public Menu Menu
        {
            get { return (Menu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        /// <summary>
        /// Defaults to 2,2 from the top-left corner; the first layout pass may replace it for
        /// text-entry controls.
        /// </summary>
        public static readonly DependencyProperty PositionTopProperty = DependencyProperty.Register("SmartTagMargin", typeof(Thickness), typeof(SmartTagAdorner), new PropertyMetadata(new Thickness(2, 2, 0, 0)));
        public Thickness SmartTagMargin
        {
            get { return (Thickness)GetValue(PositionTopProperty); }
            set { SetValue(PositionTopProperty, value); }
        }
		#endregion

		#region Overrides

		/// <summary>
		/// Occurs when a System.Windows.FrameworkElement has been constructed and added
		/// to the object tree.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

            _smartTag = GetTemplateChild("PART_SmartTag") as SmartTag;
		}

        /// <summary>
        /// Prepares the adorner to be detached and discarded.
        /// </summary>
        public override void Detach()
        {
            MouseEnter -= OnMouseEnter;
            KeyDown -= OnKeyDown;
            LayoutUpdated -= SmartTagAdorner_LayoutUpdated;

            // The element handlers, the Menu reset and base.Detach run only while an adorned
            // element is set.
            if (AdornedElement != null)
            {
                AdornedElement.MouseEnter -= OnMouseEnter;
                AdornedElement.MouseLeave -= OnMouseLeave;
                AdornedElement.GotFocus -= OnGotFocus;
                AdornedElement.LostFocus -= OnLostFocus;

                Menu = null;

                base.Detach();
            }
        }
		#endregion
	}
}
