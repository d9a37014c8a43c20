/*
 * Treats a local zip archive as a remote file system, adding files to it and extracting entries
 * from it on worker threads. Writing keeps one ZipOutputStream in zos, which Init creates on the
 * first CopyToRFS and Finalize closes once LastFile is set or on termination. Callers must
 * therefore add files one after another and set LastFile before the call for the final file.
 * Reading opens the archive anew for each CopyFromRFS, GetFiles and GetFileSize call. Progress,
 * errors and cancellation flow through the progress and error event handlers and the shared
 * _bTerminate flag.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Ftp;
using VelraNo;

namespace RFS
{
	public delegate void RFSErrorEvent(object sender,RFSErrorArgs e);

	
	public class RemoteZipFileSystem : RemoteFileSystemBase
	{
		#region Class Variables of 'private' access
		
		/// <summary>
		/// Checked by both the zip and the unzip loops; neither one resets it.
		/// </summary>
		private bool _bTerminate=false;

		/// <summary>
		/// Null between archives; while it is non-null, each CopyToRFS appends entries to the same
		/// open archive.
		/// </summary>
		private ZipOutputStream zos=null;
		/// <summary>
		/// An empty string means no archive is set: GetFiles returns null, GetFileSize returns -1
		/// and extraction throws.
		/// </summary>
		private string _remoteZipFile="";
		/// <summary>
		/// Read after each file is written; when true, the archive is closed after that file.
		/// </summary>
		private bool _lastFile=false;
		
		#endregion Class Variables of 'private' access


		#region Constructors
		
		public RemoteZipFileSystem(string remoteZipFilePath)
		{
			// Only stores the path; no file is touched until Init or a read.
			_remoteZipFile=remoteZipFilePath;
		}

		#endregion Constructors


		#region Asynchronous Methods

		// The method that initiates the asynchronous call.
		private IAsyncResult BeginCopyToRFS(string filePath, AsyncCallback callback)
		{
			// DoCopyToRFS runs on a thread-pool thread, and AsyncCopyToRFS is called when it ends.
			CopyToCallback caller = new CopyToCallback(this.DoCopyToRFS);
			return caller.BeginInvoke(filePath,callback,null);
		}

		// The method that completes the asynchronous call.
		private void AsyncCopyToRFS(IAsyncResult ar)
		{
			try
			{
				// EndInvoke completes the call; any exception it rethrows is dropped, so callers
				// learn results only from events.
				CopyToCallback caller = (CopyToCallback) ((System.Runtime.Remoting.Messaging.AsyncResult) ar).AsyncDelegate;
				caller.EndInvoke(ar);
			}
			catch
			{
			}
		}

		// The method that performs the asynchronous call.
		private string DoCopyToRFS(string filePath)
		{
			LogMT.Instance.Send("CopyToRFS "+filePath+" file...","ZIP");
			// Raised before the null check, so listeners may receive a null name.
			ProgressCreationEventHandler(this,new MTEnvironment.ProgressCreationEventArgs(MTEnvironment.ProgressCreationEnum.Check,filePath,true));
			if(filePath==null)
			{
				LogMT.Instance.Send("No files to compress","ZIP");
				ErrorEventHandler(this,new RFSErrorArgs("No files to compress","Unknown file"));
				return null;
			}

			 FileStream fs=null;
			
			try
			{   
				LogMT.Instance.Send("Create "+_remoteZipFile.ToString()+" output zip stream ","ZIP");
				if(zos==null)
				{	
					try
					{
						
						// Only the first file of an archive reaches here; "mods\x.big" is reported
						// as "x.big".
						ProgressCreationEventHandler(this,new MTEnvironment.ProgressCreationEventArgs(MTEnvironment.ProgressCreationEnum.Assign,filePath.Substring(filePath.LastIndexOf("\\")+1),true));
						this.Init();
						
					}
					catch(Exception ex)
					{
						LogErr.Instance.SendException(ex);
						ErrorEventHandler(this,new RFSErrorArgs("No zip archive is set for"+_remoteZipFile+" !!!"+ex.Message,_remoteZipFile));
						// An Init failure returns this message instead of a file name.
						return "No zip archive is set for"+_remoteZipFile+" !!!";
					}
				}
				
				ZipEntry entry;
				try
				{
					// For "Data/INI/a.ini", directory entries "Data/" and then "Data/INI/" are
					// added before the file entry.
					string fileName = filePath.Substring(filePath.LastIndexOf("\\")+1);
					string subFolders = "";
					while(fileName.IndexOf("/")!=-1)
					{
						subFolders+=fileName.Substring(0,fileName.IndexOf("/")+1);
						entry = new ZipEntry(subFolders);
                    	fileName = fileName.Substring(fileName.IndexOf("/")+1);
						zos.PutNextEntry(entry);
					}

					// The entry keeps the slashes, so the file lands at "Data/INI/a.ini" inside
					// the archive.
					entry = new ZipEntry(filePath.Substring(filePath.LastIndexOf("\\")+1) );

					zos.PutNextEntry(entry);

				
					
					LogMT.Instance.Send("set "+filePath.Substring(filePath.LastIndexOf("\\")+1)+" file stream","ZIP");
					// Forward slashes are turned back into backslashes to open the source on disk.
					fs = System.IO.File.OpenRead(filePath.Replace("/","\\"));
					ProgressBeginEventHandler(this,new MTEnvironment.ProgressBeginEventArgs(fs.Name.Substring(fs.Name.LastIndexOf("\\")+1),entry.Name,fs.Length,0,true));
				
				
					byte[] buffer = new byte[1024];
					int readInt=0;
				
					while((readInt = fs.Read(buffer,0,buffer.Length))>0)
					{
						// Stopping mid-file closes the archive with the bytes written so far,
						// because Finalize runs with LastFile forced true.
						if(_bTerminate)
						{
							ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Disconnecting,filePath.Substring(filePath.LastIndexOf("\\")+1),"Zipping terminated ",fs.Position,false));
							LogMT.Instance.Send("Close file stream...","RemoteZipFileSystem");
							fs.Close();
							LogMT.Instance.Send("call Finalize(), set LastFile to true","RemoteZipFileSystem");
							LastFile=true;
							Finalize();
						
							LogMT.Instance.Send("Zipping to "+_remoteZipFile+" finished","RemoteZipFileSystem");
							ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Idle,filePath.Substring(filePath.LastIndexOf("\\")+1),"Zipping terminated ",-1,false));
							return filePath.Substring(filePath.LastIndexOf("\\")+1);
						}
						zos.Write(buffer,0,readInt);
						
						// One event per 1024-byte chunk, carrying position and length.
						ProgressEventHandler(this,new MTEnvironment.ProgressEventArgs(MTEnvironment.ProgressEnum.Received,fs.Name.Substring(fs.Name.LastIndexOf("\\")+1),"Zipping ",fs.Position,fs.Length,true));


					}
				
					LogMT.Instance.Send("finish writing "+filePath+" to zip. close file stream","ZIP");
					
					ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Disconnecting,fs.Name.Substring(fs.Name.LastIndexOf("\\")+1) ,"Finish zipping ",fs.Position,true));
				
					fs.Close();
				
				}
				catch(Exception ex)
				{
					if(fs!=null)
					{
						fs.Close();
					}
					LogErr.Instance.SendException("Failed to write data to ",ex);
					ErrorEventHandler(this,new RFSErrorArgs("Failed to write data to "+_remoteZipFile,_remoteZipFile));
					// On a write failure the archive path is returned in place of the file name,
					// and zos is left as it was.
					return _remoteZipFile;
				}	

				// Runs only after a file has been fully written.
				if(LastFile)
				{
					Finalize();
				}
			}
			catch(Exception ex)
			{
				LogErr.Instance.SendException("Failed to create zip file\n",ex);
				ErrorEventHandler(this,new RFSErrorArgs("Failed to create zip file",filePath.Substring(filePath.LastIndexOf("\\")+1)));
				ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Idle,filePath.Substring(filePath.LastIndexOf("\\")+1),"Error in zip file",-1,false));
				if(fs!=null)
				{
					LogMT.Instance.Send("Close file stream...","RemoteZipFileSystem");
					fs.Close();
				}
				// Any other failure returns an empty string.
				return "";
			}
			
			ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Idle,filePath.Substring(filePath.LastIndexOf("\\")+1),"Zipping finished ",-1,true));
			
			// Success returns the part after the last backslash; Disconnecting was raised earlier
			// and Idle just above.
			return filePath.Substring(filePath.LastIndexOf("\\")+1);
		}

		// The method that initiates the asynchronous call.
		private IAsyncResult BeginCopyFromRFS(string fileNameOnZip, string targetDirectory, AsyncCallback callback)
		{
			CopyFromCallback caller = new CopyFromCallback(this.DoCopyFromRFS);
			return caller.BeginInvoke(fileNameOnZip,targetDirectory,callback,null);
		}

		// The method that completes the asynchronous call.
		private void AsyncCopyFromRFS(IAsyncResult ar)
		{
			try
			{
				CopyFromCallback caller = (CopyFromCallback) ((System.Runtime.Remoting.Messaging.AsyncResult) ar).AsyncDelegate;
				caller.EndInvoke(ar);
			}
			catch(Exception ex)
			{
				ErrorEventHandler(this,new RFSErrorArgs(ex.Message,_remoteZipFile));
			}
		}

		// The method that performs the asynchronous call.
		private string DoCopyFromRFS(string fileNameOnZip,string targetDirectory)
		{
			LogMT.Instance.Send("CopyFromRFS zip file: "+fileNameOnZip,"ZIP");
			// Raised even when no archive is set and the method throws.
			ProgressCreationEventHandler(this,new MTEnvironment.ProgressCreationEventArgs(MTEnvironment.ProgressCreationEnum.Check,fileNameOnZip,true));

			// This failure throws instead of raising ErrorEventHandler. When run asynchronously,
			// AsyncCopyFromRFS reports the exception through ErrorEventHandler.
			if(_remoteZipFile=="")
			{
				LogMT.Instance.Send("EXCEPTION","ZIP");
				LogMT.Instance.Send("No zip archive is set!","ZIP");
				LogMT.Instance.Send("CopyFromRFS end!","ZIP");
				throw new Exception("No zip archive is set!");
			}


			FileStream inFs=null;
			ZipInputStream zs=null;
			ZipEntry entry;
			
			
			// Bytes extracted from the matched entry; it feeds every progress and end event.
			int bytecount=0;
			FileStream outFs=null;
			int bufferSize=2048;
			byte[] buffer=new byte[bufferSize];

			try
			{
				
				ProgressCreationEventHandler(this,new MTEnvironment.ProgressCreationEventArgs(MTEnvironment.ProgressCreationEnum.Assign,fileNameOnZip,true));

				LogMT.Instance.Send("Open file "+_remoteZipFile+" for reading "+fileNameOnZip,"ZIP");
				// Each call reads the archive from the start, because ZipInputStream walks entries
				// in order.
				inFs = File.OpenRead(_remoteZipFile);
				LogMT.Instance.Send("Get zip stream of "+_remoteZipFile,"ZIP");
				zs = new ZipInputStream(inFs);
				LogMT.Instance.Send("Loop on entries in "+_remoteZipFile+" for "+fileNameOnZip,"ZIP");
			

				while ((entry = zs.GetNextEntry()) != null) 
				{  
					// Names are matched case-insensitively; only the first match is extracted,
					// then the break below ends the scan.
					if (entry.Name.ToLower()==fileNameOnZip.ToLower()) 
					{  
						// Checked before any directory is created; an escaping name throws into
						// the catch and is reported as a failed extraction.
						if(!IsInsideDirectory(targetDirectory,fileNameOnZip))
						{
							throw new Exception("Entry "+entry.Name+" points outside of "+targetDirectory);
						}

						// For "Maps/Desert/m.ini" and target "T", this creates "T\Maps" and
						// "T\Maps\Desert" and leaves fileNameOnZip as "m.ini".
						while (fileNameOnZip.IndexOf("/")!=-1)
						{
							targetDirectory += "\\"+fileNameOnZip.Substring(0 ,fileNameOnZip.IndexOf("/"));

							if(!Directory.Exists(targetDirectory))
							{
								Directory.CreateDirectory(targetDirectory);  
							}
							fileNameOnZip=fileNameOnZip.Substring(fileNameOnZip.IndexOf("/")+1);
						
						}

						ProgressBeginEventHandler(this,new MTEnvironment.ProgressBeginEventArgs(fileNameOnZip,fileNameOnZip,entry.Size,0,true));

						LogMT.Instance.Send("Entry "+entry.Name+" found in "+_remoteZipFile,"ZIP");

						// An existing final file is deleted here, before any data is read.
						if(File.Exists(targetDirectory+"\\"+fileNameOnZip))
						{
							LogMT.Instance.Send("File: "+targetDirectory+@"\"+fileNameOnZip+" found, deleting file","ZIP");
							File.Delete(targetDirectory+@"\"+fileNameOnZip);

						}
						
						// Stopping here leaves no .swp, since none has been created yet.
						if(_bTerminate)
						{
							ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Disconnecting,fileNameOnZip,"Unzip terminated ",bytecount,false));

							LogMT.Instance.Send("Close zip stream...","RemoteZipFileSystem");
							zs.Close();
							LogMT.Instance.Send("Close zip file...","RemoteZipFileSystem");
							inFs.Close();
							LogMT.Instance.Send("Unzip from "+fileNameOnZip+" finished","RemoteZipFileSystem");
							ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Idle,fileNameOnZip,"Unzip terminated ",bytecount,false));
							return fileNameOnZip;
						}


						LogMT.Instance.Send("Creating: "+targetDirectory+@"\"+fileNameOnZip+".swp","ZIP");
						// Data goes into a .swp that is renamed only after the whole entry has
						// been read.
						outFs = File.Create(targetDirectory+@"\"+fileNameOnZip.Replace("/","\\")+".swp");

						
						bufferSize = 2048;
						buffer = new byte[bufferSize];

									

						LogMT.Instance.Send("Reading data from zip for "+entry.Name,"ZIP");

						while (true) 
						{
							if(_bTerminate)
							{
								ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Disconnecting,fileNameOnZip,"Unzip terminated ",bytecount,false));
								

								LogMT.Instance.Send("Close file stream...","RemoteZipFileSystem");
								outFs.Close();
								LogMT.Instance.Send("Close zip stream...","RemoteZipFileSystem");
								zs.Close();
								LogMT.Instance.Send("Close zip file...","RemoteZipFileSystem");
								inFs.Close();
								LogMT.Instance.Send("Unzip from "+fileNameOnZip+" finished","RemoteZipFileSystem");

								ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Idle,fileNameOnZip,"Unzip terminated ",bytecount,false));
								return fileNameOnZip;
							}
							// bufferSize is reused as the count read; 0 marks the end of the
							// entry's data.
							if ((bufferSize=zs.Read(buffer,0,buffer.Length)) > 0) 
							{
								bytecount+=bufferSize;
								outFs.Write(buffer,0,bufferSize);
							}
							else
							{ 
								outFs.Close();
								break;
							}

							ProgressEventHandler(this,new MTEnvironment.ProgressEventArgs(MTEnvironment.ProgressEnum.Received,fileNameOnZip,"UnZip ",bytecount,entry.Size,true));
						}

						break;
					}
				} // end while

				// Also reached when no entry matches: no .swp exists, the rename is skipped, and
				// the name is still returned.
				ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Disconnecting,fileNameOnZip,"Unzip finished ",bytecount,true));

				// By this point targetDirectory includes the subfolders and fileNameOnZip is only
				// the leaf name.
				if(File.Exists(targetDirectory+@"\"+fileNameOnZip.Replace("/","\\")+".swp"))
					File.Move(targetDirectory+@"\"+fileNameOnZip.Replace("/","\\")+".swp",targetDirectory+@"\"+fileNameOnZip.Replace("/","\\"));
			
				LogMT.Instance.Send("Close zip stream...","ZIP");
				zs.Close();
				LogMT.Instance.Send("Close zip file...","ZIP");
				inFs.Close();
				
				LogMT.Instance.Send("End downloading "+fileNameOnZip,"ZIP");
				ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Idle,fileNameOnZip,"Unzip finished ",bytecount,true));

			}
			catch(Exception ex)
			{
				LogErr.Instance.SendException("Failed to read "+fileNameOnZip+" from "+_remoteZipFile+" error: ",ex);
				ErrorEventHandler(this,new RFSErrorArgs("Failed to extract "+fileNameOnZip,fileNameOnZip));

				if(outFs!=null)
				{
					outFs.Close();
				}
				if(zs!=null)
				{
					LogMT.Instance.Send("Close zip stream...","RemoteZipFileSystem");
					zs.Close();
				}
				if(inFs!=null)
				{
					LogMT.Instance.Send("Close zip file...","RemoteZipFileSystem");
					inFs.Close();
				}
				ProgressEndEventHandler(this,new MTEnvironment.ProgressEndEventArgs(MTEnvironment.ProgressEndEnum.Idle,fileNameOnZip,"Error in zip file",-1,false));

				// Failure returns an empty string.
				return "";
			}

			return(fileNameOnZip);
		}

		private static bool IsInsideDirectory(string baseDirectory, string entryName)
		{
			// The trailing backslash keeps a sibling such as "T2" from matching base "T".
			string baseFull = Path.GetFullPath(baseDirectory+"\\");
			// GetFullPath resolves "..", so base "T" with "../x.ini" resolves outside "T\" and
			// gives false.
			string targetFull = Path.GetFullPath(baseDirectory+"\\"+entryName.Replace("/","\\"));
			return targetFull.StartsWith(baseFull,StringComparison.OrdinalIgnoreCase);
		}


		#endregion Asynchronous Methods

		#region Class Properties

		public override bool Terminate 
		{
			get{return _bTerminate;}
			set{_bTerminate=value;}
		}


		#endregion


		#region Override Base Methods


		public override void Init()
		{
			// Create truncates an existing file, so no bytes of an older, larger archive stay.
			zos = new  ZipOutputStream(System.IO.File.Open(_remoteZipFile,FileMode.Create));
		}


		public override void Finalize()
		{
			LogMT.Instance.Send("finish writing to "+_remoteZipFile+". close zip stream","ZIP");
			// Requires an open zos; Close writes the archive's central directory, and setting zos
			// to null makes the next CopyToRFS start a new archive through Init.
			zos.CloseEntry();
			zos.Close();	
			zos = null;
		}


		/// <summary>
		/// Returns at once; the outcome is reported only through events.
		/// </summary>
		public override void CopyToRFS(string filePath)
		{
			// Create the callback to execute when the asynchronous call completes.
			AsyncCallback cb = new AsyncCallback(this.AsyncCopyToRFS);
			// Begin the asynchronous operation.
			this.BeginCopyToRFS(filePath,cb);

		}
		/// <summary>
		/// Returns at once; extraction runs on a worker thread, and its exceptions are reported by
		/// AsyncCopyFromRFS.
		/// </summary>
		public override void CopyFromRFS(string fileNameOnRFS,string targetDirectory, bool resume)
		{
			// Create the callback to execute when the asynchronous call completes.
			AsyncCallback cb = new AsyncCallback(this.AsyncCopyFromRFS);
			// Begin the asynchronous operation.
			this.BeginCopyFromRFS(fileNameOnRFS,targetDirectory,cb);
		}

		/// <summary>
		/// Returns entry names in archive order, or null when no path is set or the archive cannot
		/// be opened; a read error keeps the names gathered so far.
		/// </summary>
		public override String[] GetFiles()
		{
			if(_remoteZipFile=="")
			{
				return null;
			}

			ZipInputStream zs=null;
			try
			{
				zs = new ZipInputStream(System.IO.File.OpenRead(_remoteZipFile));
			}
			catch(Exception)
			{
				return null;
			}
			string fileList="";

			try
			{
				ZipEntry entry;
				entry = zs.GetNextEntry();

				while(entry!=null)
				{
					fileList+=entry.Name+";";
					entry = zs.GetNextEntry();
				}

			}
			catch(Exception)
			{
			}
			// Removes the trailing ';'. An empty archive yields an array holding one empty string.
			if(fileList.Length>0)
				fileList=fileList.Remove(fileList.Length-1,1);
			String[] arr=fileList.Split(';');
			zs.Close();
			return arr;
		}

		/// <summary>
		/// Unlike extraction, the name match is exact and case-sensitive; -1 means no path is set,
		/// the archive cannot be opened, or no entry matches.
		/// </summary>
		public override Int64 GetFileSize(String filename)
		{
			if(_remoteZipFile=="")
			{
				return -1;
			}
			ZipInputStream zs=null;
			try
			{
				zs = new ZipInputStream(System.IO.File.OpenRead(_remoteZipFile));
			}
			catch(Exception)
			{
				return -1;
			}

			ZipEntry entry;
			while((entry=zs.GetNextEntry())!=null)
			{
				if(entry.Name==filename)
				{
					zs.Close();
					return (entry.Size);
				}
			}
            
			zs.Close();
			return -1;
		}


		#endregion Override Base Methods

		#region Properties

		public override bool LastFile 
		{
			get
			{
				return _lastFile;
			}
			set
			{
				_lastFile=value;
			}
		}

		#endregion Properties

		#region Async Delegates

		/// <summary>
		/// Delegate signatures that let BeginInvoke run DoCopyFromRFS and DoCopyToRFS
		/// asynchronously.
		/// </summary>
		private delegate string CopyFromCallback(string fileNameOnZip,string targetDirectory);
		private delegate string CopyToCallback(string filePath);
	
		#endregion Async Delegates

	}
}
