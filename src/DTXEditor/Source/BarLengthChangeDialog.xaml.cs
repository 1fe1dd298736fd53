/*
 * Modal dialog that asks, for a given bar number, for a bar-length multiplier and whether
 * following bars change too. It is its own DataContext, and each setter raises PropertyChanged so
 * bound controls track the properties. Enter, Escape and the buttons close it with DialogResult
 * true or false.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace DTXEditor.Source
{
	/// <summary>
	/// BarLengthChangeDialog.xaml 的交互逻辑
	/// </summary>
	public partial class BarLengthChangeDialog : Window, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler? PropertyChanged;

		private int _barNumber;
		public int BarNumber
		{
			get => _barNumber;
			set
			{
				_barNumber = value;
				// Writes the text box directly, zero-padded to three digits, so bar 7 shows as
				// "007".
				textBoxBarNumber.Text = value.ToString("D3");
				OnPropertyChanged(nameof(BarNumber));
			}
		}

		private float _multiplier = 1.0f;
		public float f倍率
		{
			get => _multiplier;
			set
			{
				// Values below 0.001, including zero and negatives, are ignored: the previous
				// multiplier stays and no notification is raised.
				if( value >= 0.001f )
				{
					_multiplier = value;
					OnPropertyChanged(nameof(f倍率));
				}
			}
		}

		private bool _applyToSubsequent = false;
		public bool b后续变更
		{
			get => _applyToSubsequent;
			set
			{
				_applyToSubsequent = value;
				OnPropertyChanged(nameof(b后续变更));
			}
		}


		public BarLengthChangeDialog(int barNumber)
		{
			InitializeComponent();
			DataContext = this;
			BarNumber = barNumber;
			f倍率 = 1.0f;
			b后续变更 = false;
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void OnKeyDown1(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				this.OKButton_Click(sender, e);
			}
			else if (e.Key == Key.Escape)
			{
				this.CancelButton_Click(sender, e);
			}
		}
		
		private void OnKeyDown2(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				this.OKButton_Click(sender, e);
			}
			else if (e.Key == Key.Escape)
			{
				this.CancelButton_Click(sender, e);
			}
		}

		protected void OnPropertyChanged(string propertyName)
			=> this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
