/*
 * Hosts adorners in a Canvas that sits inside an AdornerDecorator above the adorned element and
 * moves to follow it. Add gives the adorner this layer, copies the element's layout onto the
 * layer, hooks the element's LayoutUpdated, and then finds or creates the decorator. Each later
 * LayoutUpdated moves the layer to the element's origin in decorator coordinates. For a Popup the
 * decorator is built later, and the layer joins it when DecoratorCreated fires. Remove disposes
 * the layer once its last adorner is gone, and Dispose unhooks every element, disposes the
 * adorners and takes the layer out of its decorator.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Represents a layer for one or more Adorners.
    /// </summary>
    public class AdornerLayer : Canvas, IDisposable
    {
        /// <summary>
        /// The decorator the layer is placed in, and the visual that the layer's Canvas.Left and
        /// Canvas.Top are measured against; set by Add and cleared by Dispose.
        /// </summary>
        internal AdornerDecorator _decorator;

        /// <summary>
        /// The elements this layer hooked, so Dispose can unhook each of them.
        /// </summary>
        private readonly List<FrameworkElement> _adornedElements = new List<FrameworkElement>();

        /// <summary>
        /// The element most recently passed to ConfigureLayout; AdornedElementLayoutUpdated
        /// measures from it, and GetOrCreateDecorator starts its walk up the tree from it.
        /// </summary>
        private FrameworkElement AdornedElement
        {
            get;
            set;
        }

        /// <summary>
        /// Set only while Dispose runs, so LayoutUpdated callbacks raised during teardown return
        /// early.
        /// </summary>
        internal bool _isDisposing = false;
        /// <summary>
        /// Set once the layer has been added to a decorator built for a Popup.
        /// </summary>
        internal bool _isPopLayer = false;

        private AdornerLayer() { }
        #region Events
        private EventHandler disposing;
        public event EventHandler Disposing
        {

            // Lock-free add: it combines the handler with a snapshot of the field and stores the
            // result only if the field still holds that snapshot. If another thread changed it in
            // between, CompareExchange returns the new value and the loop retries, so no
            // concurrent subscription is lost.
            add
            {
                EventHandler oldhandler;
                EventHandler currenthandler = this.disposing;

                do
                {
                    oldhandler = currenthandler;

                    EventHandler newhandler = (EventHandler)Delegate.Combine(oldhandler, value);

                    currenthandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.disposing, newhandler, oldhandler);

                } while (currenthandler != oldhandler);
            }

            // Same compare-and-retry loop as add, with Delegate.Remove in place of Combine.
            remove
            {
                EventHandler oldhandler;
                EventHandler currenthandler = this.disposing;

                do
                {
                    oldhandler = currenthandler;

                    EventHandler newhandler = (EventHandler)Delegate.Remove(oldhandler, value);

                    currenthandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.disposing, newhandler, oldhandler);

                } while (currenthandler != oldhandler);
            }
        }
        /// <summary>
        /// Raises the Disposing event
        /// </summary>

        protected virtual void OnDisposing()
        {

            if (this.disposing != null)
            {

                this.disposing(this, EventArgs.Empty);

            }

        }
        #endregion
        /// <summary>
        /// ConfigureLayout must run before GetOrCreateDecorator, because it sets AdornedElement,
        /// where the decorator search starts. A null adorner throws ArgumentNullException.
        /// </summary>
        public void Add(Adorner adorner)
        {
            if (adorner == null)
                throw new ArgumentNullException("adorner");

            // Remove reads this field to find the layer that holds the adorner.
            adorner._layer = this;
            if (adorner != null)
                adorner.IsTabStop = false;
            Children.Add(adorner);

            // Update the position of the Adorner based on the size of the
            // element being adorned.
            ConfigureLayout(adorner.AdornedElement as FrameworkElement);

            // The adorner layer needs to be inserted above the adorned element
            // in the visual tree. This is accomplished by wrapping the element in
            // an AdornerDecorator.
            _decorator = GetOrCreateDecorator(AdornedElement, this);

            if (_decorator != null)
            {
                // A decorator built for a Popup does not receive the layer here;
                // OnDecoratorCreated adds it later. A layer that already has a parent is never
                // added a second time.
                if (!_decorator._isPopUpDecorator && !_decorator.Children.Contains(this))
                {
                    if (Parent == null)
                        _decorator.Children.Add(this);
                }
            }
        }

        /// <summary>
        /// Each call creates a new, empty layer. Hooking to an element happens later, in Add.
        /// </summary>
        public static AdornerLayer GetAdornerLayer(FrameworkElement adornedElement)
        {
            return new AdornerLayer();
        }

        /// <summary>
        /// Works on the adorner's own layer, not necessarily this one. When that layer has a
        /// decorator and its last child leaves, the layer leaves the decorator and is disposed.
        /// </summary>
        public void Remove(Adorner adorner)
        {
            AdornerLayer layer = adorner._layer;

            if (layer != null)
            {
                layer.Children.Remove(adorner);

                adorner.Detach();

                if (layer.Children.Count == 0 && layer._decorator != null)
                {
                    // As soon as all of the adorners from this layer have been removed, remove ourselves.
                    // There is no need to stay present for no reason.
                    layer._decorator.RemoveLayer(layer);
                    layer.Dispose();
                }
            }
        }

        /// <summary>
        /// Configures the layout of the adorner to match that of the
        /// adorned element.
        /// </summary>
        private void ConfigureLayout(FrameworkElement adornedElement)
        {
            // Copies the element's alignment, size and render transform, so the layer takes the
            // same box and the same transform as the element. A Width or Height that was never set
            // stays NaN, which means automatic size.
            HorizontalAlignment = adornedElement.HorizontalAlignment;
            VerticalAlignment = adornedElement.VerticalAlignment;
            Width = adornedElement.Width;
            Height = adornedElement.Height;
            RenderTransform = adornedElement.RenderTransform;
            RenderTransformOrigin = adornedElement.RenderTransformOrigin;

            AdornedElement = adornedElement;
            // Each call adds one more entry and one more subscription, so two adorners on one
            // element hook it twice. Dispose unhooks once for each entry.
            _adornedElements.Add(adornedElement);

            adornedElement.LayoutUpdated += AdornedElementLayoutUpdated;
        }

        /// <summary>
        /// Adjust the position of the Adorner to match the normalized position of the adorned element.
        /// </summary>
        private void AdornedElementLayoutUpdated(object sender, EventArgs e)
        {
            // Skips the update while either the layer or its decorator is being disposed, or when
            // no element is set.
            if (_isDisposing || (_decorator != null && _decorator._isDisposing) || AdornedElement == null)
            {
                return;
            }

            try
            {
                // Positions are relative to the decorator the layer sits on, so the layer tracks
                // the element even when the element moves.
                GeneralTransform transform = AdornedElement.TransformToVisual(_decorator);

                // Maps the element's top-left corner into decorator space. For example, an element
                // whose corner is at 40,25 inside the decorator sets Left to 40 and Top to 25.
                Point normalizedPoint = transform.Transform(new Point(0, 0));

                SetValue(Canvas.LeftProperty, normalizedPoint.X);
                SetValue(Canvas.TopProperty, normalizedPoint.Y);
            }
            catch (ArgumentException)
            {
                // If we are getting translate exceptions, assume that the adorned element
                // is not in the visual tree anymore.
            }
        }

        /// <summary>
        /// Walks up from the element to the nearest AdornerDecorator. When no decorator is found
        /// and the walk ends at a UserControl, a ContentControl or a Popup, a new decorator is
        /// created for that element. When the decorator found belongs to a popup, a new decorator
        /// is created for its parent instead.
        /// </summary>
        private static AdornerDecorator GetOrCreateDecorator(DependencyObject element, AdornerLayer layer)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            DependencyObject oldParent = parent;

            while (!(parent is AdornerDecorator) && parent != null)
            {
                oldParent = parent;

                parent = VisualTreeHelper.GetParent(parent);

                // At the top of the visual tree, the walk switches to the logical Parent, so
                // content that is detached from the visual tree, such as a Popup's child, still
                // reaches its owner.
                if (parent == null && oldParent is FrameworkElement)
                {
                    parent = ((FrameworkElement)oldParent).Parent;
                }
            }

            if ((parent == null && (oldParent is UserControl || oldParent is ContentControl)) || oldParent is Popup)
            {
                parent = AdornerDecorator.CreateDecorator(oldParent as FrameworkElement, layer);

                if (parent != null)
                {
                    if (oldParent is Popup)
                    {
                        AdornerDecorator decorator = parent as AdornerDecorator;
                        // The Popup's decorator is not ready yet, so the layer waits for
                        // DecoratorCreated before adding itself.
                        decorator.DecoratorCreated += layer.OnDecoratorCreated;
                    }
                }
            }
            else if (parent is AdornerDecorator && ((AdornerDecorator)parent)._isPopUpDecorator)
            {
                // The walk reached a popup decorator, so a new decorator is built around that
                // decorator's parent, and the layer is added to it right away.
                oldParent = ((AdornerDecorator)parent).Parent;

                parent = AdornerDecorator.CreateDecorator(oldParent as FrameworkElement, layer);
                AdornerDecorator decorator = parent as AdornerDecorator;

                if (layer.Parent == null)
                    decorator.Children.Add(layer);
            }

            return parent as AdornerDecorator;
        }

        /// <summary>
        /// Returns the single content element of a UserControl, a ContentControl or a Popup. Any
        /// other container type, or content that is not a FrameworkElement, gives null.
        /// </summary>
        private static FrameworkElement GetContent(FrameworkElement container)
        {
            if (container is UserControl)
                return ((UserControl)container).Content as FrameworkElement;
            else if (container is ContentControl)
                return ((ContentControl)container).Content as FrameworkElement;
            else if (container is Popup)
                return ((Popup)container).Child as FrameworkElement;
            else
                return null;
        }

        /// <summary>
        /// Handles DecoratorCreated only once: it unsubscribes before adding the layer to the new
        /// popup decorator.
        /// </summary>
        private void OnDecoratorCreated(object sender, EventArgs e)
        {
            _isPopLayer = true;

            AdornerDecorator decorator = sender as AdornerDecorator;
            decorator.DecoratorCreated -= OnDecoratorCreated;

            if (Parent == null)
                decorator.Children.Add(this);
        }

        public void Dispose()
        {
            // Raised first, so that LayoutUpdated callbacks fired during teardown do nothing. It
            // is cleared again at the end of Dispose.
            _isDisposing = true;

            foreach (FrameworkElement element in _adornedElements) {
                element.LayoutUpdated -= AdornedElementLayoutUpdated;
            }
            if (AdornedElement != null)
                AdornedElement.LayoutUpdated -= AdornedElementLayoutUpdated;

            _adornedElements.Clear();

            // Listeners are notified before the adorners are disposed, so they still see the
            // layer's children.
            OnDisposing();

            for (int i = 0; i < Children.Count; i++)
            {
                UIElement child = Children[i];

                if (child is Adorner)
                {
                    Adorner adorner = child as Adorner;
                    adorner.Dispose();
                }
            }

            AdornedElement = null;

            // When the decorator is disposing itself, it is already removing its layers, so
            // calling RemoveLayer here would be redundant.
            if (_decorator != null && !_decorator._isDisposing)
                _decorator.RemoveLayer(this);

            _decorator = null;

            Children.Clear();

            _isDisposing = false;
        }
    }
}
