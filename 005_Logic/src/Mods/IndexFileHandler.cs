using System;
using System.Collections;
using System.Data;
using System.Xml;

namespace Mods
{
	/// <summary>
	/// Manages a index file, import/export, and controlling posibilities for mod removal 
	/// and index update.
	/// OBS: Everyting must be initiated to work.
	/// </summary>
	public class IndexFileHandler
	{
		/// <summary>
		/// Column order written by Export: filename first, then url. Import reads by these
		/// positions, so the two must stay in step.
		/// </summary>
		private const int columnIndex_ModZipFile = 0;
		private const int columnIndex_ModUrl = 1;
		private string _filePath;
		private ArrayList _indexModList;
		private bool _fileIsNew;

		/// <summary>
		/// Constructor to create a handler that manages installed mods in a user index file.
		/// The index file holds the indexobjects that create displaynames for mods. 
		/// </summary>
		/// <param name="filePath">path for the index file</param>
		/// <param name="overwriteExistingFile">overwrite an existing file(will be deleted)</param>
		public IndexFileHandler(string filePath, bool overwriteExistingFile)
		{
			VelraNo.LogMT.Instance.Send("IndexFileHandler constructor called ", "IndexFileHandler");
			_filePath = filePath;
			if(overwriteExistingFile){ 
				Export();
			}
			Import();
		}

		/// <summary>
		/// Imports the index file into the list of index nodes.
		/// </summary>
		public void Import()
		{
			VelraNo.LogMT.Instance.Send("Importing index file: " + _filePath, "IndexFileHandler");
			// A missing file is first written out empty, so the read below always has a file to
			// open, and IsFileNew reports it.
			_fileIsNew = false;
			if (!System.IO.File.Exists(_filePath)){ 
				Export();
				_fileIsNew = true;
			}
			DataSet data = new DataSet();
			_indexModList = new ArrayList();			
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are refused and no external resolver is used, so the index file cannot pull
				// in outside content.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(_filePath, settings))
				{
					data.ReadXml(reader, System.Data.XmlReadMode.ReadSchema);
				}
				
				// Each mod is stored as its own table named after the display name, and only its
				// first row is read.
				foreach(System.Data.DataTable table in data.Tables)
				{
					IndexNode newNode =
						new IndexNode(table.TableName
										,table.Rows[0].ItemArray[columnIndex_ModZipFile].ToString()
										,table.Rows[0].ItemArray[columnIndex_ModUrl].ToString());

					_indexModList.Add(newNode);
				}
				
			}
			catch(Exception e)
			{
				// A file that cannot be read is replaced by the current list (empty at this
				// point), so the next Import succeeds but the old entries are lost.
				Export();
				throw new Exception("Invalid index file! \n Error: " + e.Message);
			}

		}

		/// <summary>
		/// Exports the list of index nodes into a index file or overwrites an
		/// already existing one.
		/// </summary>
		public void Export()
		{
			// With a null list this still writes a file holding just an empty DataSet.
			DataSet data = new DataSet();
			if( _indexModList != null)
			{				
				foreach(IndexNode node in _indexModList)
				{
					DataTable table = new DataTable(node.Name);
					table.Columns.Add("filename");
					table.Columns.Add("url");

					string[] row = {node.ZipFileName , node.URL}; 
					table.Rows.Add(row);							
					data.Tables.Add(table);
				}
			}
	
			try
			{
				// Writes the file in place, so a failure part way through can leave a broken index
				// that the next Import will reset.
				data.WriteXml(_filePath, System.Data.XmlWriteMode.WriteSchema);				
			}
			catch 
			{
				throw new Exception("Can't create index file!");				
			}
		}

		
		/// <summary>
		/// Use this method to include a IndexNode to the _indexModList array.
		/// </summary>
		/// <param name="newNode"></param>
		public void Add(IndexNode newNode)
		{
			if(_indexModList == null) _indexModList = new ArrayList();

			#region Check for colissions
			// For each node of those in the list check for name colissions.
			// Current index nodes
			foreach(IndexNode node in _indexModList)
			{
				// Both the display name and the zip name must be unique; a clash with either one
				// throws and adds nothing.
				if( node.Name == newNode.Name || node.ZipFileName == newNode.ZipFileName)
				{ // the throw statements stops the execution of this code.
					throw new Exception( node.Name + " already exist!");
				}
			}
			#endregion

			_indexModList.Add(newNode); // mark the mod as installed by putting it in the list

			// Each Add is saved to disk at once.
			Export();
		}

