/*
 * Drives mods and maps through the state shared from LogicEnvironment: import, listing, banners,
 * refused imports, export and removal. All tests share one state and one game folder, so each uses
 * its own names (alpha, beta, zeta, epsilon and the hills map). Zips come from TestSupport.MakeZip
 * as alternating entry names and contents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Logic;
using Xunit;
using Env = Tests.LogicEnvironment;

namespace Tests
{
    public class ModRecordTests
    {
        private static byte[] Banner()
        {
            // A real 4x4 JPEG, so the banner decodes to an image when the mod is selected.
            using (Bitmap banner = new Bitmap(4, 4))
            using (MemoryStream jpeg = new MemoryStream())
            {
                banner.Save(jpeg, ImageFormat.Jpeg);
                return jpeg.ToArray();
            }
        }

        [Fact]
        public void ImportedModIsSwitchedOffRecordedListedAndShowsItsBanner()
        {
            // alpha.big is the archive, which ends up as alpha.mod in the game folder; alpha.jpg
            // is the banner, copied to the Banners folder; data/alpha.ini is kept at its relative
            // path.
            Env.ImportMod("alpha mod", "alpha.big", "archive", "alpha.jpg", Banner(), "data/alpha.ini", "ini");
            Assert.True(File.Exists(Env.Game + "alpha.mod"));
            Assert.False(File.Exists(Env.Game + "alpha.big"));
            Assert.True(File.Exists(Env.Game + "data/alpha.ini"));
            Assert.True(File.Exists(Env.Data + "/Banners/alpha.jpg"));
            // lists[0] holds the installed mods and lists[1] those not installed, in Refresh's
            // slot order.
            string[][] lists = Env.Refresh();
            Assert.Contains("alpha mod", lists[0]);
            Assert.DoesNotContain("alpha mod", lists[1]);
            Assert.Contains("beta mod", lists[1]);
            Assert.Equal("alpha mod", Env.State.GetModDisplayName("alpha.zip"));
            Assert.Equal("alpha.zip", Env.State.GetModZipName("alpha mod"));
            Assert.Equal(lists[0].Length, Env.State.ModCount);

            LogicImageEventArgs shown = null;
            LogicImageEvent handler = delegate(object sender, LogicImageEventArgs e) { shown = e; };
            Env.State.ImageEvent += handler;
            // The image event is read right after each SelectMod. Beta has no banner and isn't
            // installed, so its image is null.
            Env.State.SelectMod("alpha mod");
            Assert.NotNull(shown.Image);
            Env.State.SelectMod("beta mod");
            Assert.Null(shown.Image);
            Assert.False(shown.Installed);
            Env.State.ImageEvent -= handler;

            List<ModInstalledEventArgs> conflicts = new List<ModInstalledEventArgs>();
            // Method group conversion: each OnModInstalled argument is appended in order.
            ModInstalledEvent conflict = conflicts.Add;
            Env.State.OnModInstalled += conflict;
            string again = Path.Combine(TestSupport.NewFolder("zip"), "alpha.zip");
            TestSupport.MakeZip(again, "alpha.big", "archive", "alpha.jpg", Banner());
            // Reusing the installed display name gives ModExists. A new name whose files alpha
            // already owns gives FileExists, and neither import installs anything.
            Env.State.Import(again, "alpha mod");
            Env.State.Import(again, "epsilon mod");
            Env.State.OnModInstalled -= conflict;
            Assert.Equal(new[] { MTEnvironment.ModInstalleEnum.ModExists, MTEnvironment.ModInstalleEnum.FileExists },
                conflicts.ConvertAll(e => e.ModInstalleEnum).ToArray());
            Assert.False(Env.State.IsModExist("epsilon mod"));
            // The refused imports leave the installed mod's archive and banner in place.
            Assert.True(File.Exists(Env.Game + "alpha.mod"));
            Assert.True(File.Exists(Env.Data + "/Banners/alpha.jpg"));
        }

        [Fact]
        public void ZipWithAnEntryOutsideTheGameFolderIsRefused()
        {
            string zip = Path.Combine(TestSupport.NewFolder("zip"), "zeta.zip");
            // Entry names are relative to the game folder, Root + "/game/", so "../escaped.big"
            // would land at Root/escaped.big, the path checked below.
            TestSupport.MakeZip(zip, "../escaped.big", "archive");
            Env.Errors.Clear();
            Env.State.Import(zip, "zeta mod");
            Assert.Contains(Env.Errors, e => e.Contains("Zip corrupted!"));
            Assert.False(File.Exists(Path.Combine(Env.Root, "escaped.big")));
            Assert.False(Env.State.IsModExist("zeta mod"));
        }

        [Fact]
        public void ExportedModZipHoldsItsFilesAndRemoveModDeletesThem()
        {
            Env.ImportMod("beta mod", "beta.big", "beta archive", "beta.txt", "notes");
            string target = TestSupport.NewFolder("export");
            // An older, larger file of that name is replaced whole.
            File.WriteAllBytes(Path.Combine(target, "beta mod.zip"), new byte[200000]);
            Env.RunToEnd(() => Env.State.Export("beta mod", target));
            List<string> entries = new List<string>();
            using (ZipFile zip = new ZipFile(Path.Combine(target, "beta mod.zip")))
            {
                foreach (ZipEntry entry in zip) entries.Add(entry.Name);
            }
            Assert.Equal(new[] { "beta.big", "beta.txt" }, entries.ToArray());
            // 12 is the byte count of "beta archive", which MakeZip writes as ASCII.
            Assert.Equal(12, new RFS.RemoteZipFileSystem(Path.Combine(target, "beta mod.zip")).GetFileSize("beta.big"));
            // Opening the zip with FileShare.None succeeds only if the export has released its
            // handle on it.
            File.Open(Path.Combine(target, "beta mod.zip"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            // The wait is for beta.mod to appear in the game folder again after the export.
            TestSupport.WaitUntil(() => File.Exists(Env.Game + "beta.mod"), "the export switches the mod off again");

            // RemoveMod runs without RunToEnd, so the checks right after it expect its deletions
            // to be done when it returns.
            Env.State.RemoveMod("beta mod");
            Assert.False(File.Exists(Env.Game + "beta.mod"));
            Assert.False(File.Exists(Env.Game + "beta.txt"));
            Assert.False(Env.State.IsModExist("beta mod"));
            // The mod is still in the index, so after removal it is back in the not-installed
            // list.
            Assert.Contains("beta mod", Env.Refresh()[1]);
        }

        [Fact]
        public void ImportedMapIsRecordedAndRemoved()
        {
            string zip = Path.Combine(TestSupport.NewFolder("zip"), "hills.zip");
            // Map entries sit under a hills folder and land beneath Maps, the user's map folder.
            TestSupport.MakeZip(zip, "hills/hills.map", "terrain", "hills/hills.ini", "ini");
            Env.RunToEnd(() => Env.State.ImportMap(zip, "hills map"));
            Assert.True(Env.State.IsMapExist("hills map"));
            Assert.True(File.Exists(Env.Maps + "hills/hills.map"));
            // Slot 2 holds the installed maps and slot 3 the ones not installed.
            Assert.Contains("hills map", Env.Refresh()[2]);

            Env.State.RemoveMap("hills map");
            Assert.False(File.Exists(Env.Maps + "hills/hills.map"));
            Assert.False(Env.State.IsMapExist("hills map"));
            Assert.Contains("hills map", Env.Refresh()[3]);
        }
    }
}
