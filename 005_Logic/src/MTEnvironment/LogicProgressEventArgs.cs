/*
 * Carries one progress report as event data: the kind of step that ran, the file it concerned and
 * whether it succeeded, all set once here and read-only afterwards.
 */
using System;

namespace MTEnvironment
{
	public class LogicProgressEventArgs : EventArgs
	{
		#region Fields

		private ProgressTypeEnum _progressType;
		private string _file;
		private bool _success;

		#endregion Fields

		#region Constructors (1) 

		/// <summary>
		/// The path is stored as given without checks, so FileFullPath can be null or empty.
		/// </summary>
		public LogicProgressEventArgs(ProgressTypeEnum progressType, string fileFullPath, bool success)
		{
			_progressType = progressType;
			_file = fileFullPath;
			_success = success;
		}

		#endregion Constructors 

		#region Properties (3) 

		public ProgressTypeEnum ProgressType
		{
			get { return _progressType; }
		}

		public String FileFullPath
		{
			get { return _file; }
		}

		public bool Success
		{
			get { return _success; }
		}
		
		#endregion Properties 
	}
}
