/*
 * Puts a Canvas between a UserControl, ContentControl or Popup and its content, so adorner layers
 * can sit beside the content in the same panel. For ordinary containers, CreateDecorator swaps the
 * decorator in at once. For a popup, it prepares a decorator that waits for the window's "Open"
 * storyboard; when that storyboard completes, CreateDecoratorCore installs the decorator, the
 * window is wrapped in a Grid, and the close button is replaced by one this class handles. The
 * static fields are shared by all instances, so only one popup decorator is pending at a time.
 * OnClosing and DisposeCore reset that shared state and put the content back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Thinktecture.UIAnnotations.Behaviors;

namespace Thinktecture.UIAnnotations
{
	public class AdornerDecorator : Canvas, IDisposable
	{
		/// <summary>
		/// The element whose content or popup child was replaced by this decorator, and where that
		/// content is restored on dispose.
		/// </summary>
		internal FrameworkElement _container;
		/// <summary>
		/// The original content, now a child of this canvas and moved back into _container on
		/// dispose.
		/// </summary>
		private FrameworkElement _adornedElement;
		/// <summary>
		/// The "Open" state of the window template's "WindowStates" group; the completion of its
		/// storyboard installs the popup decorator.
		/// </summary>
		private VisualState _openState;

		private Popup _popup;
		private ContentControl _childWindow;
		private Button _closeButton;
		/// <summary>
		/// Shared by all instances: while true, a further CreateDecorator call for a popup returns
		/// the pending _preparedDecorator instead of preparing another one.
		/// </summary>
		private static bool _isPreparingPopUp = false;
		/// <summary>
		/// True only while CreateDecorator or CreateDecoratorCore runs; their finally blocks reset
		/// it even when an exception is thrown.
		/// </summary>
		internal static bool _isDecoratorCreating = false;
		/// <summary>
		/// The single pending popup decorator, also read by the storyboard handler of whichever
		/// instance prepared it.
		/// </summary>
		internal static AdornerDecorator _preparedDecorator = null;

		internal bool _isPopUpDecorator = false;

		internal bool _isDisposing = false;

		#region Events

		public event EventHandler DecoratorCreated;

		/// <summary>
		/// Raised at the end of OnPopupOpenStoryboardCompleted, once the title bar has been rebuilt
		/// with the new close button.
		/// </summary>
		protected virtual void OnDecoratorCreated()
		{ 
			if (DecoratorCreated != null)
				DecoratorCreated(this, EventArgs.Empty);
		}

		#endregion

		#region CreateDecorator
		/// <summary>
		/// Returns null when the container is not one of the three handled types or its content is
		/// not a FrameworkElement. For a popup, the returned decorator is not in the tree yet; a
		/// repeat call returns _preparedDecorator, which may be null.
		/// </summary>
		internal static AdornerDecorator CreateDecorator(FrameworkElement container, AdornerLayer layer)
		{
			try
			{
				_isDecoratorCreating = true;

				AdornerDecorator decorator;
				if (container is Popup)
				{
					if (!(((Popup)container).Child is AdornerDecorator) && !_isPreparingPopUp)
					{
						_isPreparingPopUp = true;

						decorator = new AdornerDecorator() { _container = container, _isPopUpDecorator = true };

						decorator.PreparePopup(container, layer);

						_preparedDecorator = decorator;

						return decorator;
					}
					else
					{
						return _preparedDecorator;
					}
				}
				else
				{
					var content = GetContent(container);
					if (content != null)
					{
						decorator = new AdornerDecorator();
						decorator._adornedElement = content;
						decorator._container = container;

						// Lays the adorned content out again when the container is resized.
						container.SizeChanged += decorator.OnSizeChanged;

						// The content must leave the container before Children.Add, since a WPF
						// element can have only one parent.
						SetContent(container, decorator);

						decorator.Children.Add(content);

						return decorator;
					}
				}
				return null;
			}
			finally
			{
                _isDecoratorCreating = false;
			}
		}

        /// <summary>
        /// Throws on a null container and does nothing when its content is not a decorator.
        /// </summary>
        public static void Remove(FrameworkElement container)
        {
            if (container == null) throw new ArgumentNullException("container");

            var content = GetContent(container) as AdornerDecorator;

            if (content != null)
            {
                content.Dispose();
            }
        }

        internal void RemoveLayer(AdornerLayer layer)
        {
            this.Children.Remove(layer);

            // The adorned content stays a child, so only the layers are counted.
            if (!this.Children.OfType<AdornerLayer>().Any())
            {
                Dispose();
            }
        }

        /// <summary>
        /// Installs the pending _preparedDecorator in place of the popup's child; returns null when
        /// nothing is pending or the popup has no FrameworkElement child.
        /// </summary>
        private static AdornerDecorator CreateDecoratorCore(FrameworkElement container)
		{
			try
			{
				_isDecoratorCreating = true;

				var content = GetContent(container);
				if (content != null && _preparedDecorator != null)
				{
					_preparedDecorator._adornedElement = content;
					_preparedDecorator._container = container;

					container.SizeChanged += _preparedDecorator.OnSizeChanged;

					SetContent(container, _preparedDecorator);

					_preparedDecorator.Children.Add(content);

					return _preparedDecorator;
				}

				return null;
			}
			finally
			{
				_isDecoratorCreating = false;
			}
		}

		/// <summary>
		/// Searches the element's VisualStateManager groups by name and returns the first matching
		/// state, or null when the group or state is absent.
		/// </summary>
		private static VisualState FindState(FrameworkElement element, string groupName, string stateName)
		{
			var groups = VisualStateManager.GetVisualStateGroups(element);
			foreach (object groupItem in groups)
			{
				var group = groupItem as VisualStateGroup;
				if (group != null && group.Name == groupName)
				{
					foreach (object stateItem in group.States)
					{
						var state = stateItem as VisualState;
						if (state != null && state.Name == stateName)
						{
							return state;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Only records the popup and its window and hooks the open storyboard; the decorator is
		/// installed later in OnPopupOpenStoryboardCompleted.
		/// </summary>
		private void PreparePopup(FrameworkElement container, AdornerLayer layer)
		{
			if (container is Popup)
			{
				_popup = container as Popup;
				_childWindow = _popup.Child as ContentControl;

				if (_childWindow == null)
					return;

				// The template root is where the window's visual state groups are declared.
				var windowRoot = (FrameworkElement)VisualTreeHelper.GetChild(_childWindow, 0);
				if (windowRoot != null)
				{
					_openState = FindState(windowRoot, "WindowStates", "Open");
					if (_openState != null && _openState.Storyboard != null)
						_openState.Storyboard.Completed += OnPopupOpenStoryboardCompleted;
					else
						// Without an open animation nothing finishes this popup, so the next one may
						// be prepared.
						_isPreparingPopUp = false;
				}
			}
		}

		/// <summary>
		/// Returns null for a null container, for any other container type, or when the content is
		/// not a FrameworkElement.
		/// </summary>
		private static FrameworkElement GetContent(FrameworkElement container)
		{
			if (container != null)
			{
				if (container is UserControl)
					return ((UserControl)container).Content as FrameworkElement;
				else if (container is ContentControl)
					return ((ContentControl)container).Content as FrameworkElement;
				else if (container is Popup)
					return ((Popup)container).Child as FrameworkElement;
			}

			return null;
		}

		/// <summary>
		/// Does nothing if either argument is null. A popup's ContentControl child is first taken
		/// out of the Grid it was wrapped in, since an element can have only one parent.
		/// </summary>
		private static void SetContent(FrameworkElement container, UIElement content)
		{
			if (container != null && content != null)
			{
				Panel parent;

				if (container is UserControl)
				{
					if (content is Border)
					{
						parent = ((FrameworkElement)content).Parent as Panel;
						if (parent != null)
							parent.Children.Remove(content);
					}

					((UserControl)container).Content = content;
				}
				else if (container is ContentControl)
				{
					if (content is Border)
					{
						parent = ((FrameworkElement)content).Parent as Panel;
						if (parent != null)
							parent.Children.Remove(content);
					}

					((ContentControl)container).Content = content;
				}
				else if (container is Popup)
				{
					if (content is ContentControl)
					{
						var parentGrid = ((FrameworkElement)content).Parent as Grid;
						parentGrid.Children.Remove(content);
					}

					((Popup)container).Child = content;
				}
			}
		}

		#endregion

		#region Dispose
		/// <summary>
		/// Disposes every layer, moves the content back into the container, resets all shared
		/// static state, and also disposes any other prepared decorator, so the next popup starts
		/// fresh.
		/// </summary>
		private void DisposeCore()
		{
			// The layers disposed below then do not call back into RemoveLayer.
			_isDisposing = true;

			if (_container != null)
				_container.SizeChanged -= OnSizeChanged;

			// Layers are gathered first and removed afterwards, because removing from Children
			// while indexing it would skip entries.
			List<AdornerLayer> removeLayer = new List<AdornerLayer>();

			for (var i = 0; i < this.Children.Count; i++)
			{
				var adornerLayer = this.Children[i] as AdornerLayer;
				if (adornerLayer != null)
				{
					removeLayer.Add(adornerLayer);
				}
			}

            removeLayer.ForEach((layer) =>
			{
				layer.Dispose();
				this.Children.Remove(layer);
			});

			// The decorator leaves the tree; a popup's window is moved out of its root grid.
			if (_adornedElement != null && GetContent(_container) == this)
			{
				this.Children.Remove(_adornedElement);
				SetContent(_container, _adornedElement);
			}

            if (_container != null)
                _container.SizeChanged -= OnSizeChanged;

			if (_closeButton != null)
				_closeButton.Click -= OnCloseButtonClick;

			// The static is cleared before the other decorator is disposed, so its own DisposeCore
			// finds null and does not call back into this one.
			var preparedDecorator = _preparedDecorator;
			_preparedDecorator = null;
			if (preparedDecorator != null && preparedDecorator != this)
				preparedDecorator.Dispose();

			_preparedDecorator = null;
			_isDecoratorCreating = false;
			_isPreparingPopUp = false;
			_openState = null;
			_popup = null;
			_childWindow = null;
			_closeButton = null;
			_isDisposing = false;
		}

		#endregion

		#region Event

		/// <summary>
		/// Unhooks itself first, so the decorator is installed once per prepared popup, and stops
		/// if the popup already holds a decorator.
		/// </summary>
		private void OnPopupOpenStoryboardCompleted(object sender, EventArgs e)
		{
			var storyboard = sender as Storyboard;
			storyboard.Completed -= OnPopupOpenStoryboardCompleted;

			if (_popup.Child is AdornerDecorator)
				return;

			var decorator = CreateDecoratorCore(_container);
			if (decorator == null)
				return;

			var rootGrid = new Grid();

			decorator.Children.Remove(_childWindow);

			// If the window still has a Grid parent, the decorator stays installed but the title
			// bar is left unchanged.
			if (_childWindow.Parent is Grid)
				return;

			rootGrid.Children.Add(_childWindow);
			decorator.Children.Add(rootGrid);

			// The window's type is only known at run time, so its Closing event is attached by
			// name through reflection.
			_childWindow.GetType().GetEvent("Closing").AddEventHandler(_childWindow, new EventHandler<System.ComponentModel.CancelEventArgs>(OnClosing));

			FrameworkElement windowRoot = (FrameworkElement)VisualTreeHelper.GetChild(_childWindow, 0);
			// The title bar is rebuilt only when the template has both a "Chrome" element and a
			// "CloseButton" button.
			FrameworkElement chrome = windowRoot.FindName("Chrome") as FrameworkElement;
			Button closeButton = windowRoot.FindName("CloseButton") as Button;
			if (chrome != null && closeButton != null)
			{

				// The chrome stops taking clicks, and the new close button shares the container
				// Grid with it.
				chrome.IsHitTestVisible = false;

				Grid titleBarContainer = new Grid();
				Grid chromeParent = (Grid)chrome.Parent;

				chromeParent.Children.Remove(chrome);
				titleBarContainer.Children.Add(chrome);
				chromeParent.Children.Add(titleBarContainer);

				if (closeButton != null)
				{
					var chromeGrid = ((Border)chrome).Child as Grid;

					// The original button's style is reused so the new button looks the same.
					var btnStyle = closeButton.TryFindResource("ButtonStyle") as Style;

					_closeButton = new Button()
					{
						HorizontalAlignment = HorizontalAlignment.Center,
						Height = 14,
						IsTabStop = false,
						Style = btnStyle,
						VerticalAlignment = VerticalAlignment.Center,
						Width = 15
					};
					_closeButton.SetValue(Grid.ColumnProperty, 1);

					chromeGrid.Children.Remove(closeButton);
					titleBarContainer.Children.Add(_closeButton);

					_closeButton.HorizontalAlignment = HorizontalAlignment.Right;
					_closeButton.Margin = new Thickness(0, -2, 7, 0);
					_closeButton.Click += OnCloseButtonClick;
					// Tag keeps a reference to the original button, which was removed from the
					// chrome grid.
					_closeButton.Tag = closeButton;
				}

				this.OnDecoratorCreated();
			}
		}

		/// <summary>
		/// The window goes back to being the popup's child before DisposeCore runs, so GetContent
		/// no longer returns this decorator and DisposeCore skips its own restore step.
		/// </summary>
		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (_childWindow != null)
			{
				_childWindow.GetType().GetEvent("Closing").RemoveEventHandler(_childWindow, new EventHandler<System.ComponentModel.CancelEventArgs>(OnClosing));
			}

			_preparedDecorator = null;
			_isPreparingPopUp = false;
			_isDecoratorCreating = false;

			SetContent(_container, _childWindow);

			_isDisposing = true;

            DisposeCore();
		}

		/// <summary>
		/// Unhooks the click handler and sets the window's DialogResult to false, found by name
		/// through reflection.
		/// </summary>
		private void OnCloseButtonClick(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;

			btn.Click -= OnCloseButtonClick;

			if (_childWindow != null)
				_childWindow.GetType().GetProperty("DialogResult").SetValue(_childWindow, false, new object[] { });
		}

		/// <summary>
		/// The decorator arranges the content to its own size, so a change in the container's size
		/// needs a new arrange pass.
		/// </summary>
		void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			InvalidateArrange();
		}

		/// <summary>
		/// Reports the content's size, so a window that sizes to its content does not collapse.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			base.MeasureOverride(constraint);
			if (_adornedElement == null)
				return new Size();

			_adornedElement.Measure(constraint);
			return _adornedElement.DesiredSize;
		}

		/// <summary>
		/// Sizes the content to the decorator's own area, since a Canvas does not stretch its
		/// children; the container's outer size would let a window that sizes to its content grow
		/// without end.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeSize)
		{
			base.ArrangeOverride(arrangeSize);
			if (_adornedElement != null)
				_adornedElement.Arrange(new Rect(arrangeSize));

			return arrangeSize;
		}

		#endregion

		public void Dispose()
		{
			DisposeCore();
		}

		/// <summary>
		/// Internal, so callers outside the assembly obtain decorators only through
		/// CreateDecorator.
		/// </summary>
		internal AdornerDecorator() : base()
		{
		}
	}
}
