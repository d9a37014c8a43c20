using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Logic;
using Mods;
using MTEnvironment;
using Xunit;
using Env = Tests.LogicEnvironment;

namespace Tests
{
    public class FtpTests
    {
        public const int MetricsPort = 8731;
        private static readonly string ModsFolder = Env.Ftp + "ModToaster Generals MODS/";
        /// <summary>
        /// This is set only after the update check succeeds, so a failed check makes the next test
        /// run the setup again.
        /// </summary>
        private static bool updated;

        /// <summary>The metrics service stand-in on the port of the default settings.</summary>
        internal static Process StartMetricsService(string recordFile)
        {
            // The script path and the record file are quoted so that spaces in either stay part of
            // a single argument.
            return TestSupport.StartServer(MetricsPort, "\"" + TestSupport.Stubs + "/metrics_service.py\" " + MetricsPort + " \"" + recordFile + "\"");
        }

        private static byte[] Noise(int length)
        {
            byte[] bytes = new byte[length];
            // Seeding with the length makes the bytes the same on every run for a given size, and
            // random bytes barely compress, so each zip stays close to its stated size.
            new Random(length).NextBytes(bytes);
            return bytes;
        }

        /// <summary>Lays out the server's files, then runs the update check once for all tests.</summary>
        private static void CheckForUpdatesOnce()
        {
            if (updated) return;
            IndexFileHandler index = new IndexFileHandler(ModsFolder + "cncgenerals.mi", true);
            // Nine mods go into the index, but only server, resumed and big get zips on the
            // server.
            foreach (string name in new[] { "alpha", "beta", "delta", "gamma", "mover", "play", "server", "resumed", "big" })
            {
                index.Add(new IndexNode(name + " mod", name + ".zip", "http://mods.example/" + name));
            }
            IndexMapHandler maps = new IndexMapHandler(ModsFolder + "maps.mi", true);
            maps.Add(new IndexMapNode("hills map", "hills.zip", "http://maps.example/hills"));
            maps.Add(new IndexMapNode("plains map", "plains.zip", "http://maps.example/plains"));
            File.WriteAllText(ModsFolder + "game.lst", "generals.exe\n");
            TestSupport.MakeZip(ModsFolder + "server.zip", "server.big", "server archive");
            TestSupport.MakeZip(ModsFolder + "resumed.zip", "resumed.big", Noise(300000));
            // 20,000,000 random bytes make a download long enough to abort partway.
            TestSupport.MakeZip(ModsFolder + "big.zip", "big.big", Noise(20000000));
            TestSupport.MakeZip(Env.Ftp + "Maps/plains.zip", "plains/plains.map", "terrain");

            Process metrics = StartMetricsService(Path.Combine(Env.Root, "metrics-update.jsonl"));
            try
            {
                Assert.True(Env.RunToEnd(() => Env.State.CheckForUpdates(false)).Success);
            }
            finally
            {
                TestSupport.Stop(metrics);
            }
            updated = true;
        }

        [Fact]
        public void CheckForUpdatesFetchesTheListsAndNamesTheServersModsAndMaps()
        {
            CheckForUpdatesOnce();
            // The update copies the server's game.lst into the data folder, and Trim drops the
            // newline written above.
            Assert.Equal("generals.exe", File.ReadAllText(Env.Data + "/game.lst").Trim());
            // The server's mod and map, installed or not (the download tests may have run before).
            string[][] lists = Env.Refresh();
            // Refresh gives four lists: the first pair holds mods and the second maps. Each pair
            // is joined so the name is found whether or not an earlier download test installed it.
            Assert.Contains("server mod", new List<string>(lists[0]).Concat(lists[1]));
            Assert.Contains("plains map", new List<string>(lists[2]).Concat(lists[3]));
        }

        [Fact]
        public void DownloadedModIsImportedSwitchedOffAndItsZipRemoved()
        {
            CheckForUpdatesOnce();
            Env.RunToEnd(() => Env.State.Download("server mod", false));
            // The switch-off happens after RunToEnd returns, so the test polls instead of checking
            // at once.
            TestSupport.WaitUntil(() => File.Exists(Env.Game + "server.mod") && !File.Exists(Env.Game + "server.zip"), "the mod is switched off and its zip removed");
            Assert.True(Env.State.IsModExist("server mod"));
            Assert.False(File.Exists(Env.Game + "server.big"));
        }

        [Fact]
        public void DownloadedMapIsImported()
        {
            CheckForUpdatesOnce();
            Env.RunToEnd(() => Env.State.DownloadMap("plains map", false));
            Assert.True(Env.State.IsMapExist("plains map"));
            Assert.True(File.Exists(Env.Maps + "plains/plains.map"));
            TestSupport.WaitUntil(() => !File.Exists(Env.Maps + "plains.zip"), "the map's zip is removed");
        }

