using System;
using System.Collections;
using System.Data;
using System.Xml;

namespace Mods
{
	/// <summary>
	/// Manages an installed xml file, which contains mod-names and the files
	/// that are being used. 
	/// 
	/// Add,remove is simple, but since the file is used for loggin, all modification 
	/// is handled by this class. So dont make tampering attempts.
	/// </summary>
	public class InstalledFileHandler
	{
		private ArrayList _installedModList;
		private string _filePath;
			
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="filePath">path of the installed file</param>
		public InstalledFileHandler(String filePath)
		{
			VelraNo.LogMT.Instance.Send("InstalledFileHandler constructor called ", "InstalledFileHandler");
			_filePath = filePath;
			Import();			
		}

		/// <summary>
		/// Import the installed file into a DataSet then into the local list.
		/// If the xml file isn't valid an exception is thrown.
		/// </summary>
		public void Import()
		{	
			VelraNo.LogMT.Instance.Send("Importing installed file: " + _filePath, "InstalledFileHandler");
			// A missing file with a readable .swp beside it means a save stopped after the write
			// but before the rename, so the .swp is used; otherwise an empty file is written.
			if (!System.IO.File.Exists(_filePath))
			{
				if (System.IO.File.Exists(_filePath + ".swp") && ModsControl.IsXMLLegalFile(_filePath + ".swp"))
				{
					//just swap to the new file
					System.IO.File.Move(_filePath + ".swp", _filePath);
				}
				else
				{
					Export();
				}
			}
			
			DataSet data = new DataSet();
			_installedModList = new ArrayList();
			try
			{	
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are refused and no external resolver is used, so the file cannot pull in
				// outside content.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(_filePath, settings))
				{
					data.ReadXml(reader, System.Data.XmlReadMode.ReadSchema);
				}

				foreach(System.Data.DataTable table in data.Tables)
				{					
					ArrayList files = new ArrayList();
					
					foreach( System.Data.DataRow row in table.Rows )
						files.Add((string)row.ItemArray[0]);

					InstalledNode node  = new InstalledNode(table.TableName,files);
					_installedModList.Add(node);
				}

			}
			catch(Exception e)
			{
				// Unlike the index handlers, a file that cannot be read is left as it is and only
				// an exception is thrown.
				throw new Exception("Invalid installed file! \n" + e.Message);
			}

		}

		/// <summary>
		/// Export and overwrites or creates the installed file in an ordinary manner.
		/// </summary>
		public void Export()
		{
			DataSet data = new DataSet();
			if( _installedModList != null)
			{
				foreach(InstalledNode node in _installedModList)
				{
					DataTable table = new DataTable(node.Name);
					table.Columns.Add("filename");

					string[] files = node.Files;
					string[] row = new string[1];
					for(int i=0 ;i< files.Length ; i++)
					{
						row[0] = files[i];
						table.Rows.Add(row);
					}

					data.Tables.Add(table);
				}
			}
			
			try
			{
				// Writes to .swp first and swaps it in only if it reads back as legal XML, so the
				// old file survives a failed write. If the check fails, the .swp stays and the old
				// file is kept.
				data.WriteXml(_filePath + ".swp", System.Data.XmlWriteMode.WriteSchema);
				if (ModsControl.IsXMLLegalFile(_filePath + ".swp"))
				{
					System.IO.File.Delete(_filePath);
					System.IO.File.Move(_filePath + ".swp", _filePath);
				}
			}
			catch(Exception e)
			{
				throw new Exception("No installed file is set! \n" + e.Message);
			}
		}


		/// <summary>
		/// Adds the mod to this filehandler.
		/// Throws an exception if a mod with the same name or one of its files already exists.
		/// </summary>
		/// <param name="mod"></param>
		public void notifyAdd(InstalledNode mod)
		{
			try
			{	
				if(modConflictExist(mod))throw new Exception(mod.Name + " exists");
				if(filesConflictExist(mod))throw new Exception("One of the files exists");
			}
			catch(Exception e)
			{ 
				throw new Exception(e.Message);
			}

			// If we are here it will be okey to install the mod!
			_installedModList.Add(mod);
		}

		/// <summary>
		/// Controlls that the mod doesnt exist already in the files
		/// This ensures that the filehandler is in good order.
		/// </summary>
		/// <param name="mod"> The mod to be installed. </param>
		/// <returns> Returns true if a mod with the same name already exist.</returns>
		public bool modConflictExist(InstalledNode mod)
		{
			foreach( InstalledNode node in _installedModList )
			{
				if( mod.Name == node.Name) return true;
			}
			return false;
		}

		/// <summary>
		/// Controlls that the files of the mod dont exist already in the files
		/// This ensures that the filehandler is in good order.
		/// </summary>
		/// <param name="mod"> The mod to be installed. </param>
		/// <returns> Returns true if at least one of the files that
		/// the mod uses already exist.</returns>
		public bool filesConflictExist(InstalledNode mod)
		{
			foreach( InstalledNode node in _installedModList )
			{
				// Compares every file of every installed mod with every new file, so the cost
				// grows with both counts; exact string match only, so case or path differences are
				// not caught.
				foreach(string file in node.Files)
					foreach (string file2 in mod.Files)
						if (file2==file) return true;
			}
			return false;
		}

		/// <summary>
		/// NotifyRemove removes the InstalledNode(mod) from the filehandler.
		/// </summary>
		/// <param name="modName"></param>
		public void notifyRemove(string modName)
		{
			if( _installedModList == null) return;
			
			for (int n = 0; n<_installedModList.Count ; n++)
			{
				if( ((InstalledNode) _installedModList[n]).Name == modName)
				{
					_installedModList.RemoveAt(n);
					Export();
					return;
				}
			}	

		}
		
		/// <summary>
		/// Returns a list of the installed mods.
		/// </summary>
		public string[] InstalledModList
		{
			get
			{
				if(_installedModList == null || _installedModList.Count == 0 ) return new string[0];
				String[] modlist = new String[_installedModList.Count];
				int i=0;
				foreach(InstalledNode mod in _installedModList)
				{
					modlist[i++] = mod.Name;
				}
				return(modlist);
			}
		}

		/// <summary>
		/// Return a InstalledNode object by the mods displayname 
		/// </summary>
		/// <param name="modName"></param>
		/// <returns></returns>
		public InstalledNode GetInstalledMod(string modName)
		{
			// Returns the stored node itself, or null if there is no match.
			foreach( InstalledNode node in _installedModList)
			{
				if( node.Name == modName) return node;  
			}
			return null;
		}

		/// <summary>
		/// Hands out the live list, so changes made through it skip the conflict checks.
		/// </summary>
		public ArrayList InstalledModListAsArrayList 
		{
			get
			{
				return this._installedModList;
			}			
		}	
	
	}
}
