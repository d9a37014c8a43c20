/*
 * Checks the QuaviVex library: download-manifest records and the conversion from the older
 * comma-separated file, the launch manifest, content-type lookups, launching a game through an
 * external program, and stats-page generation. The constructor gives each test a fresh temporary
 * current folder and Dispose restores the old one, because the manifests and stats pages are read
 * and written by relative path. ScriptGame and NamedStats supply the overrides these tests call.
 */
using System;
using System.Collections;
using System.IO;
using QuaviVex;
using Xunit;

namespace Tests
{
    /// <summary>A game as a caller supplies it: launches the test's script.</summary>
    internal class ScriptGame : NonModdableGame
    {
        /// <summary>
        /// Path of the shell script launched as the game; its folder is the base game folder.
        /// </summary>
        public string Script;
        /// <summary>
        /// GetInstalledMods returns this list as it is, so IsModInstalled sees whatever the test
        /// adds to it.
        /// </summary>
        public ArrayList Mods = new ArrayList();
        public override string GetGameName() { return "Script Game"; }
        public override string GetInternalName() { return "Script"; }
        public override string GetVersion() { return "1"; }
        public override string GetBaseGameDirectory() { return Path.GetDirectoryName(Script); }
        public override GameServerProtocol GetGameServerProtocol() { return null; }
        /// <summary>
        /// Every base launch passes the single argument "base", which the script appends as a line
        /// to launched.log.
        /// </summary>
        public override void GetBaseGameLaunchCommand(ref string gameEXE, ref string gameParams) { gameEXE = Script; gameParams = "base"; }
        public override string GetAuthor() { return ""; }
        public override string GetWebsite() { return ""; }
        public override bool IsGameInstalled() { return true; }
        public override string GetServerBrowserCustomString(string key) { return ""; }
        public override ArrayList GetInstalledMods() { return Mods; }
        /// <summary>
        /// Public wrapper over RecursiveDeleteHelper so that the test can call it.
        /// </summary>
        public void DeleteTree(string path) { RecursiveDeleteHelper(path); }
    }

    public class QuaviVexTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the folder that was
        /// current before the test.
        /// </summary>
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();

        public QuaviVexTests()
        {
            // xUnit builds a new instance for every test, so each test gets its own empty folder.
            Directory.SetCurrentDirectory(TestSupport.NewFolder("quavivex"));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previousDirectory);
        }

        private static ContentInfo Info(string key, string author)
        {
            ContentInfo info = new ContentInfo();
            info.Key = key;
            info.Author = author;
            return info;
        }

#pragma warning disable 618
        [Fact]
        public void DownloadManifestPersistsRecordsAndConvertsTheLegacyFile()
        {
            DownloadManifest manifest = new DownloadManifest();
            manifest.UpdateRecord("a", Info("a", "first"));
            manifest.UpdateRecord("b", Info("b", "second"));
            // A second update of "a" replaces its record; the reread below sees the author
            // "replaced".
            manifest.UpdateRecord("a", Info("a", "replaced"));
            Assert.True(manifest.DeleteRecord("b"));
            // Deleting a record that is already gone returns false.
            Assert.False(manifest.DeleteRecord("b"));

            // A new instance reads what the earlier one saved to downloadmanifest.xml in the
            // current folder.
            DownloadManifest reread = new DownloadManifest();
            Assert.True(reread.CheckRecordExists("a"));
            Assert.False(reread.CheckRecordExists("b"));
            Assert.Equal("replaced", reread.GetRecordInfo("a").Author);
            string author = null, version = null, website = null, name = null;
            Assert.True(GameInterfaceUtil.DownloadManifestRecordGetInfo("a", ref author, ref version, ref website, ref name));
            Assert.Equal("replaced", author);
            // A missing key returns false and still sets author, version and name to "Unknown".
            Assert.False(GameInterfaceUtil.DownloadManifestRecordGetInfo("zzz", ref author, ref version, ref website, ref name));
            Assert.Equal(new[] { "Unknown", "Unknown", "Unknown" }, new[] { author, version, name });
            GameInterfaceUtil.DownloadManifestRecordDelete("a");
            Assert.False(GameInterfaceUtil.DownloadManifestRecordExists("a"));

            // Older format: one comma-separated line per record with key, author, version, website
            // and name. The second line has no name, which reads back as "Unknown". Loading
            // converts the file and deletes it.
            File.WriteAllText("downloadmanifest", "k1,auth,1.0,http://site,Name One\nk2,auth2,2.0,http://site2\n");
            DownloadManifest converted = new DownloadManifest();
            Assert.False(File.Exists("downloadmanifest"));
            Assert.Equal("Name One", converted.GetRecordInfo("k1").Name);
            Assert.Equal("Unknown", new DownloadManifest().GetRecordInfo("k2").Name);

            // An unreadable manifest is kept aside before the next save replaces it.
            string damaged = File.ReadAllText("downloadmanifest.xml").Substring(0, 100);
            File.WriteAllText("downloadmanifest.xml", damaged);
            new DownloadManifest().UpdateRecord("c", Info("c", "third"));
            Assert.Equal(damaged, File.ReadAllText("downloadmanifest.xml.bak"));
        }
