/*
 * Shows a templated menu over a control at the point of a right-click and runs undo, redo, cut,
 * copy, paste and delete against a text box found in that control. A right-click opens the menu
 * and moves focus to the adorner. Focus returning to the element, the adorner losing focus,
 * Escape, or an executed command closes it again. The text box is looked up once, on the first
 * layout pass, and its Tag carries an UndoContainer holding a single level of undo and redo text,
 * filled by key presses and by the commands.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Thinktecture.UIAnnotations {
	[TemplatePart(Name="PART_Menu", Type=typeof(Menu))]
	public class EditContextMenuAdorner : Adorner {
		public static readonly DependencyProperty MenuMarginProperty =
			DependencyProperty.Register("MenuMargin", typeof(Thickness), typeof(EditContextMenuAdorner), new PropertyMetadata(default(Thickness)));
		public static readonly DependencyProperty UndoCommandProperty =
			DependencyProperty.Register("UndoCommand", typeof(DelegateCommand), typeof(EditContextMenuAdorner), new PropertyMetadata(null));
		public static readonly DependencyProperty RedoCommandProperty =
			DependencyProperty.Register("RedoCommand", typeof(DelegateCommand), typeof(EditContextMenuAdorner), new PropertyMetadata(null));
		public static readonly DependencyProperty CutCommandProperty =
			DependencyProperty.Register("CutCommand", typeof(DelegateCommand), typeof(EditContextMenuAdorner), new PropertyMetadata(null));
		public static readonly DependencyProperty CopyCommandProperty =
			DependencyProperty.Register("CopyCommand", typeof(DelegateCommand), typeof(EditContextMenuAdorner), new PropertyMetadata(null));
		public static readonly DependencyProperty PasteCommandProperty =
			DependencyProperty.Register("PasteCommand", typeof(DelegateCommand), typeof(EditContextMenuAdorner), new PropertyMetadata(null));
		public static readonly DependencyProperty DeleteCommandProperty =
			DependencyProperty.Register("DeleteCommand", typeof(DelegateCommand), typeof(EditContextMenuAdorner), new PropertyMetadata(null));

		private System.Windows.Controls.TextBox _textBox;
		private Menu _menu;
		private bool _hasTextBox = false;
		/// <summary>
		/// Set while undo or redo rewrites the text, so the key handler does not overwrite the
		/// stored texts.
		/// </summary>
		private bool _performingUndo = false;
		private bool _isOpen = false;
		/// <summary>
		/// True from the right-click until the adorner takes focus. It swallows the element's next
		/// LostFocus so that opening does not immediately close the menu.
		/// </summary>
		private bool _opening = false;

		public EditContextMenuAdorner(UIElement adornedElement)
			: base(adornedElement) {
			// The template is looked up by this type. It must supply PART_Menu for a menu to
			// appear; without it, only the adorner's visibility changes.
			this.DefaultStyleKey = typeof(EditContextMenuAdorner);
			this.AdornerPlacement = AdornerPlacement.VerticalInnerHorizontalInner;
			this.HorizontalAdornerAlignment = AdornerHorizontalAlignment.Left;
			this.VerticalAdornerAlignment = AdornerVerticalAlignment.Top;

			// Hidden until the first right-click.
			this.Visibility = Visibility.Collapsed;

			this.LayoutUpdated += OnAdornerLayoutUpdated;
			this.LostFocus += OnLostFocus;

			this.AdornedElement.GotFocus += OnElementGotFocus;
			this.AdornedElement.LostFocus += OnElementLostFocus;
			// The preview event, as a WPF text box marks the mouse-down handled before it bubbles.
			this.AdornedElement.PreviewMouseRightButtonDown += OnElementMouseRightButtonDown;

			this.UndoCommand = new DelegateCommand(CanExecuteUndoCommand, ExecuteUndoCommand);
			this.RedoCommand = new DelegateCommand(CanExecuteRedoCommand, ExecuteRedoCommand);
			this.CutCommand = new DelegateCommand(CanExecuteCutCommand, ExecuteCutCommand);
			this.CopyCommand = new DelegateCommand(CanExecuteCopyCommand, ExecuteCopyCommand);
			this.PasteCommand = new DelegateCommand(CanExecutePasteCommand, ExecutePasteCommand);
			this.DeleteCommand = new DelegateCommand(CanExecuteDeleteCommand, ExecuteDeleteCommand);

			// two keydown handlers for adorned elements that are not focusable
			this.KeyDown += OnKeyDown;
			this.AdornedElement.KeyDown += OnKeyDown;
		}

		/// <summary>
		/// Focus coming back to the element while the menu is open closes it.
		/// </summary>
		private void OnElementGotFocus(object sender, RoutedEventArgs e) {
			if (_isOpen) {
				this.Visibility = Visibility.Collapsed;

				if (_menu != null) _menu.IsOpen = false;

				if (this.AdornedElement is Control) {
					(this.AdornedElement as Control).Focus();
				}
				_isOpen = false;
			}
		}

		private void OnElementLostFocus(object sender, RoutedEventArgs e) {
			if (_opening) {
				_opening = false;
				return;
			}
			if (_isOpen) {
				this.Visibility = Visibility.Collapsed;

				if (_menu != null) _menu.IsOpen = false;
				_isOpen = false;
			}
		}

		private void OnLostFocus(object sender, RoutedEventArgs e) {
			this.Visibility = Visibility.Collapsed;

			if (_menu != null) _menu.IsOpen = false;
			_isOpen = false;
		}

		private void OnElementMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
			_opening = true;
			// Marking the event handled keeps the element from acting on the right-click; the text
			// box's own menu is switched off where the text box is found.
			e.Handled = true;
			_isOpen = true;
			var p = e.GetPosition(this.AdornedElement);
			// Places the menu's corner one pixel up and left of the pointer: a click at (50, 20)
			// in the element gives a margin of (49, 19, 0, 0).
			this.MenuMargin = new Thickness(p.X - 1, p.Y - 1, 0, 0);
			SetVisibility(true);
			// Taking focus here makes the element lose it, and OnElementLostFocus skips that event
			// because _opening is set.
			this.Focus();
		}

		private void OnAdornerLayoutUpdated(object sender, EventArgs e) {
			// While opening, focus is requested again on every layout pass until the adorner has
			// it; by then the element's LostFocus, if the element had the focus, was swallowed.
			if (_opening && this.Focus()) _opening = false;
			if (!_hasTextBox && this.AdornedElement is FrameworkElement) {
				// The flag is set before the lookup, so an element without a text box is searched
				// only once. The text box's own menu is therefore switched off only if the
				// template had already supplied _menu on that pass.
				_hasTextBox = true;
				_textBox = GetTextBox(this.AdornedElement as FrameworkElement);
				if (_textBox != null) {
					_textBox.KeyDown += OnTextBoxKeyDown;
					// An UndoContainer already in the Tag is kept, so its stored texts survive;
					// any other Tag value is replaced.
					if (!(_textBox.Tag is UndoContainer))
						_textBox.Tag = new UndoContainer();
					// Handling the right-click does not stop WPF's own text box menu, which a local
					// null ContextMenu does.
					if (_menu != null)
						_textBox.ContextMenu = null;
				}
			}
		}

		/// <summary>
		/// KeyDown arrives before the key changes the text, so the text as it was is saved as the
		/// undo state and redo is cleared. Only one level is kept: after typing "a" and then "b"
		/// into an empty box, undo restores "a".
		/// </summary>
		private void OnTextBoxKeyDown(object sender, KeyEventArgs e) {
			if (!_performingUndo && _textBox.Tag is UndoContainer) {
				((UndoContainer)_textBox.Tag).RedoText = null;
				((UndoContainer)_textBox.Tag).UndoText = _textBox.Text;
			}
		}

		private void OnKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Escape) {
				this.SetVisibility(false);
			}
		}

		/// <summary>
		/// Hiding also gives focus back to the element when it is a Control and marks the menu
		/// closed; showing leaves _isOpen to the caller.
		/// </summary>
		protected virtual void SetVisibility(bool visible) {
			if (visible) {
				this.Visibility = System.Windows.Visibility.Visible;
				if (_menu != null) _menu.IsOpen = true;
				return;
			}
			this.Visibility = System.Windows.Visibility.Collapsed;
			if (_menu != null) _menu.IsOpen = false;
			if (this.AdornedElement is Control) {
				(this.AdornedElement as Control).Focus();
			}
			_isOpen = false;
		}

		/// <summary>
		/// DatePicker is matched by type name alone. Its watermark content is cleared, and its
		/// inner PART_TextBox is returned, or null if that part is not found.
		/// </summary>
		private System.Windows.Controls.TextBox GetTextBox(object element) {
			if (element is System.Windows.Controls.TextBox) {
				return element as System.Windows.Controls.TextBox;
			} else if (element.GetType().Name == "DatePicker") {
				var control = element as Control;
				var watermark = TreeHelper.FindDescendent(control, "PART_Watermark") as ContentControl;
				if (watermark != null)
					watermark.Content = null;
				return TreeHelper.FindDescendent(control, "PART_TextBox") as System.Windows.Controls.TextBox;
			}
			// For any other element, undo, redo, cut, copy, paste and delete report that they
			// cannot execute.
			return null;
		}

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			_menu = GetTemplateChild("PART_Menu") as Menu;
		}

		/// <summary>
		/// Setting the Tag to null drops the undo history. ClearValue, rather than assigning a
		/// menu, removes the local null so the text box's usual context menu applies again.
		/// </summary>
		public override void Detach() {
			if (this.AdornedElement != null) {
				this.AdornedElement.GotFocus -= OnElementGotFocus;
				this.AdornedElement.LostFocus -= OnElementLostFocus;
				this.AdornedElement.PreviewMouseRightButtonDown -= OnElementMouseRightButtonDown;
				this.AdornedElement.KeyDown -= OnKeyDown;
			}

			if (_textBox != null) {
				_textBox.KeyDown -= OnTextBoxKeyDown;
				_textBox.Tag = null;
				if (_menu != null)
					_textBox.ClearValue(FrameworkElement.ContextMenuProperty);
			}
			_textBox = null;
			_menu = null;


			this.LostFocus -= OnLostFocus;
			this.LayoutUpdated -= OnAdornerLayoutUpdated;
			this.KeyDown -= OnKeyDown;

			this.UndoCommand = null;
			this.RedoCommand = null;
			this.CutCommand = null;
			this.CopyCommand = null;
			this.PasteCommand = null;
			this.DeleteCommand = null;

			base.Detach();
		}

		public System.Windows.Thickness MenuMargin {
			get { return (System.Windows.Thickness)GetValue(MenuMarginProperty); }
			set { SetValue(MenuMarginProperty, value); }
		}

		public DelegateCommand UndoCommand {
			get { return (DelegateCommand)GetValue(UndoCommandProperty); }
			set { SetValue(UndoCommandProperty, value); }
		}

		public DelegateCommand RedoCommand {
			get { return (DelegateCommand)GetValue(RedoCommandProperty); }
			set { SetValue(RedoCommandProperty, value); }
		}

		public DelegateCommand CutCommand {
			get { return (DelegateCommand)GetValue(CutCommandProperty); }
			set { SetValue(CutCommandProperty, value); }
		}

		public DelegateCommand CopyCommand {
			get { return (DelegateCommand)GetValue(CopyCommandProperty); }
			set { SetValue(CopyCommandProperty, value); }
		}

		public DelegateCommand PasteCommand {
			get { return (DelegateCommand)GetValue(PasteCommandProperty); }
			set { SetValue(PasteCommandProperty, value); }
		}

		public DelegateCommand DeleteCommand {
			get { return (DelegateCommand)GetValue(DeleteCommandProperty); }
			set { SetValue(DeleteCommandProperty, value); }
		}

		/// <summary>
		/// These checks guard the Execute methods, which assume the text box was found.
		/// </summary>
		private bool CanExecuteUndoCommand(object parameter) {
			return _textBox != null && _textBox.Tag is UndoContainer && ((UndoContainer)_textBox.Tag).UndoText != null;
		}

		/// <summary>
		/// Swaps one level: with undo "ab" and text "abc", redo becomes "abc", the text becomes
		/// "ab" and undo becomes null. A second undo needs another edit or a redo first.
		/// </summary>
		private void ExecuteUndoCommand(object parameter) {
			if (!(_textBox.Tag is UndoContainer) || (((UndoContainer)_textBox.Tag).UndoText == null))
				return;
			_performingUndo = true;
			((UndoContainer)_textBox.Tag).RedoText = _textBox.Text;
			_textBox.Text = ((UndoContainer)_textBox.Tag).UndoText;
			((UndoContainer)_textBox.Tag).UndoText = null;
			SetVisibility(false);
			_performingUndo = false;
		}

		private bool CanExecuteRedoCommand(object parameter) {
			return _textBox != null && _textBox.Tag is UndoContainer && ((UndoContainer)_textBox.Tag).RedoText != null;
		}

		private void ExecuteRedoCommand(object parameter) {
			if (!(_textBox.Tag is UndoContainer) || (((UndoContainer)_textBox.Tag).RedoText == null))
				return;
			_performingUndo = true;
			((UndoContainer)_textBox.Tag).UndoText = _textBox.Text;
			_textBox.Text = ((UndoContainer)_textBox.Tag).RedoText;
			((UndoContainer)_textBox.Tag).RedoText = null;
			SetVisibility(false);
			_performingUndo = false;
		}

		private bool CanExecuteCutCommand(object parameter) {
			return _textBox != null && _textBox.SelectedText.Length > 0;
		}

		/// <summary>
		/// Without an UndoContainer in the Tag, the selection is copied but not removed. The
		/// finally block closes the menu even when the clipboard call throws.
		/// </summary>
		private void ExecuteCutCommand(object parameter) {
			try {
				System.Windows.Clipboard.SetText(_textBox.SelectedText);
				if (_textBox.Tag is UndoContainer) {
					((UndoContainer)_textBox.Tag).UndoText = _textBox.Text;
					((UndoContainer)_textBox.Tag).RedoText = null;
					_textBox.SelectedText = string.Empty;
				}
			} finally {
				SetVisibility(false);
			}
		}

		private bool CanExecuteCopyCommand(object parameter) {
			return _textBox != null && _textBox.SelectedText.Length > 0;
		}

		private void ExecuteCopyCommand(object parameter) {
			try {
				System.Windows.Clipboard.SetText(_textBox.SelectedText);
			} finally {
				SetVisibility(false);
			}
		}

		private bool CanExecutePasteCommand(object parameter) {
			return _textBox != null && System.Windows.Clipboard.ContainsText();
		}

		/// <summary>
		/// Paste replaces the current selection, which is an insert at the caret when nothing is
		/// selected. It does nothing without an UndoContainer.
		/// </summary>
		private void ExecutePasteCommand(object parameter) {
			try {
				if (_textBox.Tag is UndoContainer) {
					((UndoContainer)_textBox.Tag).UndoText = _textBox.Text;
					((UndoContainer)_textBox.Tag).RedoText = null;
					_textBox.SelectedText = System.Windows.Clipboard.GetText();
				}
			} finally {
				SetVisibility(false);
			}
		}

		private bool CanExecuteDeleteCommand(object parameter) {
			return _textBox != null && _textBox.Text.Length > 0;
		}

		/// <summary>
		/// Delete empties the whole text, not only the selection, and the menu stays open when the
		/// Tag holds no UndoContainer.
		/// </summary>
		private void ExecuteDeleteCommand(object parameter) {
			if (_textBox.Tag is UndoContainer) {
				((UndoContainer)_textBox.Tag).UndoText = _textBox.Text;
				((UndoContainer)_textBox.Tag).RedoText = null;
				_textBox.Text = string.Empty;
				SetVisibility(false);
			}
		}
	}
}
