/*
 * Static helpers for the editor's text encodings: two-character hexadecimal and base-36 values and
 * three-character bar numbers, plus degree/radian conversion and number parsing with range
 * handling. Decoders return -1 and encoders return "ERR" for out-of-range input, so callers must
 * check for those values.
 */
using System;

namespace DTXEditor.Source
{
	public static class CC变换
	{
		public static readonly string 十六进制文本 = "0123456789ABCDEF";
		public static readonly string 三十六进制文本 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		/// <summary>
		/// Any character other than '0' counts as on.
		/// </summary>
		public static bool 是否开启或关闭( char 字符 )
        {
			if( 字符 == '0' ) return false;
			return true;
		}
		
		public static double 角度转弧度(double 角度) => Math.PI * 角度 / 180;
		public static double 弧度转角度(double 弧度) => 弧度 * 180 / Math.PI;
		public static float 角度转弧度(float 角度) => (float) 角度转弧度((double) 角度);
		public static float 弧度转角度(float 弧度) => (float) 弧度转角度((double) 弧度);

		public static int 限制数值在范围内(int 数值, int 最小值, int 最大值)
		{
			if (数值 < 最小值)
				return 最小值;

			else if (数值 > 最大值)
				return 最大值;

			return 数值; // 数值在范围内则直接返回原值
		}
		public static int 从字符串获取数值并限制在范围内(string 数值字符串, int 最小值, int 最大值, int 获取失败默认值)
		{
			// Unlike the strict variants below, an out-of-range number is replaced by the default
			// rather than clamped: "150" with range 0–100 gives the default.
			return int.TryParse( 数值字符串, out int 数值 ) && 数值 >= 最小值 && 数值 <= 最大值 ? 数值 : 获取失败默认值;
		}
		public static int 从字符串获取数值并严格限制在范围内(string 数值字符串, int 最小值, int 最大值, int 获取失败默认值)
		{
			// Parsed numbers are clamped to the range, so "150" with range 0–100 gives 100. Only
			// unparsable text gives the default.
			if( int.TryParse( 数值字符串, out int 数值 ) )
			{
				if( 数值 >= 最小值 && 数值 <= 最大值 )
					return 数值;

				else if( 数值 < 最小值 )
					return 最小值;

				else if( 数值 > 最大值 )
					return 最大值;
			}
			return 获取失败默认值;
		}
		public static float 从字符串获取浮点数并严格限制在范围内(string 数值字符串, float 最小值, float 最大值, float 获取失败默认值)
		{
			if( float.TryParse( 数值字符串, out float 数值 ) )
			{
				if( 数值 >= 最小值 && 数值 <= 最大值 )
					return 数值;
				
				else if( 数值 < 最小值 )
					return 最小值;
				
				else if( 数值 > 最大值 )
					return 最大值;
			}
			return 获取失败默认值;
		}

