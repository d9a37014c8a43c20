using System;
using System.Collections;
using System.Xml;

namespace Mods
{
	/// <summary>
	/// Joins the mod index (mods that can be downloaded) with the installed mods file.
	/// </summary>
	public class ModsControl
	{
		private IndexFileHandler _indexHandler;
		private InstalledFileHandler _installedHandler;

		public ModsControl(string indexFile, string installedFile)
		{
			_indexHandler = new IndexFileHandler(indexFile, false);
			_installedHandler = new InstalledFileHandler(installedFile);
		}

		public bool IndexFileNew
		{
			get {return _indexHandler.IsFileNew;}
		}

		public string GetZipFileName(string displayName)
		{
			return _indexHandler.GetZipFileName(displayName);
		}

		public string GetModDisplayName(string zipName)
		{
			return _indexHandler.GetModDisplayName(zipName);
		}

		public string GetModUrl(string modName)
		{
			return _indexHandler.GetModUrl(modName);
		}

		/// <summary>
		/// The index url of an installed mod, or an empty string for a mod that the index does not
		/// hold (one imported from a zip).
		/// </summary>
		public string GetInstalledModUrl(string modName)
		{
			foreach (IndexNode node in _indexHandler.IndexNodes)
			{
				if (node.Name == modName) return node.URL;
			}
			return string.Empty;
		}

		public bool IsModInstalled(string modName)
		{
			return _installedHandler.GetInstalledMod(modName) != null;
		}

		public InstalledNode GetInstalledMod(string modName)
		{
			return _installedHandler.GetInstalledMod(modName);
		}

		public string[] GetInstalledList()
		{
			return _installedHandler.InstalledModList;
		}

		public ArrayList GetInstalledListAsArrayList()
		{
			return _installedHandler.InstalledModListAsArrayList;
		}

		/// <summary>
		/// The index's display names that are not installed.
		/// </summary>
		public string[] GetNotInstalledList()
		{
			return NotInstalled(_indexHandler.IndexModList, _installedHandler);
		}

		internal static string[] NotInstalled(string[] indexNames, InstalledFileHandler installedHandler)
		{
			ArrayList list = new ArrayList();
			foreach (string name in indexNames)
			{
				if (installedHandler.GetInstalledMod(name) == null) list.Add(name);
			}
			return (string[])list.ToArray(typeof(string));
		}

		public bool modConflictExists(InstalledNode mod)
		{
			return _installedHandler.modConflictExist(mod);
		}

		public bool filesConflictExists(InstalledNode mod)
		{
			return _installedHandler.filesConflictExist(mod);
		}

		/// <summary>
		/// Records a mod whose files are in place and saves the installed file.
		/// </summary>
		public void NotifyModDownload(InstalledNode mod)
		{
			_installedHandler.notifyAdd(mod);
			_installedHandler.Export();
		}

		public void NotifyDeleteMod(string modName)
		{
			_installedHandler.notifyRemove(modName);
		}

		/// <summary>
		/// Saves the installed mods file.
		/// </summary>
		public void Export()
		{
			_installedHandler.Export();
		}

		/// <summary>
		/// Reloads the index file, after an update check replaced it.
		/// </summary>
		public void Import()
		{
			_indexHandler.Import();
		}

		/// <summary>
		/// True when the file reads as XML.
		/// </summary>
		public static bool IsXMLLegalFile(string path)
		{
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(path, settings))
				{
					while (reader.Read()) {}
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
