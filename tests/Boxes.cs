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
		/// clicking OK would; returns the boxes' captions.
		/// </summary>
		public static List<string> myRun(ThreadStart call1)
		{
			List<string> captions1 = new List<string>();
			Thread thread1 = new Thread(call1);
			thread1.Start();
			while (!thread1.Join(100)) {
				foreach (Form form1 in Application.OpenForms.Cast<Form>().Where(f => f.IsHandleCreated).ToArray()) {
					captions1.Add(form1.Text);
					form1.Invoke(new MethodInvoker(form1.Close));
				}
			}
			return captions1;
		}
	}
}
