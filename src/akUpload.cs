using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using ak;

namespace ak
{
	public delegate void eventHandlerMyListBox(int a, int b, string str1, string str2);
	/// <summary>
	/// accumulated is the byte count so far, total the expected size, and seconds the time elapsed
	/// since myUL started.
	/// </summary>
	public delegate void eventHandlerMyProgress(int accumulated, float total, string str1, string str2, double seconds);
	public delegate void eventHandlerMyCompleted(bool stopped);

	public class akUpload {
		private akUtils m_utils = new akUtils();

		private int m_protocol = 0;
		private string m_url;
		/// <summary>
		/// Setting stop to true ends a running transfer after its current chunk; myUL clears it
		/// before each start.
		/// </summary>
		private bool m_stop = false;
		private string m_data = "";
		private string m_file = "";

		public string URL {
			set { m_url = value; }
			get { return m_url; }
		}
		public string file {
			set { m_file = value; }
			get { return m_file; }
		}
		public string data {
			set { m_data = value; }
			get { return m_data; }
		}

		/// <summary>
		/// Takes the last segment of the URL path, so the download lands in the current working
		/// directory; a URL ending in /files/a.zip gives a.zip.
		/// </summary>
		private string myCheckFileName()
		{
			string fname1 = System.IO.Path.GetFileName (m_url);
			m_utils.myDebug(0, 0, fname1 , "");

			return fname1;
		}

		DateTime m_d1;
		public event eventHandlerMyListBox myListBox;
		public event eventHandlerMyProgress myProgress;
		public event eventHandlerMyCompleted myCompleted;
		/// <summary>
		/// Completion callback of BeginGetResponse in myDLHttp; AsyncState holds the request
		/// itself, which is how EndGetResponse is reached. Every event raised here needs a handler,
		/// because raising an empty event throws and the catch only reports the message.
		/// </summary>
		public void myDLCallBack(IAsyncResult ar)
		{
			Stream myResponseStream = null;
			BinaryReader myReader = null;
			BinaryWriter myWriter = null;

			try {
				WebRequest myWebRequest1 = (WebRequest) ar.AsyncState;
				WebResponse myWebResponse1 = myWebRequest1.EndGetResponse(ar);

				myResponseStream = myWebResponse1.GetResponseStream();

				myReader = new BinaryReader (myResponseStream);
				string fname1 = myCheckFileName ();
				// FileMode.Create overwrites any existing file of that name.
				FileStream myDestFStream = new FileStream (fname1, System.IO.FileMode.Create);
				myWriter = new BinaryWriter (myDestFStream);
				byte [] bArry1= new Byte [10240];

				int bytes1 = 0;
				int accuBytes1 = 0;
				// ContentLength is -1 when the server sends no length, so the check below falls
				// back to myListBox instead of myProgress.
				float totalBytes1 = myWebResponse1.ContentLength;
				string myStr1 = "";
				string myStr2 = "";
				// The read that returns zero still produces a report before the loop ends: if
				// reads return 10240, 10240, 4520 and 0, four reports go out, and the last two
				// both show accumulation 25000.
				do {
					bytes1 = myReader.Read (bArry1, 0, 10240);
					accuBytes1 = accuBytes1 + bytes1;
					if (0 < bytes1) {
						myWriter.Write (bArry1, 0, bytes1);
					}

							TimeSpan ts1 = DateTime.Now - m_d1;
					
					myStr1 = "read=" + bytes1 + " bytes ; accumulation="+accuBytes1+" ; total="+(int)totalBytes1;
					if (0 < totalBytes1) myProgress(accuBytes1, totalBytes1, myStr1, myStr2, ts1.TotalSeconds);
					else this.myListBox(0,0, myStr1, "");

				} while ((0 < bytes1) && (!m_stop));

				myWriter.Close ();
				myReader.Close ();
				myDestFStream.Close();

				if (m_stop) {
					myStr1 = m_url+" Stop Download !!!!!!";
				} else {
					myStr1 = m_url+" Download Completed.";
				}
				myCompleted(m_stop);
				this.myListBox(0,0, myStr1, "dlspeed");
			} catch  (Exception e) {
				m_utils.myException(0,0,e.Message, "myDLCallBack");

			} finally {
				// These repeat the closes above for the case where an exception skipped them;
				// closing myWriter also closes the destination FileStream.
				if (myWriter != null) myWriter.Close ();
				if (myReader != null) myReader.Close ();
				if (myResponseStream != null) myResponseStream.Close ();
			}
		}