		public static int 从字符串获取数值并返回(string 数值字符串, int 获取失败默认值)
		{
			return int.TryParse( 数值字符串, out int 数值 ) ? 数值 : 获取失败默认值;
		}
		/// <summary>
		/// 将两位的十六进制文字（00～FF）转换为十进制的数值。（0～255）
		/// </summary>
		/// <param name="数值字符串">长度为2的十六进制文字字符串。</param>
		public static int 两位十六进制转整数(string 数值字符串)
		{
			// Each digit is found by its position in 十六进制文本, which holds only uppercase letters.
			// So "FF" gives 15*16+15 = 255, "ff" returns -1, and characters after the second are
			// ignored.
			if (数值字符串.Length < 2)
				return -1;

			int 十位 = 十六进制文本.IndexOf(数值字符串[0]); // 获取第一个字符的数值
			if (十位 < 0) return -1;
			if (十位 >= 16) 十位 -= 6;

			int 个位 = 十六进制文本.IndexOf(数值字符串[1]); // 获取第二个字符的数值
			if (个位 < 0) return -1;
			if (个位 >= 16) 个位 -= 6;

			return 十位 * 16  +  个位; // 合并两个数值
		}
		/// <summary>
		/// 将两位的三十六进制文字（00～ZZ）转换为十进制的数值。（0～1295）
		/// </summary>
		/// <param name="数值字符串">长度为2的三十六进制文字字符串。</param>
		public static int 两位三十六进制转整数(string 数值字符串)
		{
			if (数值字符串.Length < 2)
				return -1;

			// Same lookup in base 36: "1Z" gives 1*36+35 = 71.
			int 十位 = 三十六进制文本.IndexOf(数值字符串[0]); // 获取第一个字符的数值
			if (十位 < 0) return -1;
			if (十位 >= 36) 十位 -= 26;

			int 个位 = 三十六进制文本.IndexOf(数值字符串[1]); // 获取第二个字符的数值
			if (个位 < 0) return -1;
			if (个位 >= 36) 个位 -= 26;

			return 十位 * 36  +  个位; // 合并两个数值
		}
		/// <summary>
		/// 将小节编号的三字符文字（000～2ZZ）转换为整数（0～3599）。
		/// </summary>
		/// <param name="数值字符串">长度为3的三十六进制文字字符串。</param>
		public static int 小节编号三字符转整数(string 数值字符串)
		{
            // The first character is a base-36 digit worth hundreds, and the next two must be
            // decimal digits. So "A05" gives 10*100+0*10+5 = 1005 and "Z99" gives 3599, while a
            // letter in either of the last two places returns -1.
            if (数值字符串.Length >= 3)
            {
                int 百位 = 三十六进制文本.IndexOf(数值字符串[0]); // 获取第一个字符的数值
                if (百位 < 0) return -1;
                if (百位 >= 36) 百位 -= 26;

                int 十位 = 十六进制文本.IndexOf(数值字符串[1]); // 获取第二个字符的数值
                if (十位 < 0 || 十位 > 9) return -1;

                int 个位 = 十六进制文本.IndexOf(数值字符串[2]); // 获取第三个字符的数值
                if (个位 >= 0 && 个位 <= 9)
                    return 百位 * 100  +  十位 * 10  +  个位; // 合并三个数值
            }
            return -1;
        }

        /// <summary>
		/// 将小节编号（0～3599）的数值转换为三字符文字（000～2ZZ）。
		/// </summary>
		/// <param name="数值">小节编号（0～3599）。</param>
		public static string 小节编号转为三字符返回(int 数值)
		{
			if( 数值 < 0 || 数值 >= 3600 )
				return "ERR";

			// Inverse of 小节编号三字符转整数: 1005 splits into 10, 0 and 5 and becomes "A05". The bound of
			// 3599 keeps the hundreds index within 0–35.
			int 百位 = 数值 / 100; // 百位
			int 十位 = 数值 % 100 / 10; // 十位
			int 个位 = 数值 % 100 % 10; // 个位
			char 百位字符 = 三十六进制文本[百位]; // 获取第一个字符
			char 十位字符 = 十六进制文本[十位]; // 获取第二个字符
			char 个位字符 = 十六进制文本[个位]; // 获取第三个字符
		
			return $"{ 百位字符 }{ 十位字符 }{ 个位字符 }";
		}
		/// <summary>
		/// 将十进制的数值（0～255）转换为两位的十六进制文字（00～FF）。
		/// </summary>
		/// <param name="数值">0～255的十进制整数。</param>
		public static string 数值转为两位十六进制数(int 数值)
        {
			if( 数值 < 0 ||  数值 >= 256 )
				return "ERR";

			int 十位 = 数值 / 16;
			int 个位 = 数值 % 16;
			char 十位字符 = 十六进制文本[十位]; // 获取第一个字符
			char 个位字符 = 十六进制文本[个位]; // 获取第二个字符

			return $"{ 十位字符 }{ 个位字符 }"; // 合并两个数值
        }
		/// <summary>
		/// 将十进制的数值（0～1295）转换为两位的三十六进制文字（00～ZZ）。
		/// </summary>
		/// <param name="数值">0～1295的十进制整数。</param>
		public static string 数值转为两位三十六进制数(int 数值)
        {
			if( 数值 < 0 ||  数值 >= 36*36 )
				return "ERR";

			int 十位 = 数值 / 36;
			int 个位 = 数值 % 36;
			char 十位字符 = 三十六进制文本[十位]; // 获取第一个字符
			char 个位字符 = 三十六进制文本[个位]; // 获取第二个字符

			return $"{ 十位字符 }{ 个位字符 }"; // 合并两个数值
        }
	}
}
