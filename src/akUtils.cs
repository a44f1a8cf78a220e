/*
 * Shared helpers: a timestamped trace writer, an error reporter that traces a message and then
 * shows it in a message box, and code-page conversions that report failures that way and return an
 * empty array or string instead of throwing.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Windows.Forms;

namespace ak
{
	public class akUtils
	{
		public akUtils()
		{
		}
		private string m_str;
		public string str	{
			set{ m_str = value; }
			get{ return m_str; }
		}
		/// <summary>
		/// Writes str2 as a tag and str1 as the message, after the local time with its UTC offset.
		/// </summary>
		public void myDebug(int a, int b, string str1, string str2)
		{
			System.Diagnostics.Trace.WriteLine(System.DateTime.Now.ToString("[yyyy/MM/dd HH:mm:ss zzz]")+" =/"+str2+"/=>> "+str1);
		}
		public void myException(int a, int b, string str1, string str2)
		{
			myDebug(a, b, str1, str2);
			MessageBox.Show(str1, str2);
		}
		/// <summary>
		/// With 65001, which is UTF-8, the result carries no byte order mark, because GetBytes
		/// never emits one.
		/// </summary>
		public byte[] myStrEnc2(string str1, int codepage)
		{
			try {
				System.Text.Encoding enc = System.Text.Encoding.GetEncoding(codepage);
				return enc.GetBytes(str1);

			} catch (Exception ex) {
				myException(0, 0, ex.Message, "myStrEnc2");
				return new byte[0];
			}
		}
		public string myStrDec2(byte[] bytes1, int index, int bytes, int codepage)
		{
			try  {
				System.Text.Encoding enc = System.Text.Encoding.GetEncoding(codepage);
				System.Text.Encoding uni = System.Text.Encoding.GetEncoding(65001);

				// Converts the input range from the given code page to UTF-8 (code page 65001)
				// and decodes that.
				byte[] utf8Bytes = System.Text.Encoding.Convert(enc, uni, bytes1, index, bytes);
			
				char[] chars2 = new char[uni.GetCharCount(utf8Bytes, 0, utf8Bytes.Length)];
				uni.GetChars(utf8Bytes, 0, utf8Bytes.Length, chars2, 0);
			
				return new string(chars2);

			} catch (Exception ex) {
				myException(0, 0, ex.Message, "myStrDec2");
				return("");
			}
		}
	}
}
