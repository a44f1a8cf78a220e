using System;
using System.Threading;
using ak;

namespace example
{
	/// <summary>
	/// example URL [file] [data]: downloads URL by FTP, or posts file and data to URL by HTTP and
	/// saves the reply, printing what akUpload's events give.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length == 0) {
				Console.WriteLine("usage: example URL [file] [data]");
				return;
			}
			ManualResetEvent completed1 = new ManualResetEvent(false);
			akUpload upload1 = new akUpload();
			upload1.URL = args[0];
			if (args.Length > 1) upload1.file = args[1];
			if (args.Length > 2) upload1.data = args[2];
			upload1.myListBox += (a, b, str1, str2) => Console.WriteLine("listbox: " + str1);
			upload1.myProgress += (accumulated, total, str1, str2, seconds) => Console.WriteLine("progress: " + accumulated + " of " + total + " bytes, " + seconds + " s");
			upload1.myCompleted += stopped => { Console.WriteLine("completed: stopped=" + stopped); completed1.Set(); };
			upload1.myUL();
			completed1.WaitOne();
		}
	}
}
