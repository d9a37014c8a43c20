using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace QuaviVex
{
	/// <summary>
	/// Rewrites the whole XML file after every change; relative file names resolve against the
	/// current directory.
	/// </summary>
	public class DownloadManifest {
	
		private const string legacyDownloadManifestFilename = "downloadmanifest";
		private const string downloadManifestFilename = "downloadmanifest.xml";
		private const string unreadableDownloadManifestFilename = "downloadmanifest.xml.bak";
		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ArrayList), new Type[]{typeof(ContentInfo)});
		private static readonly object instanceLock = new object();

		private static DownloadManifest instance = null;

        private ArrayList records = null;
        public ArrayList Records { get { return records; } }


		public DownloadManifest() {
			// Any construction becomes the shared instance, replacing one created earlier.
			instance = this;

			// create the initial record list
			records = new ArrayList();
			
			// load the download manifest from the file
			LoadDownloadManifestFromFile();
		}

		public static DownloadManifest GetInstance() {
			lock (instanceLock) {
				if (instance == null) {
					instance = new DownloadManifest();
				}
				return instance;
			}
		}
		
		// remove the record corresponding to specified key in the download manifest
		public bool DeleteRecord( string key )
		{
			lock(this) 
			{
				foreach( ContentInfo info in records ) 
				{
					if( info.Key.Equals( key ) )
					{
						// Removing inside the foreach is only valid because the method returns at
						// once; continuing the loop would throw.
						records.Remove( info );
						SaveDownloadManifestToFile();
						return true;
					}
				}
			}
			return false;
		}

		// determines if a record with the key exists in the manifest
		public bool CheckRecordExists( string key ) 
		{
			lock(this) 
			{
				foreach( ContentInfo info in records ) 
				{
					if( info.Key.Equals( key ) )
					{
						return true;
					}
				}
			}
			return false;	
		}

		// update the manifest file with the record info
		public void UpdateRecord( string key, ContentInfo info ) 
		{
			lock(this) 
			{
				// The lock is re-entrant, so DeleteRecord can take it again; the replacement goes
				// to the end of the list.
				DeleteRecord( key );
				records.Add( info );
				SaveDownloadManifestToFile();
			}
		}

		public ContentInfo GetRecordInfo( string key ) 
		{
			lock(this) 
			{
				foreach( ContentInfo info in records ) 
				{
					if( info.Key.Equals( key ) )
					{
						return info;
					}
				}
			}
			return null;
		}
		
		// load the download manifest from the legacy file (downloadmanifest)
		private void LoadDownloadManifestFromLegacyFile() 
		{
			string line = string.Empty;
			StreamReader reader = new StreamReader( legacyDownloadManifestFilename );
			try
			{
				while ((line = reader.ReadLine()) != null)
				{
					ContentInfo info = new ContentInfo();
					// Legacy lines read key,author,version,website[,name]; "k,a,1.0,site" gives
					// Name "Unknown". Commas after the fourth stay in the name. A line with fewer
					// than three commas, such as a blank one, is skipped.
					int index1 = line.IndexOf(",");
					int index2 = line.IndexOf(",", index1 + 1);
					int index3 = line.IndexOf(",", index2 + 1);
					int index4 = line.IndexOf(",", index3 + 1);
					if (index2 == -1 || index3 == -1)
					{
						continue;
					}
					
					info.Key = line.Substring(0, index1);
					info.Author = line.Substring(index1+1, index2-index1-1);
					info.Version = line.Substring(index2+1, index3-index2-1);
					
					if (index4 != -1)
					{
						info.Website = line.Substring(index3+1, index4-index3-1);
						info.Name = line.Substring(index4+1, line.Length-index4-1);
					}
					else 
					{
						info.Website = line.Substring(index3 + 1, line.Length - index3-1);
						info.Name = "Unknown";
					}
					
					records.Add(info);
				}
			}
			catch(System.Exception) {}
			reader.Close();
		}

		// load the download manifest from the file
		private void LoadDownloadManifestFromFile() 
		{
			lock(this) 
			{
				// The legacy file wins over an existing XML file; once converted and deleted,
				// later starts read the XML.
				if (File.Exists(legacyDownloadManifestFilename))
				{
					try 
					{
						LoadDownloadManifestFromLegacyFile();
						SaveDownloadManifestToFile();
						File.Delete(legacyDownloadManifestFilename);
					} 
					catch (System.Exception) {}
				} 
				else if (File.Exists(downloadManifestFilename)) 
				{
					TextReader reader = new StreamReader(downloadManifestFilename);
					try 
					{
						records = (ArrayList)serializer.Deserialize(reader);
					}
					catch (System.Exception)
					{
						// An unreadable manifest is kept aside, so the next save does not lose its
						// records.
						File.Copy(downloadManifestFilename, unreadableDownloadManifestFilename, true);
					}
					finally 
					{
						if(reader != null) 
						{
							reader.Close();
						}
					}
				}
			}
		}
		
		// save the download manifest to the file
		private void SaveDownloadManifestToFile() 
		{
			lock(this) 
			{
				try 
				{
					using (TextWriter writer = new StreamWriter(downloadManifestFilename))
					{
						serializer.Serialize(writer, records);
					}
				}
				catch(System.Exception) {}
			}
		}
	} 
}
