/*
 * Tests akUpload.myUL against a one-shot HttpListener on a free loopback port, and against an FTP
 * server whose port and root come from the AK_FTP_PORT and AK_FTP_ROOT environment variables. Each
 * test builds its akUpload through myUpload, which records listbox lines, the last progress total
 * and completion flags in fields. It runs myUL under Boxes.myRun so that message boxes are closed
 * and their captions checked. xUnit makes a new instance per test, so these fields start empty
 * each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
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
			// A listbox line whose second string is dlspeed sets m_done, which the tests wait on
			// before checking results.
			upload1.myListBox += (a, b, str1, str2) => { m_lines.Add(str1); if (str2 == "dlspeed") m_done.Set(); };
			upload1.myProgress += (accumulated, total, str1, str2, seconds) => m_total = total;
			upload1.myCompleted += stopped => m_completed.Add(stopped);
			return upload1;
		}
		private static string myFtp(string name1)
		{
			return "ftp://127.0.0.1:" + Environment.GetEnvironmentVariable("AK_FTP_PORT") + "/" + name1;
		}

		/// <summary>
		/// Serves one request on 127.0.0.1 with reply1 and hands back the request's body.
		/// </summary>
		private static Task<string> myServe(out string url1, byte[] reply1)
		{
			// The TcpListener only finds a free port and is stopped before HttpListener takes that
			// port for its prefix.
			TcpListener free1 = new TcpListener(IPAddress.Loopback, 0);
			free1.Start();
			string prefix1 = "http://127.0.0.1:" + ((IPEndPoint)free1.LocalEndpoint).Port + "/";
			free1.Stop();
			HttpListener listener1 = new HttpListener();
			listener1.Prefixes.Add(prefix1);
			listener1.Start();
			url1 = prefix1 + "up/akreply.bin";
			// The single request is served on a pool thread, so the caller gets the Task at once
			// and reads the body through Result after myUL has run.
			return Task.Run(() => {
				HttpListenerContext context1 = listener1.GetContext();
				string body1 = new StreamReader(context1.Request.InputStream).ReadToEnd();
				context1.Response.Close(reply1, false);
				listener1.Close();
				return body1;
			});
		}

		[Fact]
		public void myULPostsTheFileByHttpAndSavesTheReply()
		{
			// "ab?>>>" is Base64 "YWI/Pj4+", and a character is split across the 20480-byte reads.
			File.WriteAllText("akupload.txt", "ab?>>>" + string.Concat(Enumerable.Repeat("日本語テキスト", 1200)));
			byte[] reply1 = Encoding.UTF8.GetBytes("reply");
			string url1;
			Task<string> body1 = myServe(out url1, reply1);
			akUpload upload1 = myUpload(url1);
			upload1.file = "akupload.txt";
			upload1.data = "name=ak";
			Assert.Empty(Boxes.myRun(upload1.myUL));

			Assert.True(m_done.WaitOne(30000));
			var form1 = HttpUtility.ParseQueryString(body1.Result);
			Assert.Equal("ak", form1["name"]);
			// The file goes out Base64-encoded in the data field and must decode to the same
			// bytes, and the reply must be saved as akreply.bin.
			Assert.Equal(File.ReadAllBytes("akupload.txt"), Convert.FromBase64String(form1["data"]));
			Assert.Equal(reply1, File.ReadAllBytes("akreply.bin"));
			Assert.Equal(new[] { false }, m_completed);
			Assert.Contains(url1 + " Download Completed.", m_lines);
		}

		[Fact]
		public void myULSendsNoBodyForAMissingFile()
		{
			string url1;
			Task<string> body1 = myServe(out url1, new byte[1]);
			akUpload upload1 = myUpload(url1);
			upload1.file = "akmissing.txt";

			// Mono sends a POST without a body with no Content-Length, which HttpListener answers
			// with 411 Length Required, and myDLCallBack shows that.
			Assert.Equal(new[] { "myDLCallBack" }, Boxes.myRun(upload1.myUL, 1));
			Assert.Contains("file not exist", m_lines);
			Assert.Equal("", body1.Result);
		}

		[Fact]
		public void myULStopsWhenAskedDuringTheReply()
		{
			string url1;
			myServe(out url1, new byte[100000]);
			akUpload upload1 = myUpload(url1);
			// Setting stop on the first progress event ends the reply early, so myCompleted
			// reports true.
			upload1.myProgress += (accumulated, total, str1, str2, seconds) => upload1.stop = true;
			File.WriteAllText("akstop.txt", "stop");
			upload1.file = "akstop.txt";
			Assert.Empty(Boxes.myRun(upload1.myUL));

			Assert.True(m_done.WaitOne(30000));
			Assert.Equal(new[] { true }, m_completed);
			Assert.Contains(url1 + " Stop Download !!!!!!", m_lines);
		}

		[Fact]
		public void myULDownloadsByFtp()
		{
			byte[] bytes1 = new byte[30000];
			new Random().NextBytes(bytes1);
			// The file is written into the FTP root, and the local copy is deleted so the check
			// below reads only what myUL downloaded.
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
			// none.bin is not written to the server, so the refusal shows one box and myCompleted
			// is never raised.
			Assert.Equal(new[] { "myDLFtp-1" }, Boxes.myRun(myUpload(myFtp("none.bin")).myUL));
			Assert.Empty(m_completed);
		}
	}
}
