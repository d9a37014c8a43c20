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
			return ToMapNode(_installedHandler.GetInstalledMod(mapName));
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
				maps.Add(ToMapNode(node));
			}
			return maps;
		}

		/// <summary>
		/// The handler reads its records back as InstalledNode; callers take maps.
		/// </summary>
		private static InstalledMapNode ToMapNode(InstalledNode node)
		{
			return node == null ? null : new InstalledMapNode(node.Name, new ArrayList(node.Files));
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