		/// <summary>
		/// Builds a form-encoded POST and starts it asynchronously, so this returns before any
		/// response data arrives. Each successful file read appends another data field to m_data,
		/// which is not reset between calls.
		/// </summary>
		public void myDLHttp() {

			try {
				System.Net.WebRequest myWebRequest = System.Net.WebRequest.Create(m_url);

				//POSTメソッドの場合なのでPOSTを指定
				myWebRequest.Method = "POST";
				myWebRequest.Timeout = 30000;
				//プロクシーの認識
				WebProxy prox1 = WebProxy.GetDefaultProxy();
				myWebRequest.Proxy = prox1;
				myWebRequest.ContentType = "application/x-www-form-urlencoded";

				//対象ファイルの存在チェック
				System.IO.FileInfo fileinfo1 = new System.IO.FileInfo(m_file);
				// When the file is missing, nothing is written to the request body, but the
				// request is still sent below.
				if ( (m_file != "") && (fileinfo1.Exists) ) {
					FileStream fstream1 = new FileStream(m_file, FileMode.Open, FileAccess.Read);
					byte[] readbuff1 = new Byte[20480];
					int rsize1 = 0;
					int fs1 = 0;
					StringBuilder bstr1 = new StringBuilder();
					UTF8Encoding encoding = new UTF8Encoding(true);
					Decoder decoder1 = encoding.GetDecoder();
					char[] chars1 = new char[encoding.GetMaxCharCount(readbuff1.Length)];

					while ( (rsize1=fstream1.Read(readbuff1, 0, readbuff1.Length ) ) > 0 ) {
						fs1 = fs1 + rsize1;
						// One decoder is kept across the 20 KB chunks, so a multi-byte UTF-8 character
						// split across a chunk boundary decodes as one. With the BOM-enabled encoding,
						// a leading BOM may also stay in the text.
						bstr1.Append (chars1, 0, decoder1.GetChars(readbuff1, 0, rsize1, chars1, 0));
						myListBox(0,0, "rlen=" + rsize1 + " // " + fs1 + " /// datalen=" + bstr1.Length, "myDLHttp");
					}
					// The file text is re-encoded as UTF-8, Base64-encoded, URL-escaped and appended
					// as a form field.
					m_data += "&data=" + Uri.EscapeDataString(Convert.ToBase64String(m_utils.myStrEnc2(bstr1.ToString(), 65001)));
					fstream1.Close();
					System.IO.Stream reqStream1 = myWebRequest.GetRequestStream();
					System.IO.BinaryWriter writer1 = new System.IO.BinaryWriter(reqStream1);
					// The body is m_data as UTF-8; closing the writer also closes the request
					// stream, which happens before the response is requested.
					writer1.Write(Encoding.UTF8.GetBytes(m_data));
					writer1.Close();

				} else {
					myListBox(0,0,"file not exist", "myDLHttp");
				}
				m_utils.myDebug(0, 0, "===========================Start>>>>>>>>" , "myDLHttp");
				//非同期通信開始
				AsyncCallback myCallback1 = new AsyncCallback(this.myDLCallBack);
				myWebRequest.BeginGetResponse(myCallback1, myWebRequest);
				m_utils.myDebug(0, 0, "===========================Finished>>>>>" , "myDLHttp");

			} catch (System.Exception e) {
				MessageBox.Show(e.Message, "myDLHttp");
			}
		}
 
