using System.Net.Sockets;

using System.Windows.Forms;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using VelraNo;


namespace Ftp
{
	/// <summary>
	/// Connection states of an FTP client, from Idle to Disconnecting.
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
}
