using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Logic;
using Xunit;
using Env = Tests.LogicEnvironment;

namespace Tests
{
    public class GameFolderTests
    {
        /// <summary>Puts the Notepad stand-in on PATH; returns the file where it records its calls.</summary>
        internal static string UseNotepadStandIn()
        {
            // A new record file on each call keeps one test's Notepad calls apart from another's.
            string record = Path.Combine(Env.Root, "notepad-" + Guid.NewGuid() + ".log");
            Environment.SetEnvironmentVariable("NOTEPAD_LOG", record);
            // The stubs folder is added only once, so repeated calls don't keep growing PATH. The
            // ':' separator is the Unix one.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(TestSupport.Stubs))
            {
                Environment.SetEnvironmentVariable("PATH", TestSupport.Stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            }
            return record;
        }

        private static string[] WaitForNotepad(string record)
        {
            // Notepad runs as a separate process, so the test waits for the record file to appear.
            // Its first line is the path of the file that was opened.
            TestSupport.WaitUntil(() => File.Exists(record), "Notepad's stand-in is called");
            return File.ReadAllLines(record);
        }

        [Fact]
        public void CleanGameDirMovesStrayFilesAndTheCleanedListIsShown()
        {
            Env.ImportMod("delta mod", "delta.big", "archive", "delta/rules.ini", "rules");
            // The list uses backslashes and mixed case, as in Data\Game.ini, while the file on
            // disk is data/game.ini, so keeping that file shows names are matched across case and
            // separator.
            File.WriteAllText(Env.Data + "/game.lst", "generals.exe\r\nData\\Game.ini\r\n");
            Directory.CreateDirectory(Env.Game + "data");
            File.WriteAllText(Env.Game + "generals.exe", "game");
            File.WriteAllText(Env.Game + "data/game.ini", "ini");
            Directory.CreateDirectory(Env.Game + "extras");
            File.WriteAllText(Env.Game + "extras/stray.txt", "stray");

            // The imported mod's files, delta.mod and delta/rules.ini, must stay even though
            // game.lst does not name them.
            Env.State.CleanGameDir();
            Assert.False(File.Exists(Env.Game + "extras/stray.txt"));
            // A stray file keeps its relative path under FileRelocationFolder.
            Assert.True(File.Exists(Env.State.FileRelocationFolder + "/extras/stray.txt"));
            foreach (string kept in new[] { "generals.exe", "data/game.ini", "delta.mod", "delta/rules.ini" })
            {
                Assert.True(File.Exists(Env.Game + kept), kept + " stays");
            }

            string record = UseNotepadStandIn();
            // A folder holding moved files gets its list shown, and a folder that doesn't exist
            // gives ListEmpty.
            Assert.Equal(ShowCleanedListResult.ListDisplayedToUser, Env.State.ShowCleanedList(Env.Game, Env.State.FileRelocationFolder));
            string shown = WaitForNotepad(record)[0];
            // The file handed to Notepad lists the moved files, one per line.
            Assert.Contains(File.ReadAllLines(shown), line => line.EndsWith("stray.txt"));
            Assert.Equal(ShowCleanedListResult.ListEmpty, Env.State.ShowCleanedList(Env.Game, Env.Root + "/missing"));

            // With TossYourCookies set to CleanGame, CleanGameDir throws ApplicationException.
            // finally resets it so the other tests run normally.
            VelraNo.BelnoZaLogger.TossYourCookies = VelraNo.ThrowAnException.CleanGame;
            try
            {
                Assert.Throws<ApplicationException>(() => Env.State.CleanGameDir());
            }
            finally
            {
                VelraNo.BelnoZaLogger.TossYourCookies = VelraNo.ThrowAnException.None;
            }
        }

        /// <summary>The state as a game's own state class sees it, for its folder helper.</summary>
        private class FolderState : CnCGeneralsState
        {
            /// <summary>
            /// This exposes the inherited DeleteDirectory so the test can call it.
            /// </summary>
            public void Delete(string folder) { DeleteDirectory(folder); }
        }

        [Fact]
        public void NestedFoldersAreDeletedWithoutAnError()
        {
            string folder = TestSupport.NewFolder("nested");
            // Two levels of subfolders check that deletion reaches nested content, and any failure
            // would arrive as an ErrorEvent.
            Directory.CreateDirectory(Path.Combine(folder, "a", "b"));
            FolderState state = new FolderState();
            List<string> errors = new List<string>();
            state.ErrorEvent += delegate(object sender, LogicErrorEventArgs e) { errors.Add(e.ErrorMessage); };
            state.Delete(folder);
            Assert.Empty(errors);
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void FileListIsShownInNotepadAndFetchedFromAUrl()
        {
            // ViewCCZHFilesList reads game.lst from the install folder and writes game.txt beside
            // it, and that is the file Notepad gets.
            File.WriteAllText(Env.Install + "game.lst", "generals.exe\n");
            string record = UseNotepadStandIn();
            Env.State.ViewCCZHFilesList();
            Assert.EndsWith("game.txt", WaitForNotepad(record)[0]);
            Assert.True(File.Exists(Env.Install + "game.txt"));

            int port = TestSupport.FreePort();
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            files["/game.lst"] = Encoding.ASCII.GetBytes("generals.exe\ndata\\game.ini\n");
            // GetGameConfig saves game.lst in the current directory, so the test switches to a
            // fresh folder and restores the old one in finally.
            string previous = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(TestSupport.NewFolder("config"));
            try
            {
                // The as-cast lets using stop the server whatever type Serve returns, and a null
                // result is simply skipped by using.
                using (TestSupport.Serve(port, files) as IDisposable)
                {
                    Env.State.GetGameConfig("http://127.0.0.1:" + port + "/game.lst");
                }
                // The contents are compared exactly, including the \n line ends served above.
                Assert.Equal("generals.exe\ndata\\game.ini\n", File.ReadAllText("game.lst"));
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }

        [Fact]
        public void PrintListPrintsTheFileListOnThePdfPrinter()
        {
            // Ninety lines make the printout run to two pages, which pdfinfo confirms below.
            string[] lines = Enumerable.Range(1, 90).Select(i => "data\\file" + i + ".ini").ToArray();
            File.WriteAllLines(Env.Data + "/game.lst", lines);
            // The PDF printer writes into a PDF folder under the user's Personal folder, and only
            // files written after one second before printing count.
            string output = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PDF");
            Directory.CreateDirectory(output);
            DateTime start = DateTime.Now.AddSeconds(-1);
            Env.State.PrintList();
            Func<string[]> printed = () => Directory.GetFiles(output, "*.pdf").Where(f => File.GetLastWriteTime(f) > start).ToArray();
            TestSupport.WaitUntil(() => printed().Length > 0, "the printer writes a PDF");
            string pdf = printed()[0];
            // The font joins "fi" into one glyph, so the lines are found by what follows it.
            TestSupport.WaitUntil(() => Run("pdftotext", "\"" + pdf + "\" -").Contains("le90.ini"), "the PDF holds the last line");
            Assert.Contains("le1.ini", Run("pdftotext", "\"" + pdf + "\" -"));
            // sed cuts pdfinfo's "Pages:" line down to the number alone.
            Assert.Equal("2", Run("sh", "-c \"pdfinfo '" + pdf + "' | sed -n 's/^Pages: *//p'\"").Trim());
        }

        private static string Run(string program, string arguments)
        {
            // The output is read to the end before WaitForExit so that a full pipe cannot stall
            // the child process.
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
