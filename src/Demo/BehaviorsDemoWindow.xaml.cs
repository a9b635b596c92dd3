using System.Windows;
using System.Windows.Controls;
using Demo.Properties;
using System.Windows.Interactivity;
using EventTrigger = System.Windows.Interactivity.EventTrigger;

using Thinktecture.UIAnnotations.Behaviors;


namespace Demo
{
	/// <summary>
	/// Interaction logic for BehaviorsDemoWindow.xaml
	/// </summary>
	public partial class BehaviorsDemoWindow : Window
	{
		public BehaviorsDemoWindow()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}


		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			AssignBehaviors();
		}


		private void AssignBehaviors()
		{
			// 1. Make the image textbox get the focus by default
			FocusBehavior focusBehavior = new FocusBehavior();
			// Focus goes to imageTextBox by default, ahead of the ID and first name boxes above
			// it.
			Interaction.GetBehaviors(imageTextBox).Add(focusBehavior);

			
			// 2. Let user input digits only into the first name textbox
			NumericInputBehavior numericBehavior = new NumericInputBehavior();

			// The digits-only rule runs as an action of a KeyDown trigger, not as an attached
			// behaviour, so it is checked on each key press in firstNameTextBox.
			EventTrigger trigger = new EventTrigger();
			trigger.EventName = "KeyDown";
			trigger.Actions.Add(numericBehavior);

			Interaction.GetTriggers(firstNameTextBox).Add(trigger);


			// 3. Display an open file dialog
			OpenFileBehavior openFileBehavior = new OpenFileBehavior();
			openFileBehavior.DialogTitle = "Open File...";
			openFileBehavior.Filter = "All Files|*.*";
			// The path picked in the dialog is written to imageTextBox; the dialog itself opens
			// from searchButton's Click.
			openFileBehavior.TargetObject = imageTextBox;  // Set the result to this element

			EventTrigger clickTrigger = new EventTrigger();
			clickTrigger.EventName = "Click";
			clickTrigger.Actions.Add(openFileBehavior);
						
			Interaction.GetTriggers(searchButton).Add(clickTrigger);

		}
	}
}
