namespace QuaviVex
{
    /// <summary>
    /// Declared without an access modifier, so it is internal and usable only inside this assembly.
    /// </summary>
    abstract class NonModdableGame : Game
    {
        // Determined by the game. If no mods are supported by the game
        // (and each individual game can decide if it considers full games to be mods, or
        //  to be games in their own right and forbid mod support (in which case it always
        //  returns GetBaseGameDirectory()) then we provide the following default implemantations.
        // We then override required functions (like reading from a file or whatever).
        public override string GetBaseModDirectory()
        {
            return GetBaseGameDirectory(); 
        }

        public override void GetModLaunchCommand(string modKey, ref string gameEXE, ref string gameParams)
        {
            GetBaseGameLaunchCommand(ref gameEXE, ref gameParams);
        }

        public override void GetModLaunchAndConnectCommand(string modKey, string ip, string port, ref string gameEXE, ref string gameParams)
        {
            // The ip and port are ignored, so "connect" only starts the game the same way a mod
            // launch does.
            GetModLaunchCommand(modKey, ref gameEXE, ref gameParams);
        }

        public override string GetNewModInstallPath(string key)
        {
            return GetBaseGameDirectory();
        }

        /// <summary>
        /// Intentionally a no-op, so nothing on disk is removed.
        /// </summary>
        public override void DeleteMod(string modKey)
        {
        }
    }
}
