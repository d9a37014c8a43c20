/*
 * Builds a throwaway installation in a temporary folder, with registry keys, install and shared
 * data folders, a fake game folder, a mod index entry, saved settings and a 2 MB zip, then imports
 * that zip through the logic state. The game folder is snapshotted to XML first. The import is
 * started from a form's Shown handler, and progress events update a bar on the form's thread.
 * After the form closes, the mod lists are printed and the saved snapshot is compared with the
 * folder as it is now.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Logic;
using Microsoft.Win32;
using MTEnvironment;
using QuaviVex;
using TorteTec;
using VapourShared;
using VelraNo;

namespace Example
{
    /// <summary>
    /// Puts each part to work once: imports a mod zip into a game folder with a progress bar,
    /// prints the mod lists, and shows what the import changed in the folder's manifest.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// STAThread is required because Main runs a Windows Forms message loop through
        /// Application.Run.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // ---- Setup: what an installed program and game would have (registry, folders, settings) ----
            string root = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N"));
            // install and game end in a slash because later paths are built by appending names
            // directly, as in game + "generals.exe", while data gets "/" added at each use.
            string install = root + "/install/", data = root + "/data", game = root + "/game/";
            Directory.CreateDirectory(install);
            Directory.CreateDirectory(data + "/Banners");
            Directory.CreateDirectory(game);
            File.WriteAllText(game + "generals.exe", "the game");
            // InstallPath points at the folder where the settings file is saved below, and
            // SharedData at the folder that holds the mod index.
            RegistryKey mt = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Brivivia\ModToaster25");
            mt.SetValue("InstallPath", install);
            mt.SetValue("SharedData", data);
            mt.SetValue("comInterface", Guid.NewGuid().ToString());
            RegistryKey zh = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Electronic Arts\EA Games\Command and Conquer Generals Zero Hour");
            zh.SetValue("InstallPath", game);
            zh.SetValue("UserDataLeafName", "example");
            // The import further down passes "Example Mod", the name registered here with its zip
            // name.
            new Mods.IndexFileHandler(data + "/cncgenerals.mi", true).Add(new Mods.IndexNode("Example Mod", "example.zip", "http://mods.example/"));
            // LogicStateControl.Instance, used further down, throws when modtoaster.cfg is missing
            // from the install folder, so this save must come first.
            MTEnvironment.Settings.Instance.SaveSettings(install + "modtoaster.cfg");
            string zipPath = root + "/example.zip";
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipPath)))
            {
                // The zip holds one .big entry of 2,000,000 zero bytes, which gives the progress
                // bar a sizable total to count through.
                zip.PutNextEntry(new ZipEntry("example.big"));
                byte[] archive = new byte[2000000];
                zip.Write(archive, 0, archive.Length);
            }
            // ---- End of setup ----

            LogErr.Instance.Send("Example started in " + root);

            // The snapshot is written to XML so it can be read back and compared once the import
            // is done.
            ProgramFileSystem before = new ProgramFileSystem();
            before.FromLocalFileSystem(game);
            before.ToXmlFile(root + "/before.xml", null);

            ContentInfo info = new ContentInfo();
            info.Key = "example";
            info.Name = "Example Mod";
            info.Author = "Example";
            Directory.SetCurrentDirectory(root);
            DownloadManifest.GetInstance().UpdateRecord(info.Key, info);
            // This should print True, confirming the record just stored under the key "example".
            Console.WriteLine("Download manifest holds example: " + DownloadManifest.GetInstance().CheckRecordExists("example"));

            LogicStateBase state = LogicStateControl.Instance.State;
            Form form = new Form();
            form.Text = "Importing Example Mod";
            form.ClientSize = new System.Drawing.Size(300, 30);
            EvbeRen bar = new EvbeRen();
            bar.SetBounds(5, 6, 290, 18);
            form.Controls.Add(bar);
            state.OnLogicProgressBegin += delegate { };
            state.OnProgress += delegate(object sender, ProgressEventArgs e)
            {
                // Progress handlers may run off the form's thread, so BeginInvoke moves the bar
                // update onto it.
                form.BeginInvoke((MethodInvoker)delegate { bar.Maximum = (int)e.TotalSize; bar.Value = (int)e.Size; });
            };
            // Closing the form ends Application.Run, so Main continues only after the import
            // reports its end.
            state.OnLogicProgressEnd += delegate { form.BeginInvoke((MethodInvoker)form.Close); };
            state.ErrorEvent += delegate(object sender, LogicErrorEventArgs e) { Console.WriteLine("Error: " + e.ErrorMessage); };
            // Starting the import in Shown means the window handle exists, so the handlers'
            // BeginInvoke calls have somewhere to post.
            form.Shown += delegate { state.Import(zipPath, "Example Mod"); };
            Application.Run(form);

            // The archives are switched off (.big to .mod) just after the import ends.
            for (int i = 0; i < 100 && !File.Exists(game + "example.mod"); i++) System.Threading.Thread.Sleep(50);
            // The handler is attached right before Refresh, which raises ListEvent with the
            // installed and not-installed names.
            state.ListEvent += delegate(object sender, LogicListEventArgs e)
            {
                Console.WriteLine("Installed mods: " + string.Join(", ", e.InstalledMods));
                Console.WriteLine("Not installed: " + string.Join(", ", e.NotInstalled));
            };
            state.Refresh();

            // The earlier snapshot is read back from XML rather than reused, so the comparison
            // also exercises the save and load round trip.
            ProgramFileSystem saved = new ProgramFileSystem();
            saved.FromXmlFile(root + "/before.xml");
            ProgramFileSystem after = new ProgramFileSystem();
            after.FromLocalFileSystem(game);
            // Subtracting the current snapshot from the saved one gives what the import added,
            // printed from its root as a tree.
            Console.WriteLine("New in the game folder:");
            (saved - after).Root.Print();
        }
    }
}