#pragma warning restore 618

        [Fact]
        public void LaunchManifestIsWrittenAndReloaded()
        {
            // An empty list writes no file and returns false.
            Assert.False(LaunchManifest.Instance.WriteNewLaunchManifest(new ArrayList()));
            Assert.False(File.Exists("launchmanifest.xml"));
            LaunchInfo info = new LaunchInfo();
            info.Key = "game";
            info.Exe = "run.exe";
            Assert.True(LaunchManifest.Instance.WriteNewLaunchManifest(new ArrayList { info }));
            // Instance is shared across tests; reloading reads the file just written into this
            // test's folder.
            LaunchManifest.Instance.ReloadLaunchManifest();
            LaunchInfo found;
            Assert.True(LaunchManifest.Instance.LaunchInfoExists("game", out found));
            Assert.Equal("run.exe", found.Exe);
            Assert.Equal("run.exe", LaunchManifest.Instance.GetLaunchInfo("game").Exe);
            Assert.False(LaunchManifest.Instance.LaunchInfoExists("other", out found));
            // On a miss the out value is null.
            Assert.Null(found);
        }

        [Fact]
        public void ContentTypesConvertBothWaysWithFallBacks()
        {
            // Printable names match regardless of case ("videostream" finds VideoStream) and fall
            // back to CONTENT_TYPE_OTHER. Key lookups are case-sensitive, so the lowercase key
            // also falls back.
            Assert.Equal("VideoStream", GameContentType.GetPrintableNameForType(GameContentType.CONTENT_TYPE.CONTENT_TYPE_STREAMED_VIDEO));
            Assert.Equal("Unknown", GameContentType.GetPrintableNameForType(GameContentType.CONTENT_TYPE.NUM_CONTENT_TYPES));
            Assert.Equal(GameContentType.CONTENT_TYPE.CONTENT_TYPE_STREAMED_VIDEO, GameContentType.GetTypeForPrintableName("videostream"));
            Assert.Equal(GameContentType.CONTENT_TYPE.CONTENT_TYPE_OTHER, GameContentType.GetTypeForPrintableName("nothing"));
            Assert.Equal("CONTENT_TYPE_MAP", GameContentType.GetContentNameForType(GameContentType.CONTENT_TYPE.CONTENT_TYPE_MAP));
            Assert.Equal(GameContentType.CONTENT_TYPE.CONTENT_TYPE_MOD, GameContentType.GetContentTypeForKey("CONTENT_TYPE_MOD"));
            Assert.Equal(GameContentType.CONTENT_TYPE.CONTENT_TYPE_OTHER, GameContentType.GetContentTypeForKey("content_type_mod"));
        }

        [Fact]
        public void GamesLaunchThroughTheExternalProgramWithTheirArguments()
        {
            string folder = TestSupport.NewFolder("game");
            ScriptGame game = new ScriptGame();
            game.Script = Path.Combine(folder, "run.sh");
            // The script appends its arguments as one line to launched.log beside itself; chmod
            // makes it executable.
            File.WriteAllText(game.Script, "#!/bin/sh\necho \"$@\" >> \"$(dirname \"$0\")/launched.log\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + game.Script).WaitForExit();
            string log = Path.Combine(folder, "launched.log");

            game.LaunchBaseGame();
            game.LaunchModAndConnect("mod", "127.0.0.1", "27015");
            // Both launches so far are read back at once as two "base" lines; the LaunchMod run
            // below is polled for instead.
            Assert.Equal(new[] { "base", "base" }, File.ReadAllLines(log));
            game.LaunchMod("mod");
            TestSupport.WaitUntil(() => File.ReadAllLines(log).Length == 3, "the mod launch runs");

            Assert.Equal(folder, game.GetBaseModDirectory());
            Assert.Equal(folder, game.GetNewModInstallPath("mod"));
            Assert.Equal("AltScriptPath", game.GetAltPathRegistryKey());
            game.Mods.Add(Info("mod", ""));
            Assert.True(game.IsModInstalled("mod"));
            Assert.False(game.IsModInstalled("other"));
            // An empty program path is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => GameInterfaceUtil.LaunchExternalProgram("", "", "", false));

            Directory.CreateDirectory(Path.Combine(folder, "a", "b"));
            File.WriteAllText(Path.Combine(folder, "a", "b", "c.txt"), "c");
            // Deletes a nested tree that has a file in it.
            game.DeleteTree(Path.Combine(folder, "a"));
            Assert.False(Directory.Exists(Path.Combine(folder, "a")));
        }

        private class NamedStats : GameStatsParser
        {
            public override string GetGameName() { return "Named Game"; }
            public override string GetGameKey() { return "named"; }
        }

        [Fact]
        public void StatsPageIsGeneratedFromTheTemplate()
        {
            Directory.CreateDirectory("stats");
            File.WriteAllText("stats/default.html", "<h1>$GAME_NAME</h1>\n");
            // $GAME_NAME in stats/default.html becomes GetGameName's value, and the page is
            // written to stats/ plus GetGameKey plus .html, here stats/named.html, and that path
            // is returned.
            Assert.Equal("stats/named.html", new NamedStats().GenerateStatsHTML());
            Assert.Equal("<h1>Named Game</h1>", File.ReadAllText("stats/named.html").Trim());
        }
    }
}
