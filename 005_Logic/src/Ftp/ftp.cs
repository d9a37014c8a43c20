/*
 * Downloads files over FTP using raw sockets. FtpClient keeps one control connection in _control
 * and _reader, opened by Login on first use or after any failure, and opens a passive data
 * connection for each transfer. BeginLogin and BeginDownload run on delegate worker threads and
 * share the control connection without locking, so one operation must finish before the next
 * begins. Download sends SIZE, an optional REST and RETR, streams the data into a .swp file, and
 * waits for the completion reply before renaming it. Progress is reported through FtpClientStatus,
 * and failures through FtpClientError and the error log.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using System.Windows.Forms;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using VelraNo;


namespace Ftp
{
	/// <summary>
	/// Login reports Connecting and Authorizing; Download reports Connected when RETR is accepted,
	/// Transfering after each buffer, Disconnecting at its end, and Idle last of all.
	/// </summary>
	public enum FtpStatusEnum
	{
		Idle,
		Connecting,
		Authorizing,
		Connected,
		Transfering,
		Disconnecting
	}

	public delegate void FtpClientErrorEvent(object sender,FtpClientErrorEventArgs e);
	public delegate void FtpClientStatusEvent(object sender,FtpClientEventArgs e);

	/// <summary>
	/// FTP client over System.Net.Sockets: one control connection, logged in on first use, and a
	/// passive data connection for each download. Every operation reports its progress through
	/// FtpClientStatus and its failures through FtpClientError.
	/// </summary>
	public class FtpClient
	{
		/// <summary>
		/// Delegate types exist so that BeginInvoke can run Login and Download on a thread-pool
		/// thread.
		/// </summary>
		public delegate void LoginCallback();
		public delegate void DownloadFileCallback(string remoteFileName, string localPath, bool resume);

		public event FtpClientStatusEvent FtpClientStatus;
		public event FtpClientErrorEvent FtpClientError;

		/// <summary>
		/// Bytes read per data-loop pass; each pass raises one Transfering status.
		/// </summary>
		private const int BufferSize = 8192;
		/// <summary>
		/// Used as ReceiveTimeout on both the control and data sockets, so a stalled read throws
		/// after 30 s instead of blocking forever.
		/// </summary>
		private const int TimeoutMilliseconds = 30000;
		private string _host;
		private int _port;
		private string _folder;
		private string _userName;
		private string _password;
		/// <summary>
		/// Number of connect attempts; 0 or 1 both mean a single attempt.
		/// </summary>
		private int _retries;
		/// <summary>
		/// Download checks this before each read but never clears it, so once it is set, later
		/// downloads stop at once until the caller resets it.
		/// </summary>
		private bool _terminate;
		/// <summary>
		/// Null means not connected, which makes Download call Login first.
		/// </summary>
		private TcpClient _control;
		private StreamReader _reader;

		/// <param name="url">ftp://host[:port]/[folder]</param>
		public FtpClient(string url, string userName, string password, int retries)
		{
			Uri uri = new Uri(url);
			_host = uri.Host;
			// Uri.Port is -1 when the scheme has no known default port; 21 is then used.
			_port = uri.Port > 0 ? uri.Port : 21;
			_folder = Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/');
			_userName = userName;
			_password = password;
			_retries = retries;
		}

		public bool Terminate
		{
			get {return _terminate;}
			set {_terminate = value;}
		}

		public IAsyncResult BeginLogin(AsyncCallback callback)
		{
			LoginCallback login = new LoginCallback(Login);
			// Login's exceptions are not caught here; EndInvoke on the delegate, reached through
			// the IAsyncResult, rethrows them.
			return login.BeginInvoke(callback, null);
		}

		public IAsyncResult BeginDownload(string remoteFileName, string localPath, bool resume, AsyncCallback callback)
		{
			DownloadFileCallback download = new DownloadFileCallback(Download);
			return download.BeginInvoke(remoteFileName, localPath, resume, callback, null);
		}

		private void Login()
		{
			// Closes any old connection first so the loop below always builds a fresh one.
			Disconnect();
			OnStatus(FtpStatusEnum.Connecting, "Connecting to " + _host, "", 0, 0, true);
			// With _retries = 3, failures 1 and 2 each sleep one second, and the third failure
			// rethrows the SocketException.
			for (int attempt = 1; _control == null; attempt++)
			{
				try
				{
					_control = new TcpClient(_host, _port);
				}
				catch (SocketException)
				{
					if (attempt >= _retries) throw;
					Thread.Sleep(1000);
				}
			}
			_control.ReceiveTimeout = TimeoutMilliseconds;
			// Only replies are read through this reader; Command writes its bytes directly to the
			// stream.
			_reader = new StreamReader(_control.GetStream(), Encoding.ASCII);
			Expect(ReadReply(), 220);
			OnStatus(FtpStatusEnum.Authorizing, "Logging in as " + _userName, "", 0, 0, true);
			string reply = Command("USER " + _userName);
			// A 331 reply asks for a password; a server that answers USER with 230 skips PASS.
			if (reply.StartsWith("331")) reply = Command("PASS " + _password);
			Expect(reply, 230);
			// Binary type keeps the bytes unchanged, so REST offsets match the .swp length.
			Expect(Command("TYPE I"), 200);
		}

		/// <summary>
		/// Downloads into localPath + ".swp" and renames it to localPath when complete; with resume,
		/// continues from the length of an existing .swp. Ends with Idle, whose Success tells how it
		/// went.
		/// </summary>
		private void Download(string remoteFileName, string localPath, bool resume)
		{
			// Used only in event arguments: "maps\a.zip" becomes "a.zip".
			string fileName = Path.GetFileName(localPath.Replace('\\', '/'));
			string swpPath = localPath + ".swp";
			bool success = false;
			long position = 0;
			try
			{
				if (_control == null) Login();
				// For _folder "/pub" and "maps\x.zip", this gives "/pub/maps/x.zip".
				string remotePath = _folder + "/" + remoteFileName.Replace('\\', '/');
				string reply = Command("SIZE " + remotePath);
				// "213 1048576" gives 1048576; any other reply gives -1 (size unknown); a
				// malformed number throws into the catch below.
				long size = reply.StartsWith("213") ? long.Parse(reply.Substring(4).Trim()) : -1;
				// Without resume, or when no .swp exists, position is 0 and FileMode.Create below
				// truncates any old .swp.
				position = resume && File.Exists(swpPath) ? new FileInfo(swpPath).Length : 0;

				// PASV must come before RETR because the server sends the file over this
				// connection once RETR is accepted.
				using (TcpClient data = OpenDataConnection())
				{
					// REST only takes effect when it comes before RETR; the server must confirm it
					// with 350.
					if (position > 0) Expect(Command("REST " + position), 350);
					reply = Command("RETR " + remotePath);
					// 125 and 150 both mean the transfer is starting.
					if (!reply.StartsWith("150") && !reply.StartsWith("125")) throw new IOException(reply);
					OnStatus(FtpStatusEnum.Connected, "Downloading " + remoteFileName, fileName, size, position, true);

					using (FileStream output = new FileStream(swpPath, position > 0 ? FileMode.Append : FileMode.Create))
					{
						Stream input = data.GetStream();
						byte[] buffer = new byte[BufferSize];
						int count;
						// A read that returns 0 means the server closed the data connection at the
						// end of the file.
						while (!_terminate && (count = input.Read(buffer, 0, buffer.Length)) > 0)
						{
							output.Write(buffer, 0, count);
							position += count;
							OnStatus(FtpStatusEnum.Transfering, "Downloading " + remoteFileName, fileName, size, position, true);
						}
					}
				}
				// The .swp keeps every byte written so far, so a later call with resume continues
				// from its length.
				if (_terminate)
				{
					// The server is still sending: drop the control connection, the next
					// operation logs in again.
					Disconnect();
					OnStatus(FtpStatusEnum.Disconnecting, "Download terminated", fileName, size, position, false);
					return;
				}
				// The using block has already closed the data socket; the server then confirms on
				// the control connection with 226.
				Expect(ReadReply(), 226);
				OnStatus(FtpStatusEnum.Disconnecting, "Download finished", fileName, size, position, true);
				// File.Move fails when the target exists, so an older copy is deleted first.
				if (File.Exists(localPath)) File.Delete(localPath);
				File.Move(swpPath, localPath);
				success = true;
			}
			catch (Exception e)
			{
				// Dropping the connection makes the next operation log in again through the check
				// at the top.
				Disconnect();
				LogErr.Instance.SendException("FTP download of " + remoteFileName + " failed", e);
				if (FtpClientError != null) FtpClientError(this, new FtpClientErrorEventArgs("FTP:" + e.Message, fileName));
			}
			finally
			{
				// Runs on every path, including termination and errors, so listeners always get a
				// final Idle carrying the success flag.
				OnStatus(FtpStatusEnum.Idle, "", fileName, 0, position, success);
			}
		}

		private TcpClient OpenDataConnection()
		{
			// 227 Entering Passive Mode (h1,h2,h3,h4,p1,p2)
			string reply = Command("PASV");
			Expect(reply, 227);
			// For "227 Entering Passive Mode (h1,h2,h3,h4,195,80)", this splits the six numbers;
			// the port is 195*256+80 = 50000, and the host numbers are ignored in favour of _host.
			string[] numbers = reply.Substring(reply.IndexOf('(') + 1).TrimEnd(')', '.', ' ').Split(',');
			int port = int.Parse(numbers[4]) * 256 + int.Parse(numbers[5]);
			TcpClient data = new TcpClient(_host, port);
			data.ReceiveTimeout = TimeoutMilliseconds;
			return data;
		}

		private string Command(string command)
		{
			// Each command is blocking: it is written as ASCII with CRLF, and the method then
			// waits for the reply.
			byte[] bytes = Encoding.ASCII.GetBytes(command + "\r\n");
			_control.GetStream().Write(bytes, 0, bytes.Length);
			return ReadReply();
		}

		/// <summary>
		/// Reads one reply; a multi-line reply ("123-" ... "123 text") gives its last line.
		/// </summary>
		private string ReadReply()
		{
			string line = _reader.ReadLine();
			if (line == null) throw new IOException("The server closed the connection.");
			// A dash after the three-digit code marks a multi-line reply; "211-Features" … "211
			// End" returns "211 End".
			if (line.Length > 3 && line[3] == '-')
			{
				string end = line.Substring(0, 3) + " ";
				while (!line.StartsWith(end))
				{
					line = _reader.ReadLine();
					if (line == null) throw new IOException("The server closed the connection.");
				}
			}
			return line;
		}

		private static void Expect(string reply, int code)
		{
			// The reply text becomes the exception message, which Download forwards as "FTP:" +
			// reply.
			if (!reply.StartsWith(code.ToString())) throw new IOException(reply);
		}

		private void Disconnect()
		{
			// _reader is left on the closed stream until Login replaces it.
			if (_control != null) _control.Close();
			_control = null;
		}

		private void OnStatus(FtpStatusEnum status, string info, string fileName, long size, long position, bool success)
		{
			// Handlers run on the worker thread that raised the event, not on the UI thread.
			if (FtpClientStatus != null) FtpClientStatus(this, new FtpClientEventArgs(status, info, fileName, size, position, success));
		}
	}
}
