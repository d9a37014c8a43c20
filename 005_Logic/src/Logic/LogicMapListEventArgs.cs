using System;
using MTEnvironment;

namespace Logic
{
	/// <summary>
	/// LogicMapListEventArgs contains data for events that needs a string list of some kind.
	/// exampl: IndexMaps or loaded maps.
	/// </summary>
	public class LogicMapListEventArgs
	{
		#region Fields

		private string[] _installedMaps;
		private string[] _notInstalled;

		#endregion Fields

		#region Constructors (1) 

		/// <summary>
		/// Both arrays are copied, so later changes to the caller's arrays do not show here; a null
		/// argument throws before any field is set.
		/// </summary>
		public LogicMapListEventArgs(String[] installed, String[] notinstalled)
		{
			_installedMaps = (string[]) installed.Clone();
			_notInstalled = (string[]) notinstalled.Clone();
		}

		#endregion Constructors 

		#region Properties (2) 

		public string[] InstalledMaps
		{
			// Returns the stored copy itself, so a caller that edits it changes what other readers
			// see.
			get { return _installedMaps; }
		}

		public string[] NotInstalled
		{
			get { return _notInstalled; }
		}
		
		#endregion Properties 
	
		
	}
}
