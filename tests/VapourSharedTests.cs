/*
 * Unit tests for the VapourShared library. They build file manifests from disk, round-trip them
 * through XML and check which files a diff selects. They also read program descriptions and
 * download files from a small local HTTP server, and store settings. Each test creates its own
 * folder or port through TestSupport, so the tests share no state except Console.Out, which one
 * test swaps and restores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using VapourShared;
using Xunit;

namespace Tests
{
    public class VapourSharedTests
    {
        /// <summary>
        /// Scans a folder on disk into a manifest; every ProgramFileSystem in these tests starts
        /// either here or from an XML file.
        /// </summary>
        private static ProgramFileSystem Manifest(string folder)
        {
            ProgramFileSystem manifest = new ProgramFileSystem();
            manifest.FromLocalFileSystem(folder);
            return manifest;
        }

        [Fact]
        public void ManifestRoundTripsThroughXmlAndDiffSendsNewAndChangedFiles()
        {
            string folder = TestSupport.NewFolder("manifest");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "beta");
            File.WriteAllText(Path.Combine(folder, "sub", "c.cfg"), "user settings");
            // The local manifest is saved before the edits below, so it records the old contents;
            // the server manifest is taken after them.
            string localXml = folder + "-local.xml", serverXml = folder + "-server.xml";
            Manifest(folder).ToXmlFile(localXml, null);
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "beta 2");
            File.WriteAllText(Path.Combine(folder, "sub", "c.cfg"), "changed by the user");
            File.WriteAllText(Path.Combine(folder, "new.txt"), "new");
            ProgramFileSystem server = Manifest(folder);
            // Marking c.cfg as CreateOnly on the server side is what keeps the user's edit to it
            // out of the diff, even though its contents changed.
            server.Root.Containers.Item("sub").Files.Item("c.cfg").CreateOnly = true;
            server.ToXmlFile(serverXml, null);

            ProgramFileSystem local = new ProgramFileSystem();
            local.FromXmlFile(localXml);
            server = new ProgramFileSystem();
            server.FromXmlFile(serverXml);
            FileContainer sub = server.Root.Containers.Item("sub");
            // Sizes come back from XML as byte counts: "alpha" is 5 bytes in the old manifest and
            // "beta 2" is 6 bytes in the server manifest.
            Assert.Equal(new ulong[] { 5, 6 }, new[] { local.Root.Files.Item("a.txt").Size, sub.Files.Item("b.txt").Size });
            // The hash is read back from XML as a lowercase hex string and compared to a fixed
            // expected value.
            Assert.Equal("2c1743a391305fbf367df8e4f069f9f9", local.Root.Files.Item("a.txt").MD5);
            Assert.True(sub.Files.Item("c.cfg").CreateOnly);

            // Per the assertions, the diff keeps new.txt (server only) and b.txt (changed). It
            // drops a.txt (unchanged) and c.cfg (CreateOnly, already present locally).
            ProgramFileSystem diff = local - server;
            Assert.Equal(new[] { "new.txt" }, Names(diff.Root.Files));
            Assert.Equal(new[] { "b.txt" }, Names(diff.Root.Containers.Item("sub").Files));
            StringWriter printed = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(printed);
            // Print writes to Console.Out, so the output is captured in a StringWriter; the
            // finally block restores the real writer even if Print throws.
            try { diff.Root.Print(); } finally { Console.SetOut(console); }
            Assert.Contains("new.txt", printed.ToString());
            // Nested entries print with their container name and a backslash separator.
            Assert.Contains("sub\\b.txt", printed.ToString());
        }

        /// <summary>
        /// Keeps enumeration order, because the callers compare ordered arrays.
        /// </summary>
        private static string[] Names(FileList files)
        {
            List<string> names = new List<string>();
            foreach (FileData file in files) names.Add(file.Name);
            return names.ToArray();
        }

        [Fact]
        public void ProgramDescriptionReadsNameVersionAndFilesFromUrlAndReportsErrors()
        {
            int port = TestSupport.FreePort();
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            files["/mod.xml"] = Encoding.UTF8.GetBytes("<Application><Name>Mod</Name><Version>1.2</Version><File><Filename>a.txt</Filename><Filesize>5</Filesize><MD5>x</MD5></File></Application>");
            files["/noversion.xml"] = Encoding.UTF8.GetBytes("<Application><Name>Mod</Name></Application>");
            files["/bad.xml"] = Encoding.UTF8.GetBytes("<Application><Name>");
            // If Serve returns nothing disposable, the cast yields null and the using block simply
            // disposes nothing.
            using (TestSupport.Serve(port, files) as IDisposable)
            {
                string url = "http://127.0.0.1:" + port;
                ProgramDescription description = new ProgramDescription(url + "/mod.xml");
                Assert.Equal("Mod", description.Name);
                Assert.Equal("1.2", description.Version);
                Assert.Equal(5UL, description.FileSystem.Root.Files.Item("a.txt").Size);

                Assert.Contains("<Version/>", Assert.Throws<ArgumentException>(() => new ProgramDescription(url + "/noversion.xml")).Message);
                Assert.Contains("parsing", Assert.Throws<ArgumentException>(() => new ProgramDescription(url + "/bad.xml")).Message);
                // missing.xml is not in the dictionary, so the request fails and the constructor
                // reports a download error rather than a parse error.
                Assert.Contains("downloading", Assert.Throws<ArgumentException>(() => new ProgramDescription(url + "/missing.xml")).Message);
            }
        }

        [Fact]
        public void DownloadFileCountsBytesUnzipsAndRollsBackOrCommitsReplacedFiles()
        {
            string folder = TestSupport.NewFolder("download");
            string zipPath = Path.Combine(folder, "served.zip");
            TestSupport.MakeZip(zipPath, "inner.txt", "zipped content");
            TestSupport.MakeZip(Path.Combine(folder, "evil.zip"), "../escaped.txt", "outside");
            int port = TestSupport.FreePort();
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            files["/plain.txt"] = Encoding.ASCII.GetBytes(new string('p', 10000));
            files["/file.zip"] = File.ReadAllBytes(zipPath);
            files["/evil.zip"] = File.ReadAllBytes(Path.Combine(folder, "evil.zip"));
            using (TestSupport.Serve(port, files) as IDisposable)
            {
                string url = "http://127.0.0.1:" + port;
                string target = Path.Combine(folder, "out", "plain.txt");
                Update update = new Update();
                // With an Update passed, every downloaded byte is counted: the 10000-byte body
                // gives BytesComplete of 10000.
                Assert.True(new DownloadCommand(url + "/plain.txt", target, false).DownloadFile(update, null));
                Assert.Equal(10000UL, update.BytesComplete);
                Assert.Equal(10000, File.ReadAllText(target).Length);

                File.WriteAllText(target, "old");
                UpdateOrder order = new UpdateOrder();
                // Passing an UpdateOrder lets the overwrite of the existing "old" file be undone
                // by Rollback or kept by Commit.
                Assert.True(new DownloadCommand(url + "/plain.txt", target, false).DownloadFile(null, order));
                order.Rollback();
                Assert.Equal("old", File.ReadAllText(target));
                Assert.True(new DownloadCommand(url + "/plain.txt", target, false).DownloadFile(null, order));
                order.Commit();
                // After Commit the folder holds only the target file, so no extra file is left
                // beside it.
                Assert.Equal(new[] { target }, Directory.GetFiles(Path.GetDirectoryName(target)));

                string inner = Path.Combine(folder, "out", "inner.txt");
                // With unzip set, the archive entry is extracted next to the given path, so
                // inner.txt ends up in the out folder.
                Assert.True(new DownloadCommand(url + "/file.zip", inner, true).DownloadFile(null, null));
                Assert.Equal("zipped content", File.ReadAllText(inner));

                // The entry name "../escaped.txt" points one level above the out folder, so the
                // call must throw and leave nothing in the parent folder.
                Assert.Throws<Exception>(() => new DownloadCommand(url + "/evil.zip", inner, true).DownloadFile(null, null));
                Assert.False(File.Exists(Path.Combine(folder, "escaped.txt")));

                Update stopped = new Update();
                stopped.Status = UpdateStatus.Stopped;
                // An Update already marked Stopped makes DownloadFile return false without
                // creating the target file.
                Assert.False(new DownloadCommand(url + "/plain.txt", Path.Combine(folder, "out", "stopped.txt"), false).DownloadFile(stopped, null));
                Assert.False(File.Exists(Path.Combine(folder, "out", "stopped.txt")));
            }
        }

        [Fact]
        public void SettingsAreSavedAndReadInTheRegistry()
        {
            // A fresh GUID makes sure a value left by an earlier run cannot make the read-back
            // pass.
            string value = Guid.NewGuid().ToString();
            Settings.SaveSetting("Tests", "Value", value);
            Assert.Equal(value, Settings.GetSetting("Tests", "Value"));
            Assert.Equal(value, Settings.GetKey("Tests").GetValue("Value"));
            // A value that was never saved reads back as an empty string, not null.
            Assert.Equal(string.Empty, Settings.GetSetting("Tests", "Missing"));
        }
    }
}
