using System;
using System.Collections;

namespace Mods
{
	/// <summary>
	/// An installed mod: its display name and the full paths of the files it put in place.
	/// </summary>
	public class InstalledNode
	{
		private string _name;
		private ArrayList _files;

		public InstalledNode(string name, ArrayList files)
		{
			_name = name;
			_files = new ArrayList(files);
		}

		public string Name
		{
			get {return _name;}
		}

		public string[] Files
		{
			get {return (string[])_files.ToArray(typeof(string));}
		}

		public void AddFile(string path)
		{
			_files.Add(path);
		}

		/// <summary>
		/// Lower-cases each file's name, as Windows treats it; the folder part is kept as given.
		/// </summary>
		public void FilesToLower()
		{
			for (int i = 0; i < _files.Count; i++)
			{
				string file = (string)_files[i];
				int nameStart = file.LastIndexOfAny(new char[] {'\\', '/'}) + 1;
				_files[i] = file.Substring(0, nameStart) + file.Substring(nameStart).ToLower();
			}
		}
	}

	/// <summary>
	/// An installed map; kept by the same installed file handler as the mods.
	/// </summary>
	public class InstalledMapNode : InstalledNode
	{
		public InstalledMapNode(string name, ArrayList files) : base(name, files)
		{
		}
	}
}
