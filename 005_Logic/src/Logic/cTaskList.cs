using System.Collections;
using MTEnvironment;

namespace Logic
{
	/// <summary>
	/// cTastList(Task List)
	/// Is a bundle of different tasks used by the LogicHandler within the client
	/// to do diffent tasks , like update, scan for update, install a mod etc.
	/// </summary>
	public class cTaskList
	{
		#region Fields

		private ProgressTypeEnum _progress;

		/// <summary>
		/// This is the list with files/tasklets that need to be treated in the task list.
		/// </summary>
		private ArrayList _taskList;

		/// <summary>
		/// This flag instructs the logichandler to resume a task, true if the download is in the early stage and have to resume , false otherwize.
		/// </summary>
		private bool _resume;

		/// <summary>
		/// This is the directory were the mods or updates are going to be placed.
		/// </summary>
		private string _targetDirectory;

		#endregion Fields

		#region Constructors (3) 

		/// <summary>
		/// The task list is kept by reference, not copied, so the caller and this object share one
		/// list.
		/// </summary>
		public cTaskList(string targetDirectory ,ArrayList taskList,ProgressTypeEnum progressType , bool resumeFlag)
		{

			_progress = progressType;
			_taskList = taskList; 
			_targetDirectory = targetDirectory;
			_resume = resumeFlag;
		}

		public cTaskList()
		{
			
			// Defaults describe an update check with resume on and an empty target directory.
			_progress =ProgressTypeEnum.CheckForUpdates;
			_taskList= new ArrayList();

			_targetDirectory= "";
			_resume = true;	
		}

		#endregion Constructors 

		#region Properties (5) 

		/// <summary>
		/// The task list.
		/// </summary>
		public ArrayList TaskList
		{
			get
			{
				return this._taskList;
			}
			set
			{
				this._taskList = value;
			}
		}

		/// <summary>
		/// A flag that tells the logic handler to resume the task on download. 
		/// </summary>
		public bool Resume
		{
			get
			{
				return this._resume;
			}
			set
			{
				this._resume = value;
			}
		}

		/// <summary>
		/// This enum controls what task to be processed in the logichandler.
		/// </summary>
		public ProgressTypeEnum ProgressType
		{
			get
			{
				return this._progress;
			}
			set
			{
				this._progress = value;				
			}
		}
	

		/// <summary>
		/// The directory were this task is to be stored.
		/// </summary>
		public string TargetDirectory
		{
			get
			{
				return this._targetDirectory;
			}
			// A null target falls back to the settings' current directory; an empty string is kept
			// as it is.
			set
			{
				if(value != null)
				{
					this._targetDirectory = value;
					
				}
				else
				{
					this._targetDirectory = MTEnvironment.Settings.Instance.CurrentDirectory;
				}

			}
		}
		
		#endregion Properties 
	
		
	}
}
