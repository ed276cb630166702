/*
 * Holds an integer between MinValue and MaxValue that up and down buttons step by one, and it
 * blocks typed characters other than digits and the minus sign. A separate standard value sets the
 * baseline, and IsDirty is true whenever the current value differs from it. Each accepted change
 * raises PropertyChanged for Value and IsDirty and then a bubbling ValueChanged routed event.
 * Unchanged or out-of-range values are dropped silently.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace LX500_StatusMon
{
	/// <summary>
	/// Interaction logic for NumericUpDownControl.xaml
	/// </summary>
	public partial class NumericUpDownControl : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		// Create a custom routed event by first registering a RoutedEventID
		// This event uses the bubbling routing strategy
		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
			"ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDownControl));

		// Provide CLR accessors for the event
		public event RoutedEventHandler ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		// This method raises the ValueChanged event
		void RaiseValueChangedEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(NumericUpDownControl.ValueChangedEvent);
			RaiseEvent(newEventArgs);
		}




		public NumericUpDownControl()
		{
			InitializeComponent();
		}


		private int _currentValue;
		private int _standardValue;

		public bool IsDirty
		{
			get { return !(_currentValue == _standardValue); }
		}

		public int Value
		{
			get { return _currentValue; }
			set
			{
				if (value != _currentValue)
				{
					// Out-of-range values are ignored without an error. For example, with MaxValue
					// 100 and Value 100, another up click leaves Value at 100 and raises no event.
					if (!ValueOutOfBounds(value))
					{
						_currentValue = value;

						PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
						PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDirty"));
						RaiseValueChangedEvent();
					}
				}
			}
		}

		public bool ValueOutOfBounds(int value)
		{
			return value < MinValue || value > MaxValue;
		}

		public void SetStandardValue(int value)
		{
			if (ValueOutOfBounds(value))
				throw new ArgumentException(string.Format("Value ({0}) must be between {1} and {2}.", value, MinValue, MaxValue));

			_standardValue = value;
			// Going through the Value setter runs its bounds check and events. When the new
			// standard equals the current value, the setter raises nothing, so IsDirty is
			// announced again below.
			Value = _standardValue;

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDirty"));
		}

		public bool IsEnabled { get; set; }


		#region DependencyProperties

		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.RegisterAttached("MinValue", typeof(int), typeof(NumericUpDownControl), new UIPropertyMetadata(0));

		public int MinValue
		{
			get { return (int)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}

		public static readonly DependencyProperty MaxValueProperty =
	DependencyProperty.RegisterAttached("MaxValue", typeof(int), typeof(NumericUpDownControl), new UIPropertyMetadata(100));

		public int MaxValue
		{
			get { return (int)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}

		#endregion

		private void ButtonUp_Click(object sender, RoutedEventArgs e)
		{
			Value += 1;
		}

		private void ButtonDown_Click(object sender, RoutedEventArgs e)
		{
			Value -= 1;
		}

		private void TextBoxValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			e.Handled = IsTextNonNumeric(e.Text);
		}

		private bool IsTextNonNumeric(string text)
		{
			// Each piece of text input is tested on its own. For example, "a" is blocked, while
			// "-" is accepted at any position.
			Regex regex = new Regex("[^0-9-]+"); // Only the negative sign is allowed.
			return regex.IsMatch(text);
		}
	}
}
