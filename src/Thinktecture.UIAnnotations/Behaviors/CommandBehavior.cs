/*
 * Connects an element's event, taken from the EventTrigger that holds this action, to an ICommand,
 * and keeps the element's state in step with the command's CanExecute. OnAttached reads the
 * trigger's event name; OnCommandChanged then uses reflection to add a delegate to that event,
 * pointing at the OnCompleted method of a GenericHandler built from the command and its parameter.
 * Each dependency property callback copies its value into one shared CommandedElementData. Most of
 * them then call UpdateCanExecute, which disables or hides the control, or writes a named
 * property, converted by ConvertValue and the nested BrushConverter. A Command set before
 * attaching only subscribes CanExecuteChanged until OnAttached runs it again.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Thinktecture.UIAnnotations.Behaviors
{
	/// <summary>
	/// Invoke is left empty, so the trigger firing does nothing itself; the command reaches the
	/// event only through the handler that CreateHandler adds.
	/// </summary>
	public class CommandBehavior : TriggerAction<Control>
	{
		/// <summary>
		/// Name of the event on the EventTrigger that owns this action. It stays null until
		/// OnAttached finds it, and OnCommandChanged does not wire a handler while it is empty.
		/// </summary>
		private string _eventName;
		/// <summary>
		/// Shared state for all callbacks. GetElementData creates it on first use, so it can be
		/// null when Command is cleared or the action is detached before any property change.
		/// </summary>
		private CommandedElementData _commandData;

		/// <summary>
		/// The dependency property of the Command.
		/// </summary>
		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register(
				"Command", typeof(ICommand), typeof(CommandBehavior),
				new PropertyMetadata(null, OnCommandPropertyChanged));

		/// <summary>
		/// The dependency property of the CommandParameter.
		/// </summary>
		public static readonly DependencyProperty CommandParameterProperty =
			DependencyProperty.Register(
				"CommandParameter", typeof(object), typeof(CommandBehavior),
				new PropertyMetadata(null, OnCommandParameterPropertyChanged));

		/// <summary>
		/// The dependency property of the PropertyName.
		/// </summary>
		public static readonly DependencyProperty PropertyNameProperty =
			DependencyProperty.Register(
				"PropertyName", typeof(string), typeof(CommandBehavior),
				new PropertyMetadata(string.Empty, OnPropertyNamePropertyChanged));

		/// <summary>
		/// The dependency property of the CanExecutePropertyValue.
		/// </summary>
		public static readonly DependencyProperty CanExecutePropertyValueProperty =
			DependencyProperty.Register(
				"CanExecutePropertyValue", typeof(object), typeof(CommandBehavior),
				new PropertyMetadata(null, OnCanExecutePropertyValuePropertyChanged));

		/// <summary>
		/// The dependency property of the CanNotExecutePropertyValue.
		/// </summary>
		public static readonly DependencyProperty CanNotExecutePropertyValueProperty =
			DependencyProperty.Register(
				"CanNotExecutePropertyValue", typeof(object), typeof(CommandBehavior),
				new PropertyMetadata(null, OnCanNotExecutePropertyValuePropertyChanged));

		/// <summary>
		/// The dependency property of the Converter.
		/// </summary>
		public static readonly DependencyProperty ConverterProperty =
			DependencyProperty.Register(
				"Converter", typeof(IValueConverter), typeof(CommandBehavior),
				new PropertyMetadata(null, OnConverterPropertyChanged));

		/// <summary>
		/// The dependency property of the ConverterParameter.
		/// </summary>
		public static readonly DependencyProperty ConverterParameterProperty =
			DependencyProperty.Register(
				"ConverterParameter", typeof(object), typeof(CommandBehavior),
				new PropertyMetadata(null, OnConverterParameterPropertyChanged));

		/// <summary>
		/// The dependency property of the CommandAction.
		/// </summary>
		public static readonly DependencyProperty CommandActionProperty =
			DependencyProperty.Register(
				"CommandAction", typeof(CommandAction), typeof(CommandBehavior),
				new PropertyMetadata(CommandAction.Disable, OnCommandActionPropertyChanged));
		/// <summary>
		/// Called after the action is attached to an AssociatedObject.
		/// </summary>
		protected override void OnAttached()
		{
			// Runs first so AssociatedObject is set before its triggers are read.
			base.OnAttached();

			//get the event trigger for this behavior because this will be the event that we
			//have to attach the command to

			foreach (System.Windows.Interactivity.TriggerBase trigger in Interaction.GetTriggers(AssociatedObject))
			{
				// Casts the owning trigger to EventTrigger, so this action under another trigger
				// type throws InvalidCastException. If the action appears under several triggers,
				// the last match wins.
				foreach (System.Windows.Interactivity.TriggerAction action in trigger.Actions)
				{
					//check if the action of the trigger is this behavior
					if (action.Equals(this))
						_eventName = ((System.Windows.Interactivity.EventTrigger)trigger).EventName;
				}
			}

			// A Command set before the event name was known is wired now.
			if (Command != null)
				OnCommandChanged(this, new DependencyPropertyChangedEventArgs(CommandProperty, Command, Command));
		}

		/// <summary>
		/// Called when the action is being detached from its AssociatedObject, but before it has actually occurred.
		/// </summary>
		protected override void OnDetaching()
		{
			// Runs while AssociatedObject is still set, so the handler can be taken off the
			// element. OnAttached subscribes the command again.
			if (Command != null) Command.CanExecuteChanged -= OnCanExecuteChanged;
			// RemoveHandler accepts a null _commandData and does nothing in that case.
			RemoveHandler(AssociatedObject, _commandData);
			base.OnDetaching();
		}

		/// <summary>
		/// Returns quietly while the element, event name or command is missing, so property
		/// callbacks can call it at any time. Any earlier handler is removed before the new one is
		/// added, so the event keeps at most one handler from this action.
		/// </summary>
		private void CreateHandler(UIElement element, CommandedElementData elementData)
		{
			if (element == null || string.IsNullOrEmpty(elementData.EventName) || elementData.Command == null) return;

			//remove current handler
			if (elementData.Handler != null) RemoveHandler(element, elementData);

			//create the delegate for the given command
			EventInfo eventInfo = element.GetType().GetEvent(elementData.EventName);
			// An unknown event name throws here, out of OnAttached or the property callback that
			// called this.
			if (eventInfo == null)
				throw new InvalidOperationException(string.Format(
					"The element \"{0}\" dosn't contain an event with the name \"{1}\"!",
					element.GetType().Name,
					elementData.EventName));

			//find the event handler type so that we know which arguments are needed
			Type eventHandlerType = eventInfo.EventHandlerType;
			// Uses the delegate's Invoke signature and takes its second parameter as the
			// event-args type. For example, Click's RoutedEventHandler yields
			// GenericHandler<RoutedEventArgs>.
			MethodInfo invokeMethodInfo = eventHandlerType.GetMethod("Invoke");
			ParameterInfo[] parameters = invokeMethodInfo.GetParameters();
			Type eventArgsType = parameters[1].ParameterType;

			//create an instance of the generic handler with the correct event args type
			Type handlerType = typeof(GenericHandler<>).MakeGenericType(new Type[] { eventArgsType });
			// Command and parameter are handed over when the handler is created. This is why a new
			// parameter, in OnCommandParameterChanged, leads to a new handler.
			object handlerInstance = Activator.CreateInstance(handlerType, new object[] { elementData.Command, elementData.CommandParameter });
			MethodInfo handlingMethodInfo = handlerInstance.GetType().GetMethod("OnCompleted");

			//create the delegate which will represent the handler
			Delegate handlerDelegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, handlerInstance, handlingMethodInfo);

			//add the wrapper method as the event handler of the event on the element
			eventInfo.AddEventHandler(element, handlerDelegate);

			// Only a weak reference is kept. RemoveHandler skips removal once the target is no
			// longer alive.
			elementData.Handler = new WeakReference(handlerDelegate);
		}

		private void RemoveHandler(UIElement element, CommandedElementData elementData)
		{
			// Removal needs a live handler and a known event name. The event was already found by
			// name when the handler was created.
			if (element != null && elementData != null && !string.IsNullOrEmpty(elementData.EventName) &&
				elementData.Handler != null && elementData.Handler.IsAlive)
			{
				EventInfo eventInfo = element.GetType().GetEvent(elementData.EventName);
				eventInfo.RemoveEventHandler(element, (Delegate)elementData.Handler.Target);
			}
		}

		/// <summary>
		/// Ensures _commandData exists and copies in the event name once OnAttached has found it.
		/// An empty name never clears the stored one.
		/// </summary>
		private void GetElementData()
		{
			if (_commandData == null) _commandData = new CommandedElementData();
			if (string.IsNullOrEmpty(_eventName)) return;
			_commandData.EventName = _eventName;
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

		#region Command

		public ICommand Command
		{
			get
			{
				return (ICommand)GetValue(CommandProperty);
			}
			set
			{
				SetValue(CommandProperty, value);
			}
		}

		private static void OnCommandPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			(sender as CommandBehavior).OnCommandChanged(sender, e);
		}

		/// <summary>
		/// OnAttached also calls this with the same command as old and new value. The removal at
		/// the top then undoes the early subscription, so CanExecuteChanged stays subscribed once.
		/// </summary>
		private void OnCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			ICommand newCommand = e.NewValue as ICommand;
			ICommand oldCommand = e.OldValue as ICommand;
			if (oldCommand != null) oldCommand.CanExecuteChanged -= OnCanExecuteChanged;
			if (newCommand == null)
			{
				// Without a command the event runs nothing.
				if (_commandData != null)
				{
					// Detaches the event, so the element no longer reaches a command.
					RemoveHandler(AssociatedObject, _commandData);
					_commandData.Command = null;
				}
				return;
			}
			newCommand.CanExecuteChanged += OnCanExecuteChanged;
			// Before OnAttached has read the event name, only CanExecuteChanged is subscribed. The
			// command is not stored and no handler is created; OnAttached does both.
			if (string.IsNullOrEmpty(_eventName)) return;

			// The control's state is brought up to date before the event is wired.
			GetElementData();
			_commandData.Command = newCommand;
			UpdateCanExecute();
			CreateHandler(AssociatedObject, _commandData);
		}

		/// <summary>
		/// Any CanExecuteChanged raised while UpdateCanExecute is already running, for example by a
		/// command reacting to IsEnabled, is ignored instead of re-entering.
		/// </summary>
		private void OnCanExecuteChanged(object sender, EventArgs e)
		{
			if (_isUpdating) return;

			_isUpdating = true;
			UpdateCanExecute();
			_isUpdating = false;
		}
		#endregion //Command

		#region CommandParameter

		public object CommandParameter
		{
			get
			{
				return GetValue(CommandParameterProperty);
			}
			set
			{
				SetValue(CommandParameterProperty, value);
			}
		}

		private static void OnCommandParameterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as CommandBehavior).OnCommandParameterChanged(d, e);
		}

		/// <summary>
		/// CanExecute is asked with the parameter, so the state is evaluated again. The handler is
		/// rebuilt because it holds the old parameter.
		/// </summary>
		private void OnCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GetElementData();
			_commandData.CommandParameter = e.NewValue;
			UpdateCanExecute();
			CreateHandler(AssociatedObject, _commandData);
		}
		#endregion //CommandParameter

		#region PropertyName

		public string PropertyName
		{
			get
			{
				return (string)GetValue(PropertyNameProperty);
			}
			set
			{
				SetValue(PropertyNameProperty, value);
			}
		}

		private static void OnPropertyNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as CommandBehavior).OnPropertyNameChanged(d, e);
		}

		/// <summary>
		/// Does not call UpdateCanExecute. The named property is first written at the next update,
		/// for example on the next CanExecuteChanged.
		/// </summary>
		private void OnPropertyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GetElementData();
			_commandData.PropertyName = e.NewValue as string;
			if (_commandData.Handler == null)
				CreateHandler(AssociatedObject, _commandData);
		}
		#endregion //PropertyName

		#region CanExecutePropertyValue

		public object CanExecutePropertyValue
		{
			get
			{
				return GetValue(CanExecutePropertyValueProperty);
			}
			set
			{
				SetValue(CanExecutePropertyValueProperty, value);
			}
		}

		private static void OnCanExecutePropertyValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as CommandBehavior).OnCanExecutePropertyValueChanged(d, e);
		}

		/// <summary>
		/// Like the other value callbacks that follow, this stores the value and calls
		/// UpdateCanExecute. That method does nothing until a command is stored.
		/// </summary>
		private void OnCanExecutePropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GetElementData();
			_commandData.CanExecutePropertyValue = e.NewValue;
			UpdateCanExecute();
		}
		#endregion //CanExecutePropertyValue

		#region CanNotExecutePropertyValue

		public object CanNotExecutePropertyValue
		{
			get
			{
				return GetValue(CanNotExecutePropertyValueProperty);
			}
			set
			{
				SetValue(CanNotExecutePropertyValueProperty, value);
			}
		}

		private static void OnCanNotExecutePropertyValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as CommandBehavior).OnCanNotExecutePropertyValueChanged(d, e);
		}

		private void OnCanNotExecutePropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GetElementData();
			_commandData.CanNotExecutePropertyValue = e.NewValue;
			UpdateCanExecute();
		}
		#endregion //CanNotExecutePropertyValue

		#region Converter

		public IValueConverter Converter
		{
			get
			{
				return (IValueConverter)GetValue(ConverterProperty);
			}
			set
			{
				SetValue(ConverterProperty, value);
			}
		}

		private static void OnConverterPropertyChanged(DependencyObject d,
													   DependencyPropertyChangedEventArgs e)
		{
			(d as CommandBehavior).OnConverterChanged(d, e);
		}

		private void OnConverterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GetElementData();
			_commandData.Converter = (IValueConverter)e.NewValue;
			UpdateCanExecute();
		}
		#endregion //Converter

		#region ConverterParameter

		public object ConverterParameter
		{
			get
			{
				return GetValue(ConverterParameterProperty);
			}
			set
			{
				SetValue(ConverterParameterProperty, value);
			}
		}

		private static void OnConverterParameterPropertyChanged(DependencyObject d,
		                                                        DependencyPropertyChangedEventArgs e)
		{
			(d as CommandBehavior).OnConverterParameterChanged(d, e);
		}

		private void OnConverterParameterChanged(DependencyObject d,
		                                         DependencyPropertyChangedEventArgs e)
		{
			GetElementData();
			_commandData.ConverterParameter = e.NewValue;
			UpdateCanExecute();
		}
		#endregion //ConverterParameter

		#region CommandAction

		public CommandAction CommandAction
		{
			get
			{
				return (CommandAction)GetValue(CommandActionProperty);
			}
			set
			{
				SetValue(CommandActionProperty, value);
			}
		}

		private static void OnCommandActionPropertyChanged(DependencyObject d,
														   DependencyPropertyChangedEventArgs e)
		{
			(d as CommandBehavior).OnCommandActionChanged(d, e);
		}

		private void OnCommandActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GetElementData();
			_commandData.CommandAction = (CommandAction)e.NewValue;
			UpdateCanExecute();
		}
		#endregion //CommandAction

		/// <summary>
		/// Sets the control's state from CanExecute. Disable sets IsEnabled; Hide switches between
		/// Visible and Collapsed; any other CommandAction leaves both as they are. After that, an
		/// optional named property is written.
		/// </summary>
		private void UpdateCanExecute()
		{
			Control target = this.AssociatedObject;
			CommandedElementData elementData = _commandData;

			if (elementData == null || elementData.Command == null) return;

			bool canExecute = elementData.Command != null && elementData.Command.CanExecute(elementData.CommandParameter);
			if (elementData.CommandAction == CommandAction.Disable && target != null)
				target.IsEnabled = canExecute;
			else if (elementData.CommandAction == CommandAction.Hide && target != null)
				target.Visibility = canExecute ? Visibility.Visible : Visibility.Collapsed;

			// The PropertyName part runs after the Disable or Hide step, so both can apply
			// together.
			if (string.IsNullOrEmpty(elementData.PropertyName) || target == null) return;

			PropertyInfo propertyInfo = target.GetType().GetProperty(elementData.PropertyName);
			if (propertyInfo != null)
			{
				try
				{
					// A bool property with neither value set takes canExecute directly. For
					// example, PropertyName "Focusable" becomes true or false.
					if (propertyInfo.PropertyType.Equals(typeof(bool)) &&
						elementData.CanExecutePropertyValue == null &&
						elementData.CanNotExecutePropertyValue == null)
					{
						//explicit handling of bool values
						propertyInfo.SetValue(target, canExecute, new object[] { });
					}
					else
					{
						// Otherwise the value for the current state is converted to the property's
						// type. For example, Background with "Red" or "Gray" goes through
						// ConvertValue.
						object newValue;
						if (canExecute)
							newValue = ConvertValue(elementData.CanExecutePropertyValue, propertyInfo.PropertyType,
							                   elementData.Converter, elementData.ConverterParameter);
						else
							newValue = ConvertValue(elementData.CanNotExecutePropertyValue, propertyInfo.PropertyType,
							                   elementData.Converter, elementData.ConverterParameter);
						// Any failure from the lookup or the setter is swallowed by the catch
						// below, leaving the property as it was.
						propertyInfo.SetValue(target, newValue, new object[] { });
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Tries in this order: the value is already the target type; the supplied converter; the
		/// TypeConverter named on the target type; the nested BrushConverter for Brush types;
		/// Nullable handling; Convert.ChangeType. Any exception, including one from a null value at
		/// GetType, gives null.
		/// </summary>
		private object ConvertValue(object propertyValue, Type targetType,
		                            IValueConverter converter, object converterParameter)
		{
			try
			{
				if (propertyValue.GetType().Equals(targetType)) return propertyValue;
				// When a converter is set, its result is returned without checking the type or
				// trying the later steps.
				if (converter != null)
					return converter.Convert(propertyValue, targetType, converterParameter, Thread.CurrentThread.CurrentCulture);
				
				object[] converters = targetType.GetCustomAttributes(typeof(TypeConverterAttribute), true);
				if (converters != null && converters.Length > 0)
				{
					TypeConverterAttribute attribute = converters[0] as TypeConverterAttribute;
					// If the converter type cannot be resolved or its ConvertFrom fails, the
					// remaining steps still run.
					Type converterType = Type.GetType(attribute.ConverterTypeName);
					if (converterType != null)
					{
						TypeConverter typeConverter = Activator.CreateInstance(converterType) as TypeConverter;
						if (typeConverter != null)
						{
							try
							{
								return typeConverter.ConvertFrom(propertyValue);
							}
							catch
							{
							}
						}
					}
				}

				// Inside this class, BrushConverter means the nested class below, not the one in
				// System.Windows.Media.
				if (typeof(Brush).IsAssignableFrom(targetType))
					return new BrushConverter().Convert(propertyValue, targetType, null, Thread.CurrentThread.CurrentCulture);

				// Converts to the underlying type and wraps it. For example, "5" to int? becomes
				// ChangeType to int 5, and the boxed result is 5.
				if (targetType.IsGenericType && targetType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
				{
					Type baseDefinition = targetType.GetGenericTypeDefinition();
					Type argumentType = targetType.GetGenericArguments()[0];
					Type constructed = baseDefinition.MakeGenericType(argumentType);
					object baseResult = null;
					if (propertyValue != null)
					{
						baseResult = Convert.ChangeType(propertyValue, argumentType, Thread.CurrentThread.CurrentCulture);
						return Activator.CreateInstance(constructed, new object[]{baseResult});
					}
					return baseResult;
				}
				// Uses the current culture, so "1.5" to double depends on the culture's decimal
				// separator.
				return Convert.ChangeType(propertyValue, targetType, Thread.CurrentThread.CurrentCulture);
			}
			catch
			{
				return null;
			}
		}

		#region private classes

		/// <summary>
		/// One instance per behavior, holding the values copied from the dependency properties plus
		/// the weak handler reference.
		/// </summary>
		private class CommandedElementData : IDisposable
		{
			#region public Properties

			public string EventName { get; set; }

			public ICommand Command { get; set; }

			public object CommandParameter { get; set; }

			public CommandAction CommandAction { get; set; }

			public string PropertyName { get; set; }

			public object CanExecutePropertyValue { get; set; }

			public object CanNotExecutePropertyValue { get; set; }

			public IValueConverter Converter { get; set; }

			public object ConverterParameter { get; set; }

			public WeakReference Handler { get; set; }

			#endregion //public Properties

			#region IDisposable Members

			/// <summary>
			/// Clears the reference-typed settings and the handler, but leaves EventName,
			/// PropertyName and CommandAction unchanged.
			/// </summary>
			public void Dispose()
			{
				Command = null;
				CommandParameter = null;
				CanExecutePropertyValue = null;
				CanNotExecutePropertyValue = null;
				Converter = null;
				ConverterParameter = null;
				Handler = null;
			}
			#endregion //IDisposable Members
		}
		#endregion
		/// <summary>
		/// Re-entry flag for OnCanExecuteChanged; set only around the UpdateCanExecute call there.
		/// </summary>
		private bool _isUpdating = false;

		/// <summary>
		/// Turns a string into a SolidColorBrush: "#..." is parsed as hex, and any other string is
		/// looked up as a static property of Colors, such as "Red". Non-strings, unknown names and
		/// bad hex come back unchanged.
		/// </summary>
		public class BrushConverter : IValueConverter
		{
			/// <summary>
			/// Converts the specified value.
			/// </summary>
			/// <param name="value">The value.</param>
			/// <param name="targetType">Type of the target.</param>
			/// <param name="parameter">The parameter.</param>
			/// <param name="culture">The culture.</param>
			/// <returns>A brush for a color string, otherwise the value itself.</returns>
			public object Convert(object value,
								  Type targetType,
								  object parameter,
								  System.Globalization.CultureInfo culture)
			{
				// Null passes through unchanged.
				if (value == null) return value;
				string stringValue = value as string;
				if (stringValue != null)
				{
					try
					{
						if (stringValue.StartsWith("#"))
						{
							return new SolidColorBrush(ParseHexColor(value.ToString()));
						}
						// GetProperty matches case-sensitively, so "red" is not found and the
						// string is returned as is.
						PropertyInfo property = typeof(Colors).GetProperty(stringValue);
						if (property != null)
						{
							object color = property.GetValue(null, BindingFlags.Static | BindingFlags.Public, null, new object[] { }, Thread.CurrentThread.CurrentCulture);
							if (color != null)
							{
								return new SolidColorBrush((Color)color);
							}
						}
					}
					catch
					{
					}
				}
				// Reached for non-strings and for strings that neither parse as hex nor name a
				// color; exceptions above also end here.
				return value;
			}

			/// <summary>
			/// Converts the specified value.
			/// </summary>
			/// <param name="value">The value.</param>
			/// <param name="targetType">Type of the target.</param>
			/// <param name="parameter">The parameter.</param>
			/// <param name="culture">The culture.</param>
			/// <returns>The converted value.</returns>
			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// Only a Brush asked for as string is turned back, using the brush's ToString. Any
				// other value or target type is returned unchanged.
				if (value is Brush)
				{
					Brush brush = (Brush)value;
					if (targetType == typeof(string))
					{
						return brush.ToString();
					}
				}
				return value;
			}

			#region private methods

			/// <summary>
			/// Picks the layout by length: 9 or more characters read #AARRGGBB, 6 to 7 read
			/// #RRGGBB, 5 reads #ARGB, and shorter strings read #RGB. One-digit channels are
			/// doubled, so "#F0A" gives r = 15 + 15*16 = 255, g = 0, b = 10 + 10*16 = 170, and
			/// alpha 255.
			/// </summary>
			private static Color ParseHexColor(string trimmedColor)
			{
				int a, r, g, b;
				a = 255;
				if (trimmedColor.Length > 7)
				{
					a = ParseHexChar(trimmedColor[1]) * 16 + ParseHexChar(trimmedColor[2]);
					r = ParseHexChar(trimmedColor[3]) * 16 + ParseHexChar(trimmedColor[4]);
					g = ParseHexChar(trimmedColor[5]) * 16 + ParseHexChar(trimmedColor[6]);
					b = ParseHexChar(trimmedColor[7]) * 16 + ParseHexChar(trimmedColor[8]);
				}
				else if (trimmedColor.Length > 5)
				{
					r = ParseHexChar(trimmedColor[1]) * 16 + ParseHexChar(trimmedColor[2]);
					g = ParseHexChar(trimmedColor[3]) * 16 + ParseHexChar(trimmedColor[4]);
					b = ParseHexChar(trimmedColor[5]) * 16 + ParseHexChar(trimmedColor[6]);
				}
				else if (trimmedColor.Length > 4)
				{
					a = ParseHexChar(trimmedColor[1]);
					a += a * 16;
					r = ParseHexChar(trimmedColor[2]);
					r += r * 16;
					g = ParseHexChar(trimmedColor[3]);
					g += g * 16;
					b = ParseHexChar(trimmedColor[4]);
					b += b * 16;
				}
				else
				{
					r = ParseHexChar(trimmedColor[1]);
					r += r * 16;
					g = ParseHexChar(trimmedColor[2]);
					g += g * 16;
					b = ParseHexChar(trimmedColor[3]);
					b += b * 16;
				}


				return Color.FromArgb((byte)a, (byte)r, (byte)g, (byte)b);
			}

			/// <summary>
			/// Accepts 0-9, a-f and A-F. Any other character throws FormatException, which Convert
			/// catches, so the original string is returned.
			/// </summary>
			static int ParseHexChar(char c)
			{
				if (c >= '0' && c <= '9')
				{
					return c - '0';
				}
				else if (c >= 'a' && c <= 'f')
				{
					return c - 'a' + 10;
				}
				else if (c >= 'A' && c <= 'F')
				{
					return c - 'A' + 10;

				}
				else
				{
					throw new System.FormatException("Illegal Token");
				}
			}
			#endregion
		}	
	}
}
