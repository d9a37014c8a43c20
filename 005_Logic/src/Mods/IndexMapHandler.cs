using System;
using System.Collections;
using System.Data;
using System.Xml;

namespace Mods
{
	/// <summary>
	/// Map twin of IndexFileHandler; writes and reads the same file layout, one table per map.
	/// </summary>
	public class IndexMapHandler
	{
		/// <summary>
		/// Column order written by Export: filename first, then url. Import reads by these
		/// positions, so the two must stay in step.
		/// </summary>
		private const int columnIndex_MapZipFile = 0;
		private const int columnIndex_MapUrl = 1;
		private string _filePath;
		private ArrayList _indexMapList;

		/// <summary>
		/// Constructor to create a handler that manages installed maps in a user index file.
		/// The index file holds the indexobjects that create displaynames for maps. 
		/// </summary>
		/// <param name="filePath">path for the index file</param>
		/// <param name="overwriteExistingFile">overwrite an existing file(will be deleted)</param>
		public IndexMapHandler(string filePath, bool overwriteExistingFile)
		{
			VelraNo.LogMT.Instance.Send("IndexMapHandler constructor called ", "IndexMapHandler");
			_filePath = filePath;
			if(overwriteExistingFile){ 
				Export();
			}
			Import();
		}

		/// <summary>
		/// Imports the index file into the list of map index nodes.
		/// </summary>
		public void Import()
		{
			VelraNo.LogMT.Instance.Send("Importing index file: " + _filePath, "IndexMapHandler");
			// A missing file is first written out empty, so the read below always has a file to
			// open; unlike the mod handler, nothing records that the file is new.
			if (!System.IO.File.Exists(_filePath)) Export();
			DataSet data = new DataSet();
			_indexMapList = new ArrayList();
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
				
				// Only the first row of each table is read.
				foreach(System.Data.DataTable table in data.Tables)
				{
					IndexMapNode newNode =
						new IndexMapNode(table.TableName
										,table.Rows[0].ItemArray[columnIndex_MapZipFile].ToString()
										,table.Rows[0].ItemArray[columnIndex_MapUrl].ToString());

					_indexMapList.Add(newNode);
				}
				
			}
			catch(Exception e)
			{
				// A file that cannot be read is replaced by the current list (empty at this
				// point), so the old entries are lost.
				Export();
				throw new Exception("Invalid map index file! \n Error: " + e.Message);
			}

		}

		/// <summary>
		/// Exports the list of map index nodes into a index file or overwrites an
		/// already existing one.
		/// </summary>
		public void Export()
		{
			DataSet data = new DataSet();
			if( _indexMapList != null)
			{				
				foreach(IndexMapNode node in _indexMapList)
				{
					System.Data.DataTable table = new DataTable(node.Name);
					table.Columns.Add("filename");
					table.Columns.Add("url");

					string[] row = {node.ZipFileName , node.URL}; 
					table.Rows.Add(row);							
					data.Tables.Add(table);
				}
			}
	
			try
			{
				data.WriteXml(_filePath, System.Data.XmlWriteMode.WriteSchema);				
			}
			catch 
			{
				throw new Exception("Can't create index file!");				
			}
		}

		
		/// <summary>
		/// Use this method to include a IndexMapNode to the _indexMapList array.
		/// </summary>
		/// <param name="newNode"></param>
		public void Add(IndexMapNode newNode)
		{
			if(_indexMapList == null) _indexMapList = new ArrayList();

			#region Check for colissions
			// For each node of those in the list check for name colissions.
			// Current index nodes
			foreach(IndexMapNode node in _indexMapList)
			{
				// Both the display name and the zip name must be unique; a clash with either one
				// throws and adds nothing.
				if( node.Name == newNode.Name || node.ZipFileName == newNode.ZipFileName)
				{ // the throw statements stops the execution of this code.
					throw new Exception( node.Name + " already exist!");
				}
			}
			#endregion

			_indexMapList.Add(newNode); // mark the map as installed by putting it in the list

			// Each Add is saved to disk at once.
			Export();
		}

