using System;
using MTEnvironment;

namespace Logic
{
	/// <summary>
	/// LogicListEventArgs contains data for events that needs a string list of some kind.
	/// exampl: IndexMods or loaded maps.
	/// </summary>
	public class LogicListEventArgs
	{
		#region Fields

		private string[] _installedMods;
		private string[] _notInstalled;

		#endregion Fields

		#region Constructors (1) 

		/// <summary>
		/// Both arrays are copied, so later changes to the caller's arrays do not show here; a null
		/// argument throws before any field is set.
		/// </summary>
		public LogicListEventArgs(String[] installed, String[] notinstalled)
		{
			_installedMods = (string[]) installed.Clone();
			_notInstalled = (string[]) notinstalled.Clone();
		}

		#endregion Constructors 

		#region Properties (2) 

		public string[] InstalledMods
		{
			// Returns the stored copy itself, so a caller that edits it changes what other readers
			// see.
			get { return _installedMods; }
		}

		public string[] NotInstalled
		{
			get { return _notInstalled; }
		}
		
		#endregion Properties 
	
		
	}
}