        [Fact]
        public void HalfDoneDownloadContinuesFromItsSwpFile()
        {
            CheckForUpdatesOnce();
            byte[] zip = File.ReadAllBytes(ModsFolder + "resumed.zip");
            // Writing the first half of the real zip as .swp imitates an interrupted download.
            // With an odd length, integer division leaves the last byte out of the half.
            using (FileStream half = File.Create(Env.Game + "resumed.zip.swp"))
            {
                half.Write(zip, 0, zip.Length / 2);
            }
            Assert.True(Env.State.CheckForResume("resumed mod"));
            List<long> starts = new List<long>();
            // Every start position is collected because more than one begin event may be raised
            // during the download.
            ProgressBeginEvent begin = delegate(object sender, ProgressBeginEventArgs e) { starts.Add(e.StartPosition); };
            Env.State.OnProgressBegin += begin;
            Env.RunToEnd(() => Env.State.Download("resumed mod", true));
            Env.State.OnProgressBegin -= begin;
            // Resuming must start at the .swp file's length, zip.Length / 2, rather than at zero.
            Assert.Contains((long)(zip.Length / 2), starts);
            TestSupport.WaitUntil(() => File.Exists(Env.Game + "resumed.mod"), "the resumed mod is installed");
            // 300000 is the size of the noise entry, which shows that both halves were joined into
            // the full archive before it was unzipped and renamed.
            Assert.Equal(300000, new FileInfo(Env.Game + "resumed.mod").Length);
        }

        [Fact]
        public void WrongPasswordRaisesAnErrorAndTheDownloadStillEnds()
        {
            CheckForUpdatesOnce();
            // Settings is a shared singleton, so finally restores the password for the tests that
            // follow.
            Settings.Instance.FtpPassword = "wrong";
            try
            {
                // RunToEnd still returns, which shows the end event is raised on failure, with
                // Success false.
                Assert.False(Env.RunToEnd(() => Env.State.Download("gamma mod", false)).Success);
                Assert.NotEmpty(Env.Errors);
            }
            finally
            {
                Settings.Instance.FtpPassword = Env.FtpPassword;
            }
        }

        [Fact]
        public void FtpFileSystemIsNotLoggedInAfterAFailedLoginAndSavesSlashPathsInTheTarget()
        {
            CheckForUpdatesOnce();
            RFS.RemoteFtpFileSystem refused = new RFS.RemoteFtpFileSystem(Settings.Instance.RemoteDirectory, Env.FtpUser, "wrong", 1);
            System.Threading.ManualResetEvent failed = new System.Threading.ManualResetEvent(false);
            refused.NotifyErrorEvent += delegate { failed.Set(); };
            refused.Init();
            // Init reports the refused login through NotifyErrorEvent, which the test waits up to
            // 30 seconds for.
            Assert.True(failed.WaitOne(TimeSpan.FromSeconds(30)), "the failed login is reported");
            Assert.False(refused.IsLoggedIn);

            string target = TestSupport.NewFolder("slash");
            RFS.RemoteFtpFileSystem ftp = new RFS.RemoteFtpFileSystem(Settings.Instance.RemoteDirectory, Env.FtpUser, Env.FtpPassword, 1);
            System.Threading.ManualResetEvent idle = new System.Threading.ManualResetEvent(false);
            // Only an Idle end counts as finished, and other end kinds are ignored.
            ftp.OnProgressEnd += delegate(object sender, ProgressEndEventArgs e) { if (e.ProgressEndEnum == ProgressEndEnum.Idle) idle.Set(); };
            // The remote path uses forward slashes, and the file must land directly in the target
            // as plains.zip.
            ftp.CopyFromRFS("Maps/plains.zip", target, false);
            Assert.True(idle.WaitOne(TimeSpan.FromSeconds(30)), "the download ends");
            Assert.True(File.Exists(Path.Combine(target, "plains.zip")));
        }

        [Fact]
        public void AbortDownloadStopsADownload()
        {
            CheckForUpdatesOnce();
            // Every progress report calls AbortDownload, so the first one stops the transfer.
            ProgressEvent abort = delegate { Env.State.AbortDownload(); };
            Env.State.OnProgress += abort;
            LogicProgressEventArgs end = Env.RunToEnd(() => Env.State.Download("big mod", false));
            Env.State.OnProgress -= abort;
            Assert.False(end.Success);
            Assert.False(Env.State.IsModExist("big mod"));
            Assert.False(File.Exists(Env.Game + "big.zip"));
            // The partial .swp file stays behind and is smaller than the 20,000,000 bytes of
            // noise, so the transfer stopped before the end.
            Assert.True(new FileInfo(Env.Game + "big.zip.swp").Length < 20000000);
        }
    }
}
