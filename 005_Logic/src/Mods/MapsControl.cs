using System.Collections;

namespace Mods
{
	/// <summary>
	/// Joins the map index with the installed maps file, which has the installed mods' layout.
	/// </summary>
	public class MapsControl
	{
		private IndexMapHandler _indexHandler;
		private InstalledFileHandler _installedHandler;

		public MapsControl(string indexFile, string installedFile)
		{
			_indexHandler = new IndexMapHandler(indexFile, false);
			_installedHandler = new InstalledFileHandler(installedFile);
		}

		public string GetZipFileName(string displayName)
		{
			return _indexHandler.GetZipFileName(displayName);
		}

		public bool IsMapInstalled(string mapName)
		{
			return _installedHandler.GetInstalledMod(mapName) != null;
		}

		public InstalledMapNode GetInstalledMap(string mapName)
		{
			InstalledNode node = _installedHandler.GetInstalledMod(mapName);
			return node == null ? null : new InstalledMapNode(node.Name, new ArrayList(node.Files));
		}

		public string[] GetInstalledList()
		{
			return _installedHandler.InstalledModList;
		}

		public ArrayList GetInstalledListAsArrayList()
		{
			ArrayList maps = new ArrayList();
			foreach (InstalledNode node in _installedHandler.InstalledModListAsArrayList)
			{
				maps.Add(new InstalledMapNode(node.Name, new ArrayList(node.Files)));
			}
			return maps;
		}

		public string[] GetNotInstalledList()
		{
			return ModsControl.NotInstalled(_indexHandler.IndexMapList, _installedHandler);
		}

		public bool MapConflictExists(InstalledMapNode map)
		{
			return _installedHandler.modConflictExist(map);
		}

		public bool filesConflictExists(InstalledMapNode map)
		{
			return _installedHandler.filesConflictExist(map);
		}

		public void NotifyMapDownload(InstalledMapNode map)
		{
			_installedHandler.notifyAdd(map);
			_installedHandler.Export();
		}

		public void NotifyDeleteMap(string mapName)
		{
			_installedHandler.notifyRemove(mapName);
		}

		/// <summary>
		/// Reloads the map index, after an update check replaced it.
		/// </summary>
		public void Import()
		{
			_indexHandler.Import();
		}
	}
}
