using System;

namespace Mods
{
	/// <summary>
	/// This class represents a node in a index file.
	/// </summary>
	public class IndexNode
	{
		private string _name;
		private string _zipFileName;
		private string _url;

		/// <summary>
		/// Constructor
		/// You can not create an empty object, all parameters must be filled.
		/// </summary>
		/// <param name="modName">The mod name as displayed on the client.</param>
		/// <param name="modZipFileName">This is the reference to the mod zip file.</param>
		/// <param name="modUrl">The url to where the mod can be downloaded, without the file name.</param>
		public IndexNode(string modName, string modZipFileName, string modUrl)
		{
			_name=modName;
			_zipFileName=modZipFileName;
			_url=modUrl;
		}

		/// <summary>
		/// The actual name of the mod. 
		/// OBS: This name is important! it is used to identify the actual mod.
		/// </summary>
		public string Name
		{
			get {return _name;}
			// A null value throws a NullReferenceException here rather than the message below;
			// only an empty string gets the message.
			set 
			{
				if( value.Length == 0 ) throw new Exception("Ilegal mod name!");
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
				if( value.Length == 0 ) throw new Exception("Ilegal zip file name!");
				_zipFileName=value;
			}
		}

		/// <summary>
		/// The url to where the mod is located, without the file name.
		/// </summary>
		public string URL
		{
			// The url is kept without the file name; ZipFileName is held apart from it.
			get {return _url;}
			set 
			{
				if( value.Length == 0 ) throw new Exception("Ilegal url!");
				_url=value;
			}
		}
	}
}
