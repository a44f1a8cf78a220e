using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ak.Tests
{
	public static class Boxes
	{
		/// <summary>
		/// Runs call1 on a background thread and closes each message box that it shows, as a user
		/// clicking OK would, until it has ended and boxes1 boxes (from any thread) are closed or
		/// 30 s have passed; returns the boxes' captions.
		/// </summary>
		public static List<string> myRun(ThreadStart call1, int boxes1 = 0)
		{
			List<string> captions1 = new List<string>();
			DateTime end1 = DateTime.Now.AddSeconds(30);
			Thread thread1 = new Thread(call1);
			thread1.Start();
			while (!thread1.Join(100) || ((captions1.Count < boxes1) && (DateTime.Now < end1))) {
				foreach (Form form1 in Application.OpenForms.Cast<Form>().Where(f => f.IsHandleCreated).ToArray()) {
					captions1.Add(form1.Text);
					form1.Invoke(new MethodInvoker(form1.Close));
				}
			}
			return captions1;
		}
	}
}
