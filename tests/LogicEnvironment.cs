/*
 * Builds, once per test process, the installed program the Logic tests run against and hands out
 * the one CnCGeneralsState they all share. The static constructor fills registry keys, temporary
 * folders, the mod and map indexes and a settings file, then subscribes to the state's events.
 * RunToEnd pairs a started job with its OnLogicProgressEnd, Refresh collects the lists raised
 * while State.Refresh runs, and ImportMod builds a zip and imports it. Because every field is
 * shared, tests that use this class depend on running one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Logic;
using Microsoft.Win32;
using Mods;
using MTEnvironment;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What an installed program has, laid out once for every Logic test: registry values, install,
    /// data and game folders, mod and map indexes, the settings file pointing at an FTP server on
    /// 127.0.0.1; then the state as the program gets it, LogicStateControl.Instance.State.
    /// </summary>
    internal static class LogicEnvironment
    {
        public const string ModsKey = @"SOFTWARE\Brivivia\ModToaster25";
        public const string GameKey = @"SOFTWARE\Electronic Arts\EA Games\Command and Conquer Generals Zero Hour";
        public const string FtpUser = "toaster", FtpPassword = "secret";
        /// <summary>
        /// Root and the folders under it get a new GUID on every run, so files left over from an
        /// earlier run are never seen.
        /// </summary>
        public static readonly string Root = TestSupport.NewFolder("mtlogic");
        /// <summary>
        /// Install and Game end in a slash because callers append file names directly, as Game +
        /// "alpha.mod"; Data has none, so callers add "/Banners" and similar.
        /// </summary>
        public static readonly string Install = Root + "/install/", Data = Root + "/data", Game = Root + "/game/", Ftp = Root + "/ftp/";
        public static readonly string Maps;
        /// <summary>
        /// This port was free a moment ago; FreePort releases it so that the FTP server can bind
        /// it.
        /// </summary>
        public static readonly int FtpPort = TestSupport.FreePort();
        public static readonly CnCGeneralsState State;
        public static readonly List<string> Errors = new List<string>();
        /// <summary>
        /// The OnLogicProgressEnd handler sets this event; RunToEnd resets it before each job so
        /// that an earlier end can't satisfy the wait.
        /// </summary>
        private static readonly AutoResetEvent ended = new AutoResetEvent(false);
        /// <summary>
        /// Written by the OnLogicProgressEnd handler and read by RunToEnd once the event has been
        /// signalled.
        /// </summary>
        private static LogicProgressEventArgs lastEnd;

        static LogicEnvironment()
        {
            string leaf = "mtlogic-" + Guid.NewGuid().ToString("N");
            // Maps sits under the user's Personal folder, not under Root, in a leaf whose name is
            // also stored below as UserDataLeafName.
            Maps = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), leaf, "Maps") + "/";
            foreach (string folder in new[] { Install, Data + "/Banners", Game, Maps, Ftp + "ModToaster Generals MODS", Ftp + "Maps" })
            {
                Directory.CreateDirectory(folder);
            }
            // Maps is ~/mtlogic-<guid>/Maps/; trimming the slash and taking the parent gives
            // ~/mtlogic-<guid>, which is deleted whole at exit.
            AppDomain.CurrentDomain.ProcessExit += delegate { Directory.Delete(Path.GetDirectoryName(Maps.TrimEnd('/')), true); };

            // Any key left at this path is removed first; false means no error if it is absent.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Electronic Arts\EA Games\Command and Conquer The First Decade", false);
            RegistryKey mods = Registry.LocalMachine.CreateSubKey(ModsKey);
            mods.SetValue("InstallPath", Install);
            mods.SetValue("SharedData", Data);
            mods.SetValue("comInterface", Guid.NewGuid().ToString());
            RegistryKey game = Registry.LocalMachine.CreateSubKey(GameKey);
            game.SetValue("InstallPath", Game);
            game.SetValue("UserDataLeafName", leaf);
            // Mono writes registry values to its store only on a flush; the child process of RunAsProgram reads that store.
            mods.Flush();
            game.Flush();

            // Six mod records with their zip names and addresses; tests import only some of them,
            // and ModRecordTests expects "beta mod" among the ones not installed.
            IndexFileHandler index = new IndexFileHandler(Data + "/cncgenerals.mi", true);
            foreach (string name in new[] { "alpha", "beta", "delta", "gamma", "mover", "play" })
            {
                index.Add(new IndexNode(name + " mod", name + ".zip", "http://mods.example/" + name));
            }
            new IndexMapHandler(Data + "/maps.mi", true).Add(new IndexMapNode("hills map", "hills.zip", "http://maps.example/hills"));

            // The server's root is the Ftp folder, which holds the mod and map folders created
            // above. The settings saved next receive its address and account.
            TestSupport.StartServer(FtpPort, "-m pyftpdlib -i 127.0.0.1 -p " + FtpPort + " -d \"" + Ftp + "\" -u " + FtpUser + " -P " + FtpPassword);
            Settings.Instance.RemoteDirectory = "ftp://127.0.0.1:" + FtpPort + "/";
            Settings.Instance.FtpUserName = FtpUser;
            Settings.Instance.FtpPassword = FtpPassword;
            // The settings file is written into the folder that the InstallPath value names.
            Settings.Instance.SaveSettings(Install + "modtoaster.cfg");

            // This is taken only after the registry, folders, indexes and settings exist.
            State = (CnCGeneralsState)LogicStateControl.Instance.State;
            State.OnLogicProgressBegin += delegate { };
            State.OnLogicProgressEnd += delegate(object sender, LogicProgressEventArgs e) { lastEnd = e; ended.Set(); };
            // Errors can be added from the state's worker threads; the lock is shared with
            // RunToEnd, which clears the list.
            State.ErrorEvent += delegate(object sender, LogicErrorEventArgs e) { lock (Errors) Errors.Add(e.ErrorMessage); };
        }

        /// <summary>Runs a background job of the state and waits for its OnLogicProgressEnd.</summary>
        public static LogicProgressEventArgs RunToEnd(Action job)
        {
            ended.Reset();
            lock (Errors) Errors.Clear();
            job();
            // Fails the test if no end arrives within 30 seconds; the end's arguments are returned
            // to the caller.
            Assert.True(ended.WaitOne(TimeSpan.FromSeconds(30)), "OnLogicProgressEnd came");
            return lastEnd;
        }

        public static string[][] Refresh()
        {
            // Slots 0 and 1 take the installed and not-installed mods, slots 2 and 3 the installed
            // and not-installed maps; a slot stays null if its event isn't raised during Refresh.
            string[][] lists = new string[4][];
            LogicListEvent mods = delegate(object sender, LogicListEventArgs e) { lists[0] = e.InstalledMods; lists[1] = e.NotInstalled; };
            LogicMapListEvent maps = delegate(object sender, LogicMapListEventArgs e) { lists[2] = e.InstalledMaps; lists[3] = e.NotInstalled; };
            State.ListEvent += mods;
            State.MapListEvent += maps;
            State.Refresh();
            // Unsubscribing keeps later Refresh calls from writing into an earlier array.
            State.ListEvent -= mods;
            State.MapListEvent -= maps;
            return lists;
        }

        /// <summary>Imports a mod zip of the given entries, made in a folder of its own.</summary>
        public static void ImportMod(string name, params object[] entries)
        {
            // The zip is named by the first word of the mod's name, so "alpha mod" gives
            // alpha.zip, matching its index entry.
            string zip = Path.Combine(TestSupport.NewFolder("zip"), name.Split(' ')[0] + ".zip");
            TestSupport.MakeZip(zip, entries);
            RunToEnd(() => State.Import(zip, name));
            Assert.True(State.IsModExist(name), name + " is installed: " + string.Join("; ", Errors));
            // OnLogicProgressEnd comes before the archives are switched off (.big to .mod).
            string archive = (string)entries[0];
            TestSupport.WaitUntil(() => File.Exists(Game + Path.ChangeExtension(archive, ".mod")), name + " is switched off");
        }
    }
}
