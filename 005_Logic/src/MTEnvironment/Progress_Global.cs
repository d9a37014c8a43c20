/*
 * Declares the enums and delegates used for progress reporting and file copying: the event
 * signatures for progress creation, begin, progress and end, the phases those events carry, and
 * the copy callback with its actions and options.
 */
using System;
using System.IO;

namespace MTEnvironment
{

	public enum ProgressTypeEnum
	{
		Download,
		Import,
		Export,
		CheckForUpdates
	}

	
	public enum ModInstalleEnum
	{
		ModExists,
		FileExists
	}

	public enum MapInstalledEnum
	{
		MapExists,
		FileExists
	}

	/// <summary>
	/// Receives the total file size and the bytes transferred so far, and returns whether copying
	/// should go on.
	/// </summary>
	public delegate CopyFileCallbackAction CopyFileCallback(FileInfo source,FileInfo destination,object state,long totalFileSize,long totalBytesTransferred);

	public enum CopyFileCallbackAction {Continue, Cancel, Stop,Quiet}

	/// <summary>
	/// Flags values combine with bitwise OR; All = 0x000B is 0x1 | 0x2 | 0x8.
	/// </summary>
	[Flags]
		public enum CopyFileOptions  { None=0x0,FailIfDestinationExists=0x1,Restartable=0x2,AllowDecryptedDestination=0x0008,All=0x000B}


		public enum GamesEnum
		{CnCGenerals,UnrealTournament,Battlefield};
	public delegate void LogicProgressEvent(object sender,LogicProgressEventArgs e);
	public delegate void ProgressEvent(object sender,ProgressEventArgs e);

	public delegate void ProgressCreationEvent(object sender,ProgressCreationEventArgs e);

	public enum  ProgressCreationEnum
	{
		Check,
		Assign
	}
	public delegate void ProgressBeginEvent(object sender,ProgressBeginEventArgs e);
	
	public enum ProgressEnum
	{
		Sent,
		Received,
	}

	public delegate void ProgressEndEvent(object sender,ProgressEndEventArgs e);
	/// <summary>
	/// RemoteZipFileSystem raises Disconnecting when a file's data ends or stops, and Idle as its
	/// last event.
	/// </summary>
	public enum ProgressEndEnum
	{
		Disconnecting,
		Idle
	}
}