		/// <summary>
		/// Runs the whole FTP download on the calling thread and ends with a message box, so the
		/// caller stays blocked until the transfer ends.
		/// </summary>
		public void myDLFtp() {
			try {
				FtpRequestCreator creator1 = new FtpRequestCreator();
				// Registers FtpRequestCreator for ftp: URLs so that WebRequest.Create returns the
				// object cast to FtpWebRequest below; because the cast uses as, any other result
				// becomes null and fails on the next line.
				System.Net.WebRequest.RegisterPrefix("ftp:", creator1);
				WebRequest myWebRequest1 = System.Net.WebRequest.Create(m_url);
				myWebRequest1.Method = "GET";
				FtpWebRequest myWebRequest2 = myWebRequest1 as FtpWebRequest;
				myWebRequest2.Passive = false;
				System.Net.WebResponse myWebResponse2 = null;
				BinaryWriter myWriter = null;

				try {
					myWebResponse2 = myWebRequest1.GetResponse();
					{
						System.Net.Sockets.Socket s = ((FtpWebResponse)myWebResponse2).GetResponseSocket();

						string fname1 = myCheckFileName();
						// The expected size is cut from the status text between " (" and "
						// bytes)": for a description ending in "a.zip (5120 bytes).", p2 points
						// just past " (" and p3 at " bytes)", giving 5120. If a marker is missing,
						// Substring or ToInt32 throws and the inner catch shows it; p1 only feeds
						// the debug line.
						string fsize1 = ((FtpWebResponse)myWebResponse2).StatusDescription;
						int    p1 = fsize1.IndexOf(fname1);
						int    p2 = fsize1.IndexOf(" (") + 2;
						int    p3 = fsize1.IndexOf(" bytes)");
						this.myListBox(0,0, "fn=" + fname1 + "  //p1=" + p1 + "  //p2=" + p2 + "  //p3=" + p3 + "  //sss=" + fsize1.Substring(p2, p3-p2) , "");
						float totalsize1  = System.Convert.ToInt32(fsize1.Substring(p2, p3-p2), 10);

						FileStream myDestFStream = new FileStream (fname1, System.IO.FileMode.Create);
						myWriter = new BinaryWriter (myDestFStream);
						byte [] bArry1= new Byte [10240];

						int bytes1 = 0;
						int accuBytes1 = 0;
						string myStr1 = "";
						string myStr2 = "";
						do {
							bytes1 = 0;
							bArry1[bytes1] = 0;
							// Reads straight from the data socket; Receive returns zero when the
							// peer closes it, which ends the loop.
							bytes1 = s.Receive(bArry1, 10240, SocketFlags.None);
							accuBytes1 = accuBytes1 + bytes1;
							if (0 < bytes1) {
								myWriter.Write (bArry1, 0, bytes1);
							}

							TimeSpan ts1 = DateTime.Now - m_d1;
					
							myStr1 = "read=" + bytes1 + " bytes ; accumulation="+accuBytes1+" ; total="+(int)totalsize1;
							if (0 < totalsize1) myProgress(accuBytes1, totalsize1, myStr1, myStr2, ts1.TotalSeconds);
							else this.myListBox(0,0, myStr1, "");

						} while ((0 < bytes1) && (!m_stop));
						myWriter.Close ();
						myDestFStream.Close();

						MessageBoxIcon mbox1 ;
						if (m_stop) {
							myStr1 = m_url+" Stop Download !!!!!!";
							mbox1 = MessageBoxIcon.Exclamation;
						} else {
							myStr1 = m_url+" Download Completed.";
							mbox1 = MessageBoxIcon.Information;
						}
						myCompleted(m_stop);
						this.myListBox(0,0, myStr1, "dlspeed");
						MessageBox.Show(myStr1,  "dlspeed", MessageBoxButtons.OK, mbox1);
					}

				} catch (Exception e1) {
					MessageBox.Show(e1.Message, "myDLFtp-1");
				} finally {
					if (myWriter != null) myWriter.Close ();
					if (myWebResponse2 != null) myWebResponse2.Close ();
				}

			} catch (Exception e) {
				MessageBox.Show(e.Message, "myDLFtp");
			}

		}

		public void myUL() {
			try {
				m_d1 = DateTime.Now;
				m_stop = false;
				
				if ( m_url.StartsWith("ftp://") ) {
					m_protocol = 1;
					myDLFtp();
				} else {
					m_protocol = 0;
					myDLHttp();
				}
			} catch (Exception e) {
				MessageBox.Show(e.Message, "myDL");
			}
		}
		public bool stop {
			set { this.m_stop = value; }
			get { return this.m_stop; }
		}

	}
}
