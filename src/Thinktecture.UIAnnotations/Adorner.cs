using System;
using System.Windows;
using System.Windows.Controls;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Base of all adorners: a control that an AdornerLayer (a Canvas at the adorned element's
    /// top-left) shows over or beside the adorned element.
    /// </summary>
    public class Adorner : Control, IDisposable
    {
        /// <summary>
        /// The layer the adorner was added to; set by AdornerLayer.Add.
        /// </summary>
        internal AdornerLayer _layer;

        private AdornerPlacement _adornerPlacement;
        private AdornerHorizontalAlignment _horizontalAdornerAlignment;
        private AdornerVerticalAlignment _verticalAdornerAlignment;
        private bool _autoSize;

        public Adorner(UIElement adornedElement)
        {
            AdornedElement = adornedElement;

            // Every adorner follows its element after each layout pass, which a resize of the
            // element also brings, so also those that never call UpdateSize themselves are placed.
            LayoutUpdated += OnLayoutUpdated;
        }

        public UIElement AdornedElement { get; private set; }

        public AdornerPlacement AdornerPlacement
        {
            get { return _adornerPlacement; }
            set { _adornerPlacement = value; UpdateSize(); }
        }

        public AdornerHorizontalAlignment HorizontalAdornerAlignment
        {
            get { return _horizontalAdornerAlignment; }
            set { _horizontalAdornerAlignment = value; UpdateSize(); }
        }

        public AdornerVerticalAlignment VerticalAdornerAlignment
        {
            get { return _verticalAdornerAlignment; }
            set { _verticalAdornerAlignment = value; UpdateSize(); }
        }

        /// <summary>
        /// When set, the adorner takes the size of the adorned element, less its own margin.
        /// </summary>
        public bool AutoSize
        {
            get { return _autoSize; }
            set { _autoSize = value; UpdateSize(); }
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            UpdateSize();
        }

        /// <summary>
        /// Places the adorner inside its layer. Inner keeps it inside the element's edge on that
        /// axis, Outer puts it beyond the edge that the alignment names; Center centres it either
        /// way.
        /// </summary>
        protected void UpdateSize()
        {
            if (AdornedElement == null)
                return;

            Size element = AdornedElement.RenderSize;

            if (AutoSize)
            {
                Width = Math.Max(0, element.Width - Margin.Left - Margin.Right);
                Height = Math.Max(0, element.Height - Margin.Top - Margin.Bottom);
            }

            Size size = DesiredSize;
            bool horizontalOuter = AdornerPlacement == AdornerPlacement.VerticalInnerHorizontalOuter ||
                                   AdornerPlacement == AdornerPlacement.VerticalOuterHorizontalOuter;
            bool verticalOuter = AdornerPlacement == AdornerPlacement.VerticalOuterHorizontalInner ||
                                 AdornerPlacement == AdornerPlacement.VerticalOuterHorizontalOuter;

            double left = GetOffset(element.Width, size.Width, horizontalOuter,
                (int)HorizontalAdornerAlignment);
            double top = GetOffset(element.Height, size.Height, verticalOuter,
                (int)VerticalAdornerAlignment);

            SetValue(Canvas.LeftProperty, left);
            SetValue(Canvas.TopProperty, top);
        }

        /// <summary>
        /// Alignment 0 is the near edge (left or top), 1 the centre and 2 the far edge.
        /// </summary>
        private static double GetOffset(double elementLength, double adornerLength, bool outer, int alignment)
        {
            if (alignment == 1)
                return (elementLength - adornerLength) / 2;
            if (alignment == 0)
                return outer ? -adornerLength : 0;
            return outer ? elementLength : elementLength - adornerLength;
        }

        /// <summary>
        /// Unhooks what the base hooked and releases the adorned element.
        /// </summary>
        public virtual void Detach()
        {
            LayoutUpdated -= OnLayoutUpdated;
            AdornedElement = null;
        }

        /// <summary>
        /// Takes the adorner out of its layer, which detaches it. While the layer is disposing
        /// itself, or before the adorner was added to one, it is only detached.
        /// </summary>
        public void Dispose()
        {
            if (_layer != null && !_layer._isDisposing)
                _layer.Remove(this);
            else
                Detach();
        }
    }
}