		/// <summary>
		/// Use this method to remove a map when uninstalling.
		/// OBS: Call this method before removing the map from the system, the map can still be in the
		/// index file after uninstall if you don't do this.
		/// </summary>
		/// <param name="removeMapName">The real map name </param>
		public void RemoveByMapName(String removeMapName)
		{
			if( _indexMapList == null) return;

			for (int n = 0; n<_indexMapList.Count ; n++)
			{
				if( ((IndexMapNode) _indexMapList[n]).Name == removeMapName)
				{
					_indexMapList.RemoveAt(n);					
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
			if( _indexMapList == null) return;

			for (int n = 0; n<_indexMapList.Count ; n++)
			{
				if( ((IndexMapNode) _indexMapList[n]).ZipFileName == removeZipName)
				{
					_indexMapList.RemoveAt(n);					
					return;
				}
			}

		}

		/// <summary>
		/// Returns a list of strings for the current maps handled
		/// in the index file.
		/// OBS: These are the displaynames, not zip names.
		/// </summary>
		public string[] IndexMapList
		{
			get
			{
				if( _indexMapList == null) return new String[0];

				String[] list = new String[_indexMapList.Count];
				for (int n = 0; n<_indexMapList.Count ; n++)
				{
					list[n] = ((IndexMapNode) _indexMapList[n]).Name;
				}
				return list;
			}
		}

		/// <summary>
		/// Returns a new list of IndexMapNodes.
		/// </summary>
		public IndexMapNode[] IndexMapNodes
		{
			get
			{
				if( _indexMapList == null) return new IndexMapNode[0];

				IndexMapNode[] indexMapNodes = new IndexMapNode[_indexMapList.Count];
				
				for (int n = 0; n<_indexMapList.Count ; n++)
				{
					string name = ((IndexMapNode) _indexMapList[n]).Name;
					string zipName = ((IndexMapNode) _indexMapList[n]).ZipFileName;
					string url = ((IndexMapNode) _indexMapList[n]).URL;
					indexMapNodes[n] = new IndexMapNode(name , zipName , url);
				}
				return indexMapNodes;
			}
		}


		/// <summary>
		/// Gets the zip name of the file corresponding to the displayname.
		/// </summary>
		/// <param name="displayName"></param>
		/// <returns></returns>
		public string GetZipFileName(string displayName)
		{
			VelraNo.LogMT.Instance.Send("IndexMapHandler.GetZipFileName method called ", "IndexMapHandler" );
			if( _indexMapList == null) throw new Exception("Index Map list is empty");
				
			foreach (IndexMapNode node in _indexMapList)
			{
				if(node.Name == displayName) return node.ZipFileName;
			}
			throw new Exception( displayName + " does not exist !" ); 
		}

		/// <summary>
		/// Gets the real map name, displayname
		/// </summary>
		/// <param name="zipName"></param>
		/// <returns></returns>
		public string GetMapDisplayName(string zipName)
		{
			VelraNo.LogMT.Instance.Send("IndexMapHandler.GetMapDisplayName method called ", "IndexMapHandler" );

			if( _indexMapList == null) throw new Exception("Index Map list is empty");
			foreach (IndexMapNode node in _indexMapList)
			{
				if(node.ZipFileName == zipName) return node.Name;
			}
			throw new Exception("zip name does not exist !" ); 
		}

		/// <summary>
		/// Return the url that corresponds to the map displayname.
		/// </summary>
		/// <param name="MapName"></param>
		/// <returns></returns>
		public string GetMapUrl(string MapName)
		{
			if( _indexMapList == null) throw new Exception("Index Map list is empty");
			foreach (IndexMapNode node in _indexMapList)
			{
				if(node.Name == MapName) return node.URL;
			}
			throw new Exception("Mapname does not exist !" ); 
		}
	}
}
