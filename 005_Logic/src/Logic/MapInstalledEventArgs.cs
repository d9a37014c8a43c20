using System;

namespace Logic
{
	/// <summary>
	/// MapInstalledEventArgs is an eventargument that is raised from the engine.
	/// </summary>
	public class MapInstalledEventArgs : EventArgs
	{
		#region Fields

		private MTEnvironment.MapInstalledEnum _mapsEnum;
		private string _zipFile;
		private string _mapName;
		private string[] _mapFiles;

		#endregion Fields

		#region Constructors (1) 

		/// <summary>
		/// The file array is kept by reference, not copied.
		/// </summary>
		public MapInstalledEventArgs(MTEnvironment.MapInstalledEnum mapInstalledEnum, string zipFilePath, string mapName, string[] mapFiles)
		{
			_mapsEnum = mapInstalledEnum;
			_zipFile = zipFilePath;
			_mapName = mapName;
			_mapFiles = mapFiles;
		}

		#endregion Constructors 

		#region Properties (4) 

		/// <summary>
		/// This is the ENUM controlling what the event was about, it can only
		/// be either an Install or an uninstall
		/// </summary>
		public MTEnvironment.MapInstalledEnum mapInstalledEnum
		{
			get
			{
				return this._mapsEnum;
			}
		}

		public string ZipFilePath
		{
			get {return this._zipFile;}
		}

		public string mapName
		{
			get {return this._mapName;}
		}

		/// <summary>
		/// Returns the caller's array as given; changes to it are seen by every reader.
		/// </summary>
		public string[] mapFiles
		{
			get {return this._mapFiles;}
		}

       

		
		#endregion Properties 
	
	 } 
}
