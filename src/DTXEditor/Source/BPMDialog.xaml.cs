/*
 * Modal dialog that collects a BPM, a bar length, a base beat and whether later bars change too.
 * The constructor fills the controls from the caller's values. OK or Enter closes with
 * DialogResult true only if the BPM text parses, and the caller then reads the parsed, normalized
 * values from the getter properties.
 */
using System.Linq;
using System.Windows;

namespace DTXEditor.Source
{
    /// <summary>
    /// BPMDialog.xaml の相互作用ロジック
    /// </summary>
	public partial class CBPMInputDialog : Window
	{
		public decimal BPM値
        {
			get 
			{
				// Out-of-range input is clamped, not rejected: "2000" yields 1000, "0" yields 0.1,
				// and unparsable text yields 0.1.
				if( decimal.TryParse( this.textBoxBPM.Text, out decimal result ) )
					return decimal.Max( decimal.Min( result, 1000m ), 0.1m );
				else
					return 0.1m;
            }
        }
		public bool 是否变更后续小节
		{
			get => this.checkBox后续小节.IsChecked ?? false;
		}

		public float 分音符数
		{
			get
			{
				// Read as a number, so a fraction such as "3.5" that the constructor shows for a bar
				// length of 0.875 is kept. Falls back to 4 when the text is not a number.
				return float.TryParse( this.comboBox分音符.Text, out float result) ? result : 4;
			}
		}

		public int 基础节拍
		{
			get
			{
				// Maps the shown note denominator to the internal beat multiplier, the inverse of
				// 基础节拍由小到大的顺序_转为分数: "4" gives 8 and "16" gives 2. Any other text falls back to 8.
				if( int.TryParse( this.comboBox基础节拍.Text, out int result) )
				{
					if (result == 2) return 16;
					if (result == 4) return 8;
					if (result == 8) return 4;
					if (result == 16) return 2;
					if (result == 32) return 1;
				}
				return 8; // 默认值
			}
		}

		private string 基础节拍由小到大的顺序_转为分数( int 乘以4的乘数 )
		{
			// Unknown multipliers are shown as "4", which the 基础节拍 getter reads back as 8, so the
			// round trip stays consistent.
			int n = 4;
			if( 乘以4的乘数 == 32 ) n = 1;
			else if( 乘以4的乘数 == 16 ) n = 2;
			else if (乘以4的乘数 == 8) n = 4;
			else if (乘以4的乘数 == 4) n = 8;
			else if (乘以4的乘数 == 2) n = 16;
			else if (乘以4的乘数 == 1) n = 32;
			return n.ToString();
		}

		public CBPMInputDialog( decimal 初始BPM, decimal 最小BPM, decimal 最大BPM, string 提示信息, float 小节长度, int 初始基础节拍)
        {
			InitializeComponent();

			this.textBoxBPM.Text = 初始BPM.ToString( "0.00" );

			this.comboBox分音符.Text = (小节长度 * 4).ToString();
			this.comboBox基础节拍.Text = 基础节拍由小到大的顺序_转为分数( 初始基础节拍 );
		}

		private void OnKeyDown1(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if( e.Key == System.Windows.Input.Key.Enter )
            {
				this.OK_Button_Click( sender, e );
            }
			else if( e.Key == System.Windows.Input.Key.Escape )
            {
				this.Cancel_Button_Click( sender, e );
            }
		}

		private void OK_Button_Click( object sender, RoutedEventArgs e )
		{
			if( false == decimal.TryParse( this.textBoxBPM.Text, out decimal result ) )
			{
				MessageBox.Show( "无效的BPM值", "输入错误", MessageBoxButton.OK, MessageBoxImage.Error );
				return;
            }

			this.DialogResult = true;
			this.Close();
		}

		private void Cancel_Button_Click( object sender, RoutedEventArgs e )
		{
			this.DialogResult = false;
			this.Close();
		}
	}
}
