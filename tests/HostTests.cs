/*
 * Covers the host-facing parts of the logic: the background mod mover, the state-control
 * singleton, version and install queries, playing a mod, link and manual errors, encrypted
 * settings, and copying and mapping directories. The mod mover runs under a synchronization
 * context that invokes callbacks at once, so its events fire on the worker thread and the test
 * only has to wait for completion. Tests that change shared singletons or files in the install
 * folder put them back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Logic;
using MTEnvironment;
using MTMods;
using Xunit;
using Env = Tests.LogicEnvironment;

namespace Tests
{
    public class HostTests
    {
        /// <summary>Raises the worker's events at once, on its own thread.</summary>
        private class InlineContext : System.Threading.SynchronizationContext
        {
            /// <summary>
            /// A BackgroundWorker posts progress and completion through the context that was
            /// current at RunWorkerAsync. Running the callback inline raises them on the worker's
            /// thread with no message loop needed.
            /// </summary>
            public override void Post(System.Threading.SendOrPostCallback callback, object state)
            {
                callback(state);
            }
        }

        private static RunWorkerCompletedEventArgs RunMover(CnCGeneralsState.MoveAllModsWorker mover, List<string> added)
        {
            RunWorkerCompletedEventArgs completed = null;
            // Added may be raised on the worker thread, so the list is locked.
            mover.Added += e => { lock (added) added.Add(e._modName); };
            mover.RunWorkerCompleted += (sender, e) => completed = e;
            System.Threading.SynchronizationContext previous = System.Threading.SynchronizationContext.Current;
            // RunWorkerAsync captures the context when it is called, so the previous one can be
            // restored right after.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new InlineContext());
            mover.RunWorkerAsync();
            System.Threading.SynchronizationContext.SetSynchronizationContext(previous);
            TestSupport.WaitUntil(() => completed != null, "the mod mover completes");
            return completed;
        }

        [Fact]
        public void ModMoverCopiesEveryInstalledModAndStopsWhenCancelled()
        {
            Env.ImportMod("mover mod", "mover.big", "mover archive", "mover.txt", "notes");
            // A 3,000,000-byte archive gives the mover enough copying to report progress and to be
            // cancelled before it finishes.
            Env.ImportMod("gamma mod", "gamma.big", new byte[3000000]);
            string target = TestSupport.NewFolder("moved");
            List<string> added = new List<string>();
            int reports = 0;
            CnCGeneralsState.MoveAllModsWorker mover = Env.State.GetModMover(target);
            mover.ProgressChanged += delegate { reports++; };
            RunWorkerCompletedEventArgs completed = RunMover(mover, added);

            Assert.Null(completed.Error);
            // Result carries the number of mods moved, which must equal every installed mod.
            Assert.Equal(Env.State.ModCount, ((CnCGeneralsState.MoveAllModsWorker.MTCrossGradeEventArgs)completed.Result)._modCount);
            Assert.Equal(Env.State.ModCount, added.Count);
            Assert.Contains("mover mod", added);
            // Each mod goes into a folder named after it, and its archive keeps the switched-off
            // .mod name and its content.
            Assert.Equal("mover archive", File.ReadAllText(Path.Combine(target, "mover mod", "mover.mod")));
            Assert.True(File.Exists(Path.Combine(target, "mover mod", "mover.txt")));
            Assert.Equal(3000000, new FileInfo(Path.Combine(target, "gamma mod", "gamma.mod")).Length);
            Assert.True(reports > 0);

            string cancelledTarget = TestSupport.NewFolder("cancelled");
            CnCGeneralsState.MoveAllModsWorker cancelled = Env.State.GetModMover(cancelledTarget);
            // Cancelling on the first progress report stops the mover before the large gamma
            // archive is written.
            cancelled.ProgressChanged += delegate { cancelled.CancelAsync(); };
            Assert.True(RunMover(cancelled, new List<string>()).Cancelled);
            Assert.False(File.Exists(Path.Combine(cancelledTarget, "gamma mod", "gamma.mod")));

            // A mod that cannot be prepared (a file where its folder goes) ends the move in error.
            string blocked = TestSupport.NewFolder("blocked");
            // A plain file at the mod's folder path makes creating that folder fail. The
            // IOException becomes the completion Error, and no Added event is raised.
            File.WriteAllText(Path.Combine(blocked, "gamma mod"), "not a folder");
            List<string> none = new List<string>();
            Assert.IsAssignableFrom<IOException>(RunMover(Env.State.GetModMover(blocked), none).Error);
            Assert.Empty(none);
        }

        [Fact]
        public void StateControlKeepsItsStateForGamesWithoutOneAndThrowsWithoutSettings()
        {
            LogicStateControl control = LogicStateControl.Instance;
            // UnrealTournament has no state here, so the control stays on CnCGenerals and returns
            // the same state object.
            control.CurrentLogicState = GamesEnum.UnrealTournament;
            Assert.Same(Env.State, control.State);
            Assert.Equal(GamesEnum.CnCGenerals, control.CurrentLogicState);

            // The singleton's private static field is cleared by reflection, so Instance is
            // rebuilt and must load the settings file, which has been moved away.
            FieldInfo instance = typeof(LogicStateControl).GetField("logicStateControl", BindingFlags.NonPublic | BindingFlags.Static);
            File.Move(Env.Install + "modtoaster.cfg", Env.Install + "away.cfg");
            instance.SetValue(null, null);
            try
            {
                Assert.Contains("does not exist", Assert.Throws<Exception>(() => LogicStateControl.Instance).Message);
            }
            finally
            {
                File.Move(Env.Install + "away.cfg", Env.Install + "modtoaster.cfg");
                // The file and the original instance are both restored so later tests keep the
                // shared state.
                instance.SetValue(null, control);
            }
        }

        [Fact]
        public void VersionsAreThoseOfTheRunningProgram()
        {
            Assert.NotNull(Env.State);
            // The checks run through TestSupport.RunAsProgram, so the state reports the versions
            // of the assembly running as the program.
            TestSupport.RunAsProgram(typeof(HostTests), "VersionsOfThisProgram");
        }

        private static void VersionsOfThisProgram()
        {
            LogicStateBase state = LogicStateControl.Instance.State;
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(HostTests).Assembly.Location).ProductVersion, state.GetModToasterFileVersion());
            Version version = typeof(HostTests).Assembly.GetName().Version;
            Assert.Equal(version.Major + "." + version.Minor, state.GetModToasterAppVersion());
        }

        [Fact]
        public void ModToasterIsFoundByItsFileVersionAndCountsModsLessOne()
        {
            Assert.NotNull(Env.State);
            string installed = Env.Install + "ModToaster.exe";
            // With ModToaster.exe deleted from the install folder, MT25 reports not installed and
            // zero mods.
            File.Delete(installed);
            Assert.False(MT25.MTInstalled);
            Assert.Equal(0, MT25.ModCount);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModToaster.exe"), installed);
            Assert.True(MT25.MTInstalled);
            // Once the file is back, ModCount is the state's count minus one.
            Assert.Equal(Env.State.ModCount - 1, MT25.ModCount);
            Assert.Equal(Env.Data, MT25.GetDataDirectory());
        }

        [Fact]
        public void PlayRunsTheGameWithTheModSwitchedOnAndOffAgainAfter()
        {
            Env.ImportMod("play mod", "play.big", "archive");
            // The stub game writes generals.log, with "started" first and then the archives it
            // saw. The old log is deleted so only this run's lines are read.
            File.Copy(Path.Combine(TestSupport.Stubs, "generals.exe"), Env.Game + "generals.exe", true);
            File.Delete(Env.Game + "generals.log");
            Env.State.Play("play mod");
            string[] log = File.ReadAllLines(Env.Game + "generals.log");
            Assert.Equal("started", log[0]);
            // play.big in the log shows the mod was switched on while the game ran, and afterward
            // only play.mod remains.
            Assert.Contains("play.big", log);
            Assert.True(File.Exists(Env.Game + "play.mod"));
            Assert.False(File.Exists(Env.Game + "play.big"));
        }

        [Fact]
        public void LinksWithoutATargetReportErrors()
        {
            // An empty URL throws, while the mod link and manual calls report through Errors
            // instead of throwing.
            Assert.Equal("No link found", Assert.Throws<Exception>(() => Env.State.NavigateToUrl("")).Message);
            Env.Errors.Clear();
            Env.State.NavigateToModUrl("unknown mod");
            Env.State.ViewModManual("unknown mod");
            // The errors arrive in call order, and the manual's file name is the mod name plus
            // .pdf.
            Assert.Equal(new[] { "No mod was selected!", "unknown mod.pdf not found!" }, Env.Errors.ToArray());
        }

        [Fact]
        public void SettingsFileKeepsTheFtpFieldsEncrypted()
        {
            Assert.NotNull(Env.State);
            Settings.Instance.SaveSettings(Env.Install + "saved.cfg");
            // The saved file must not contain the password as plain text.
            Assert.DoesNotContain(Env.FtpPassword, File.ReadAllText(Env.Install + "saved.cfg"));
            Settings.Instance.FtpUserName = "changed";
            // Loading replaces the changed user name with the saved, decrypted value.
            Settings.Instance.LoadSettings("saved.cfg");
            Assert.Equal(Env.FtpUser, Settings.Instance.FtpUserName);
            Assert.Equal(Env.FtpPassword, Settings.Instance.FtpPassword);
            Assert.Equal(Env.Game, Settings.Instance.GetGamePath());
        }

        [Fact]
        public void DirectoriesAreCopiedAndMapped()
        {
            string source = TestSupport.NewFolder("source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            string copy = TestSupport.NewFolder("copy");
            FileSystem.CopyDirectory(source, copy);
            Assert.Equal("b", File.ReadAllText(Path.Combine(copy, "sub", "b.txt")));
            FileSystem.ResetMap();
            FileSystem.MapDirectory(copy);
            // After ResetMap, mapping the copy gives two entries, matching the two files a.txt and
            // sub/b.txt.
            Assert.Equal(2, FileSystem.DirectoryContent.Count);
            // The map content-list path ends in backslashes whatever the platform.
            Assert.EndsWith(@"\modinfo\gamelayout\maps.xml", new BrowseTypeInfo(BrowseType.Map).PathToContentList);
        }
    }
}
