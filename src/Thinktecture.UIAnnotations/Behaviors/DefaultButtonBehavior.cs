using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Thinktecture.UIAnnotations.Behaviors
{
	/// <summary>
	/// Action that makes the target button the default button: pressing Enter on the
	/// associated element clicks the button, which gets surrounded by a border.
	/// </summary>
	public class DefaultButtonBehavior : TargetedTriggerAction<FrameworkElement>
	{
		/// <summary>
		/// Called after the action is attached to an AssociatedObject.
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();

			FrameworkElement element = this.AssociatedObject as FrameworkElement;
			element.KeyUp += OnKeyUp;
			// Only a Button target gets a frame or Enter handling. Any other target makes this
			// behaviour do nothing.
			if (TargetObject != null && TargetObject is Button)
			{
				Button targetButton = TargetObject as Button;
				// The border takes over the button's margin so the pair keeps the button's place
				// in the layout.
				Border border = new Border
				{
					BorderBrush = new SolidColorBrush(Colors.Black),
					BorderThickness = new Thickness(1, 1, 1, 1.5),
					CornerRadius = new CornerRadius(3),
					Margin = targetButton.Margin
				};
				
				// correction for the added border
				targetButton.Margin = new Thickness(-1, -1, 0, 0);

				// These copies put the border in the button's grid cell. They have no effect when
				// the parent is not a Grid.
				border.SetValue(Grid.RowProperty, targetButton.GetValue(Grid.RowProperty));
				border.SetValue(Grid.RowSpanProperty, targetButton.GetValue(Grid.RowSpanProperty));
				border.SetValue(Grid.ColumnProperty, targetButton.GetValue(Grid.ColumnProperty));
				border.SetValue(Grid.ColumnSpanProperty, targetButton.GetValue(Grid.ColumnSpanProperty));
				// When the parent is not a Panel, the button is not wrapped and no frame is drawn.
				Panel parent = targetButton.Parent as Panel;
				if (parent != null)
				{
					// The button must leave the panel before it can become the border's Child,
					// because an element has only one parent. Reinserting at the same index keeps
					// its order among siblings.
					int index = parent.Children.IndexOf(targetButton);
					parent.Children.Remove(targetButton);
					parent.Children.Insert(index, border);
					border.Child = targetButton;
				}
			}
		}

		/// <summary>
		/// Called when the action is being detached from its AssociatedObject, but before it has actually occurred.
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			FrameworkElement element = this.AssociatedObject as FrameworkElement;
			element.KeyUp -= OnKeyUp;
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter && TargetObject != null && TargetObject is Button)
			{
				Button targetButton = TargetObject as Button;
				// Invoking through the automation peer raises Click as a real click would; a
				// disabled button refuses it, as it takes no click.
				ButtonAutomationPeer peer = new ButtonAutomationPeer(targetButton);
				IInvokeProvider invokeProvider =
					peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
				if (targetButton.IsEnabled)
					invokeProvider.Invoke();
			}
		}
		#region implemented abstract members of System.Windows.Interactivity.TriggerAction

		/// <summary>
		/// Provides the entry point to the action. When implementing your own Actions, this is the method you must override.
		/// </summary>
		/// <param name="parameter">
		/// This parameter is passed by the AssociatedObject. Can be null. Many Actions do not make use of this value.
		/// </param>
		protected override void Invoke(object parameter)
		{
		}

		#endregion
	}
}