		/// <summary>
		/// Use this method to remove a mod when uninstalling.
		/// OBS: Call this method before removing the mod from the system, the mod can still be in the
		/// index file after uninstall if you don't do this.(A mod can also be removed from the index file)
		/// </summary>
		/// <param name="removeModName">The real mod name </param>
		public void RemoveByModName(String removeModName)
		{
			if( _indexModList == null) return;

			for (int n = 0; n<_indexModList.Count ; n++)
			{
				if( ((IndexNode) _indexModList[n]).Name == removeModName)
				{
					_indexModList.RemoveAt(n);					
					return;
				}
			}

		}

		/// <summary>
		/// Removes the first entry whose zip name matches, in memory only; nothing is saved until
		/// Export.
		/// </summary>
		public void RemoveByZipName(String removeZipName)
		{
			if( _indexModList == null) return;

			for (int n = 0; n<_indexModList.Count ; n++)
			{
				if( ((IndexNode) _indexModList[n]).ZipFileName == removeZipName)
				{
					_indexModList.RemoveAt(n);					
					return;
				}
			}

		}

		/// <summary>
		/// Returns a list of strings for the current mods handled
		/// in the index file.
		/// OBS: These are the displaynames, not zip names.
		/// </summary>
		public string[] IndexModList
		{
			get
			{
				if( _indexModList == null) return new String[0];

				String[] list = new String[_indexModList.Count];
				for (int n = 0; n<_indexModList.Count ; n++)
				{
					list[n] = ((IndexNode) _indexModList[n]).Name;
				}
				return list;
			}
		}

		/// <summary>
		/// Returns a new list of IndexNodes.
		/// </summary>
		public IndexNode[] IndexNodes
		{
			get
			{
				if( _indexModList == null) return new IndexNode[0];

				IndexNode[] indexNodes = new IndexNode[_indexModList.Count];
				
				for (int n = 0; n<_indexModList.Count ; n++)
				{
					string name = ((IndexNode) _indexModList[n]).Name;
					string zipName = ((IndexNode) _indexModList[n]).ZipFileName;
					string url = ((IndexNode) _indexModList[n]).URL;
					indexNodes[n] = new IndexNode(name , zipName , url);
				}
				return indexNodes;
			}
		}

		/// <summary>
		/// Returns a bool that tells you if the file is new.
		/// </summary>
		public bool IsFileNew
		{
			get {return(_fileIsNew);}
		}

		/// <summary>
		/// Gets the zip name of the file corresponding to the displayname.
		/// </summary>
		/// <param name="displayName"></param>
		/// <returns></returns>
		public string GetZipFileName(string displayName)
		{
			VelraNo.LogMT.Instance.Send("IndexFileHandler.GetZipFileName method called ", "IndexFileHandler" );
			if( _indexModList == null) throw new Exception("Index mod list is empty");
				
			foreach (IndexNode node in _indexModList)
			{
				if(node.Name == displayName) return node.ZipFileName;
			}
			throw new Exception( displayName + " does not exist !" ); 
		}

		/// <summary>
		/// Gets the real mod name, displayname
		/// </summary>
		/// <param name="zipName"></param>
		/// <returns></returns>
		public string GetModDisplayName(string zipName)
		{
			VelraNo.LogMT.Instance.Send("IndexFileHandler.GetModDisplayName method called ", "IndexFileHandler" );

			if( _indexModList == null) throw new Exception("Index mod list is empty");
			foreach (IndexNode node in _indexModList)
			{
				if(node.ZipFileName == zipName) return node.Name;
			}
			throw new Exception("zip name does not exist !" ); 
		}

		/// <summary>
		/// Return the url that corresponds to the mod displayname.
		/// </summary>
		/// <param name="modName"></param>
		/// <returns></returns>
		public string GetModUrl(string modName)
		{
			if( _indexModList == null) throw new Exception("Index mod list is empty");
			foreach (IndexNode node in _indexModList)
			{
				if(node.Name == modName) return node.URL;
			}
			throw new Exception("Modname does not exist !" ); 
		}
	}
}
