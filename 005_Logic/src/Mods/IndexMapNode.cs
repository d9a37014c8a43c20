using System;

namespace Mods
{
	/// <summary>
	/// This class represents a node in a map index file.
	/// </summary>
	public class IndexMapNode
	{
		private string _name;
		private string _zipFileName;
		private string _url;

		/// <summary>
		/// Constructor
		/// You can not create an empty object, all parameters must be filled.
		/// </summary>
		/// <param name="MapName">The map name as displayed in the server.</param>
		/// <param name="MapZipFileName">This is the reference to the map zip file.</param>
		/// <param name="MapUrl">The url to where the map can be downloaded, without the file name.</param>
		public IndexMapNode(string MapName, string MapZipFileName, string MapUrl)
		{
			_name=MapName;
			_zipFileName=MapZipFileName;
			_url=MapUrl;
		}

		/// <summary>
		/// The actual name of the map. 
		/// </summary>
		public string Name
		{
			get {return _name;}
			// A null value throws a NullReferenceException here rather than the message below.
			set 
			{
				if( value.Length == 0 ) throw new Exception("Ilegal Map name!");
				_name = value;
			}
		}

		/// <summary>
		/// This is the name of the zip file in the remote repository.
		/// </summary>
		public string ZipFileName
		{
			get {return _zipFileName;}
			set 
			{
				// Only an empty string is refused; any other text, including one made of spaces,
				// is accepted.
				if( value.Length == 0 ) throw new Exception("Ilegal zip file name!");
				_zipFileName=value;
			}
		}

		/// <summary>
		/// The url to where the map is located, without the file name.
		/// </summary>
		public string URL
		{
			get {return _url;}
			set 
			{
				if( value.Length == 0 ) throw new Exception("Ilegal url!");
				_url=value;
			}
		}
	}
}
