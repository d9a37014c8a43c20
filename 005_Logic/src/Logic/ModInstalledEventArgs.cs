using System;

namespace Logic
{
	/// <summary>
	/// ModInstalledEventArgs is an eventargument that is raised from the engine.
	/// </summary>
	public class ModInstalledEventArgs : EventArgs
	{
		#region Fields

		private MTEnvironment.ModInstalleEnum _modsEnum;
		private string _zipFile;
		private string _modName;
		private string[] _modFiles;

		#endregion Fields

		#region Constructors (1) 

		/// <summary>
		/// The file array is kept by reference, not copied.
		/// </summary>
		public ModInstalledEventArgs(MTEnvironment.ModInstalleEnum modInstalleEnum, string zipFilePath, string modName, string[] modFiles)
		{
			_modsEnum = modInstalleEnum;
			_zipFile = zipFilePath;
			_modName = modName;
			_modFiles = modFiles;
		}

		#endregion Constructors 

		#region Properties (4) 

		/// <summary>
		/// This is the ENUM controlling what the event was about, it can only
		/// be either an Install or an uninstall
		/// </summary>
		public MTEnvironment.ModInstalleEnum ModInstalleEnum
		{
			get
			{
				return this._modsEnum;
			}
		}

		public string ZipFilePath
		{
			get {return this._zipFile;}
		}

		public string ModName
		{
			get {return this._modName;}
		}

		/// <summary>
		/// Returns the caller's array as given; changes to it are seen by every reader.
		/// </summary>
		public string[] ModFiles
		{
			get {return this._modFiles;}
		}

       

		
		#endregion Properties 
	
	 } 
}
