using System;
using MTEnvironment;

namespace Logic
{
	/// <summary>
	/// Lazily created singleton that holds one state object per game and points at the one being
	/// managed.
	/// </summary>
	public class LogicStateControl
	{
		private static LogicStateControl logicStateControl;
		public static bool IsMTInstalled;
		private LogicStateBase currentState;
		private LogicStateBase logicStateCnCGenerals;
		private LogicStateBase logicStateUnrealTournament;
		private LogicStateBase logicStateBattlefield;

		#region Properties (2) 

		public static LogicStateControl Instance
		{
			get 
			{
				// Not locked, so two threads reaching this at once can each build an instance.
				if (logicStateControl == null) 
				{
					logicStateControl = new LogicStateControl();
				}
				return logicStateControl;
			}
		}

		public GamesEnum CurrentLogicState
		{
			// OBS: if more games add cases!
			get{return this.currentState.Game;}
			// Any value without a case, or without a state created for it, leaves the current
			// state unchanged.
			set{
				switch ( value )
				{
					case GamesEnum.CnCGenerals:
						currentState = logicStateCnCGenerals;
						break;
					case GamesEnum.UnrealTournament:
						currentState = logicStateUnrealTournament ?? currentState;
						break;
					case GamesEnum.Battlefield:
						currentState = logicStateBattlefield ?? currentState;
						break;						
				}
			}
		}

		public LogicStateBase State
		{
			get {return this.currentState;}
		}
		
		#endregion Properties 
	
		#region Constructors (1) 

		/// <summary>
		/// If loading the settings fails, the constructor throws that error, so Instance throws it
		/// and tries again on the next access.
		/// </summary>
		private LogicStateControl()
		{
			// Load the global settings
			try
			{
				MTEnvironment.Settings.Instance.LoadSettings("modtoaster.cfg");
			}
			catch (Exception)
			{
				throw;
			}

			logicStateCnCGenerals = new CnCGeneralsState();

			currentState = logicStateCnCGenerals;
		}

		#endregion Constructors 
		#region Methods (1) 

		private void SetStateEvents( LogicStateBase state ){
		}
		
		#endregion Methods 
	}
}
