// Stand-in for the FTP request classes that akUpload.myDLFtp uses and that no package serves
// (System.Net's FtpWebRequest has neither Passive nor GetResponseSocket). It does the real FTP
// work over sockets, with only the members that myDLFtp calls: log in with the URL's user and
// password or anonymously, TYPE I, an active data connection (PORT, as Passive = false asks;
// passive mode is not written), RETR of the URL's path, and it hands back the data socket and
// the RETR reply; closing the response closes both connections. A 4xx or 5xx reply throws a
// WebException with the server's text.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ak
{
	public class FtpRequestCreator : IWebRequestCreate
	{
		public WebRequest Create(Uri uri)
		{
			return new FtpWebRequest(uri);
		}
	}

	public class FtpWebRequest : WebRequest
	{
		private Uri m_uri;
		private string m_method;
		private bool m_passive = true;
		private StreamReader m_reader;
		private StreamWriter m_writer;

		public FtpWebRequest(Uri uri)
		{
			m_uri = uri;
		}
		public override string Method {
			set { m_method = value; }
			get { return m_method; }
		}
		public bool Passive {
			set { m_passive = value; }
			get { return m_passive; }
		}
		public override WebResponse GetResponse()
		{
			TcpClient control1 = new TcpClient(m_uri.Host, m_uri.Port);
			m_reader = new StreamReader(control1.GetStream(), Encoding.UTF8);
			m_writer = new StreamWriter(control1.GetStream());
			m_writer.NewLine = "\r\n";
			m_writer.AutoFlush = true;
			myReply();

			string[] user1 = (m_uri.UserInfo == "" ? "anonymous:" : m_uri.UserInfo).Split(':');
			if (myCommand("USER " + Uri.UnescapeDataString(user1[0])).StartsWith("3")) {
				myCommand("PASS " + (user1.Length > 1 ? Uri.UnescapeDataString(user1[1]) : ""));
			}
			myCommand("TYPE I");

			IPAddress address1 = ((IPEndPoint)control1.Client.LocalEndPoint).Address;
			TcpListener listener1 = new TcpListener(address1, 0);
			listener1.Start();
			int port1 = ((IPEndPoint)listener1.LocalEndpoint).Port;
			myCommand("PORT " + address1.ToString().Replace('.', ',') + "," + (port1 / 256) + "," + (port1 % 256));
			string status1 = myCommand("RETR " + Uri.UnescapeDataString(m_uri.AbsolutePath.Substring(1)));
			Socket data1 = listener1.AcceptSocket();
			listener1.Stop();
			return new FtpWebResponse(data1, status1, control1);
		}
		private string myCommand(string command1)
		{
			m_writer.WriteLine(command1);
			return myReply();
		}
		/// <summary>
		/// Reads one reply, a multi-line one ("150-..." up to "150 ...") too.
		/// </summary>
		private string myReply()
		{
			string line1 = m_reader.ReadLine();
			string reply1 = line1;
			if ((line1.Length > 3) && (line1[3] == '-')) {
				do {
					line1 = m_reader.ReadLine();
					reply1 += "\n" + line1;
				} while (!line1.StartsWith(reply1.Substring(0, 3) + " "));
			}
			if ((reply1[0] == '4') || (reply1[0] == '5')) throw new WebException(reply1);
			return reply1;
		}
	}

	public class FtpWebResponse : WebResponse
	{
		private Socket m_socket;
		private string m_status;
		private TcpClient m_control;

		public FtpWebResponse(Socket socket1, string status1, TcpClient control1)
		{
			m_socket = socket1;
			m_status = status1;
			m_control = control1;
		}
		public override void Close()
		{
			m_socket.Close();
			m_control.Close();
		}
		public Socket GetResponseSocket()
		{
			return m_socket;
		}
		public string StatusDescription {
			get { return m_status; }
		}
	}
}
