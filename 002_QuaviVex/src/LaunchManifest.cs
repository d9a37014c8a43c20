/*
 * Keeps an in-memory list of LaunchInfo records, read from an XML file when the single shared
 * instance is first requested through Instance. Lookups scan the list for the first record whose
 * Key matches. WriteNewLaunchManifest replaces the file on disk but not the in-memory list, so new
 * records are seen only after ReloadLaunchManifest.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace QuaviVex
{
	public class LaunchManifest
	{
		private const string kLaunchManifestFilename = "launchmanifest.xml";
		private static LaunchManifest s_instance;
		private static readonly object s_instanceLock = new object();
		private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(ArrayList), new Type[]{typeof(LaunchInfo)});

		private object       m_thisLock = new object();
		private ArrayList    m_records  = new ArrayList();

		private LaunchManifest()
		{
			s_instance = this;
			LoadLaunchManifestFromFile(kLaunchManifestFilename);
		}

		#region Public methods

		public static LaunchManifest Instance
		{
			get
			{
				lock (s_instanceLock)
				{
					if (s_instance == null)
					{
						s_instance = new LaunchManifest();
					}

					return s_instance;
				}
			}
		}

		/// <summary>
		/// Returns true with the first record whose key matches. When nothing matches, launchInfo
		/// is null and the result is false.
		/// </summary>
		public bool LaunchInfoExists(string key, out LaunchInfo launchInfo)
		{
			lock (m_thisLock)
			{
				launchInfo = null;
				foreach( LaunchInfo info in m_records ) 
				{
					if( info.Key == key )
					{
						launchInfo = info;
						return true;
					}
				}
				return false;
			}
		}

		// Get the launch information stored for a game
		public LaunchInfo GetLaunchInfo(string szKey)
		{
			lock (m_thisLock)
			{
				foreach( LaunchInfo info in m_records ) 
				{
					if( info.Key == szKey )
					{
						return info;
					}
				}
				return null;
			}
		}

		public void ReloadLaunchManifest()
		{
			LoadLaunchManifestFromFile(kLaunchManifestFilename);
		}

		public bool WriteNewLaunchManifest(ArrayList list)
		{
			bool fResult = false;
			// An empty list is never written, so the existing file is left as it is and false is
			// returned.
			if (list.Count > 0)
			{
				lock (m_thisLock)
				{
					try 
					{
						using (TextWriter writer = new StreamWriter(kLaunchManifestFilename))
						{
							s_serializer.Serialize(writer, list);
						}
						// Set only after the writer is closed, so a failed write or close returns
						// false.
						fResult = true;
					}
					catch(System.Exception) {}
				}
			}
			return fResult;
		}
		#endregion

		#region Private methods

		private void LoadLaunchManifestFromFile(string szFile) 
		{
			lock (m_thisLock)
			{
				if ( File.Exists(kLaunchManifestFilename) )
				{
					StreamReader reader = new StreamReader(kLaunchManifestFilename);
					try 
					{
						// If the file is missing or cannot be parsed, the previously loaded
						// records stay in place.
						m_records = (ArrayList) s_serializer.Deserialize(reader);
					}
					catch (System.Exception) {}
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

		#endregion
	}
}
