/*
 * Drives an akSocket over a loopback connection: the client writes one UTF-8 line and closes, and
 * the test expects the text, the same bytes and a Disconnected event carrying the akSocket itself,
 * then a Close that shows no message box.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ak.Tests
{
	public class akSocketTests
	{
		[Fact]
		public void akSocketHandsOnWhatItReadsAndTheDisconnect()
		{
			TcpListener listener1 = new TcpListener(IPAddress.Loopback, 0);
			listener1.Start();
			TcpClient client1 = new TcpClient("127.0.0.1", ((IPEndPoint)listener1.LocalEndpoint).Port);
			TcpClient server1 = listener1.AcceptTcpClient();
			akSocket socket1 = new akSocket(server1);
			listener1.Stop();
			string line1 = null;
			byte[] bytes1 = null;
			akSocket sender1 = null;
			ManualResetEvent done1 = new ManualResetEvent(false);
			socket1.LineReceived += (sender, line) => line1 = line;
			socket1.LineReceivedBytes += (sender, bytes, length) => bytes1 = bytes.Take(length).ToArray();
			socket1.Disconnected += sender => { sender1 = sender; done1.Set(); };

			byte[] sent1 = Encoding.UTF8.GetBytes("hello 日本\n");
			client1.GetStream().Write(sent1, 0, sent1.Length);
			client1.Close();
			// Disconnected sets done1, so the values caught by the other two events are checked
			// only after the close has been seen; the wait gives up after 10 s.
			Assert.True(done1.WaitOne(10000));
			Assert.Equal("hello 日本\n", line1);
			Assert.Equal(sent1, bytes1);
			Assert.Same(socket1, sender1);
			Assert.False(server1.Connected);
			Assert.Empty(Boxes.myRun(socket1.Close));
		}
	}
}
