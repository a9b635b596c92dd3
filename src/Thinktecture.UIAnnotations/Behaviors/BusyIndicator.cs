using System;
using System.Windows;
using System.Windows.Controls;

namespace Thinktecture.UIAnnotations.Behaviors
{
    /// <summary>
    /// Represents a control that indicates user that it must wait until something is finished.
    /// </summary>
    [TemplateVisualState(Name = "IsBusy", GroupName = "CommonStates")]
    public class BusyIndicator : Control
    {
        /// <summary>
        /// Identifies the <see cref="IsBusy"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy",
            typeof(bool),
            typeof(BusyIndicator),
            new PropertyMetadata(false, OnIsBusyPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="IndicatorType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IndicatorTypeProperty = DependencyProperty.Register(
            "IndicatorType",
            typeof(IndicatorType),
            typeof(BusyIndicator),
            new PropertyMetadata(IndicatorType.Wheel, OnIndicatorTypePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="IndicatorTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IndicatorTemplateProperty = DependencyProperty.Register(
            "IndicatorTemplate",
            typeof(ControlTemplate),
            typeof(BusyIndicator),
            new PropertyMetadata(null, OnIndicatorTemplatePropertyChanged));


        /// <summary>
        /// Initializes a new instance of the <see cref="BusyIndicator"/> class.
        /// </summary>
        public BusyIndicator()
        {
            // The style key and the explicit wheel template below both apply; the explicit
            // Template wins, so the default style only supplies other setters.
            DefaultStyleKey = typeof(BusyIndicator);

            // Every template switch loads a new ResourceDictionary from generic.xaml, so each
            // instance parses the file again.
            var dict = new ResourceDictionary();
            dict.Source = new Uri("/Thinktecture.UIAnnotations.SL;component/Themes/generic.xaml", UriKind.Relative);
            this.Template = (ControlTemplate)dict["IndicatorWheelTemplate"];
        }


        /// <summary>
        /// Applies the template and switches to the busy visual state when the indicator is busy.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The visual state is set again here because a state change made before the template
            // existed has no parts to act on. Removing this would show an indicator created with
            // IsBusy already true as idle.
            if (IsBusy)
                VisualStateManager.GoToState(this, "IsBusy", true);

            base.OnApplyTemplate();
        }


        /// <summary>
        /// Gets or sets whether the busy indicator is visible.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return (bool)GetValue(IsBusyProperty);
            }
            set
            {
                SetValue(IsBusyProperty, value);
            }
        }

        private static void OnIsBusyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The template must define both "IsBusy" and "Normal" states in CommonStates. If a
            // state is missing, GoToState returns false and nothing changes.
            if ((bool)e.NewValue)
                VisualStateManager.GoToState((BusyIndicator)sender, "IsBusy", true);
            else
                VisualStateManager.GoToState((BusyIndicator)sender, "Normal", true);
        }

        /// <summary>
        /// Gets or sets the type of the busy indicator.
        /// </summary>
        public IndicatorType IndicatorType
        {
            get
            {
                return (IndicatorType)GetValue(IndicatorTypeProperty);
            }
            set
            {
                SetValue(IndicatorTypeProperty, value);
            }
        }

        private static void OnIndicatorTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((BusyIndicator)sender).OnIndicatorTypeChanged(sender, e);
        }

        private void OnIndicatorTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            IndicatorType type = (IndicatorType)e.NewValue;
            // Custom puts IndicatorTemplate back, if one is set.
            // Switching back to Wheel or Dots replaces any custom template that was set.
            if (type == IndicatorType.Wheel)
            {
                var dict = new ResourceDictionary();
                dict.Source = new Uri("/Thinktecture.UIAnnotations.SL;component/Themes/generic.xaml", UriKind.Relative);
                this.Template = (ControlTemplate)dict["IndicatorWheelTemplate"];
            }
            else if (type == IndicatorType.Dots)
            {
                var dict = new ResourceDictionary();
                dict.Source = new Uri("/Thinktecture.UIAnnotations.SL;component/Themes/generic.xaml", UriKind.Relative);
                this.Template = (ControlTemplate)dict["IndicatorDotsTemplate"];
            }
            else if (type == IndicatorType.Custom && IndicatorTemplate != null)
            {
                this.Template = IndicatorTemplate;
            }
        }

        /// <summary>
        /// Gets or sets the custom template of the busy indicator.
        /// </summary>
        public ControlTemplate IndicatorTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(IndicatorTemplateProperty);
            }
            set
            {
                SetValue(IndicatorTemplateProperty, value);
            }
        }

        private static void OnIndicatorTemplatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((BusyIndicator)sender).OnIndicatorTemplateChanged(sender, e);
        }

        private void OnIndicatorTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ControlTemplate template = e.NewValue as ControlTemplate;
            // Setting IndicatorTemplate to null keeps the current template instead of clearing it.
            if (template != null)
                Template = template;
        }
    }

    /// <summary>
    /// The type of the sliding indicator that must be drawn instead of standard <see cref="BusyIndicator"/> canvas.
    /// </summary>
    public enum IndicatorType
    {
        /// <summary>
        /// The standard wheel indicator.
        /// </summary>
        Wheel,

        /// <summary>
        /// The dots indicator.
        /// </summary>
        Dots,

        /// <summary>
        /// The Custom indicator.
        /// </summary>
        Custom
    }
}
