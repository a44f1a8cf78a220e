/*
 * Wraps an accepted TcpClient and turns its incoming bytes into events through a chain of
 * asynchronous reads. The constructor configures the socket and starts the first read. Each
 * completion raises LineReceivedBytes and LineReceived, then starts the next read into the same
 * buffer, until a zero-byte read or an exception ends the chain with Disconnected.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using ak;

namespace ak
{
	public delegate void eventHandlerConnected(akSocket sender);
	public delegate void eventHandlerDisconnected(akSocket sender);
	public delegate void eventHandlerLineReceived(akSocket sender, string line);
	public delegate void eventHandlerLineReceivedBytes(akSocket sender, byte[] bytes, int length);

	public class akSocket
	{

		private const int SocketBuffer = 10240;
		private akUtils m_utils = new akUtils();
		private Guid m_guid = Guid.NewGuid();
		public akSocket(TcpClient client)
		{
			try {
				this.m_tcpClient = client;
				this.m_tcpClient.LingerState = new LingerOption(true, 3);
				this.m_tcpClient.NoDelay = true;
				// Both timeouts are 8 milliseconds; they govern synchronous socket calls, not the
				// BeginRead chain.
				this.m_tcpClient.ReceiveTimeout = 8;
				this.m_tcpClient.SendTimeout = 8;
				m_utils.myDebug(0,0, "(SERVER spawn TcpClient)guid=" + myID, "-T-C-");
				this.m_bytesRead = new Byte[SocketBuffer];
				this.m_stream = m_tcpClient.GetStream();
				this.m_ascRead = new AsyncCallback(this.myReadComplete);
				// Reading starts before the caller can attach handlers, so data or a disconnect
				// that arrives this early reaches myReadComplete with its events still unset.
				this.m_stream.BeginRead(m_bytesRead, 0, m_bytesRead.Length, m_ascRead, m_stream);
			} catch (System.Exception myE1) {
				System.Windows.Forms.MessageBox.Show(myE1.StackTrace, "akSocket-1");
				}
		}
		#region Variables
		public event eventHandlerConnected Connected;
		public event eventHandlerDisconnected Disconnected;
		public event eventHandlerLineReceived LineReceived;
		public event eventHandlerLineReceivedBytes LineReceivedBytes;
		/// <summary>
		/// One buffer serves every read: the bytes handed to LineReceivedBytes stay valid only
		/// until the handler returns, since the next BeginRead then reuses them.
		/// </summary>
		private byte[] m_bytesRead;
		private TcpClient m_tcpClient;
		private NetworkStream m_stream;
		private AsyncCallback m_ascRead;
		#endregion
		#region Properties
		public string myID {
			get {
				return this.m_guid.ToString();
			}
		}
		#endregion Properties
		#region Methods
		

		/// <summary>
		/// Received bytes are passed to LineReceivedBytes and, decoded as UTF-8, to LineReceived.
		/// When a read returns zero, reading stops, the client is closed and Disconnected is raised.
		/// </summary>
		private void myReadComplete(IAsyncResult ar)
		{

			try{
				int bytesRead = 0;
				if(m_stream != null){
					lock(m_stream){
						bytesRead = this.m_stream.EndRead(ar);
					}

				m_utils.myDebug(0,0,"myOnReadComplete2 bytesRead=(" + bytesRead + ")", "-T-C-");

				if (0 >= bytesRead) {
					m_utils.myDebug(0,0, "[" + m_guid + "] myOnRead9-0 Disconnected =(" + bytesRead + ")", "-T-C-");
					Close();
					Disconnected(this);
				} else {
					m_utils.myDebug(0,0, "[" + m_guid + "] myOnRead9-0 =(" + bytesRead + ") bytes", "-T-C-");
					LineReceivedBytes(this, m_bytesRead, bytesRead);
					// Each read is decoded on its own, so one line may arrive in several pieces,
					// and a multi-byte character split between two reads comes out garbled.
					LineReceived(this, m_utils.myStrDec2(m_bytesRead, 0, bytesRead, 65001));
					lock(m_stream){
						this.m_stream.BeginRead(m_bytesRead, 0, m_bytesRead.Length, m_ascRead, m_stream);
					}
				}
				}
			}catch(Exception)
			{
				// Disconnected is also raised when EndRead or BeginRead throws, and it needs a
				// subscriber, because a missing handler throws here.
				Disconnected(this);
			}
		}

		/// <summary>
		/// Closes the stream before the client; myReadComplete calls this first and then raises
		/// Disconnected.
		/// </summary>
		public void Close() {
			if (this.m_tcpClient != null) {
				if (this.m_stream != null)  this.m_stream.Close();
				m_utils.myDebug(0,0, "[" + m_guid + "] ****** Close ****** (" + m_guid + ")", "-T-C-");
				this.m_tcpClient.Close();
			}
		}
		#endregion
	}
}
