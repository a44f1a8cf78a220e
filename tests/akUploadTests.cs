using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace ak.Tests
{
	public class akUploadTests
	{
		private List<string> m_lines = new List<string>();
		private List<bool> m_completed = new List<bool>();
		private float m_total;
		private ManualResetEvent m_done = new ManualResetEvent(false);

		/// <summary>
		/// An akUpload whose events are noted; m_done is set by the last event of a transfer.
		/// </summary>
		private akUpload myUpload(string url1)
		{
			akUpload upload1 = new akUpload();
			upload1.URL = url1;
			upload1.myListBox += (a, b, str1, str2) => { m_lines.Add(str1); if (str2 == "dlspeed") m_done.Set(); };
			upload1.myProgress += (accumulated, total, str1, str2, seconds) => m_total = total;
			upload1.myCompleted += stopped => m_completed.Add(stopped);
			return upload1;
		}
		private static string myFtp(string name1)
		{
			return "ftp://127.0.0.1:" + Environment.GetEnvironmentVariable("AK_FTP_PORT") + "/" + name1;
		}

		[Fact]
		public void myULDownloadsByFtp()
		{
			byte[] bytes1 = new byte[30000];
			new Random().NextBytes(bytes1);
			File.WriteAllBytes(Path.Combine(Environment.GetEnvironmentVariable("AK_FTP_ROOT"), "rand.bin"), bytes1);
			File.Delete("rand.bin");

			Assert.Equal(new[] { "dlspeed" }, Boxes.myRun(myUpload(myFtp("rand.bin")).myUL));
			Assert.Equal(bytes1, File.ReadAllBytes("rand.bin"));
			Assert.Equal(30000f, m_total);
			Assert.Equal(new[] { false }, m_completed);
		}

		[Fact]
		public void myULShowsTheFtpServersRefusal()
		{
			Assert.Equal(new[] { "myDLFtp-1" }, Boxes.myRun(myUpload(myFtp("none.bin")).myUL));
			Assert.Empty(m_completed);
		}
	}
}
