/*
 * Reports whether the expected application is installed and how many mods it has, logging each
 * result through LogMT. Install detection combines the Settings.Instance path with a file version
 * check. ModCount queries CnCGeneralsState only after that check passes.
 */
using System.Diagnostics;
using System.IO;
using VelraNo;
using MTEnvironment;
using Logic;
namespace MTMods
{
    public static class MT25
    {
        public static bool MTInstalled
        {
            get
            {
                bool installed = false;
                try
                {
                    // The new object is discarded; because it is inside the try, any exception its
                    // construction throws reports not installed.
                    new CnCGeneralsState();
                    string mt25Environment = Settings.Instance.CurrentDirectory;
                    // A null CurrentDirectory passes this test, then Path.Combine throws and the
                    // catch yields false.
                    if (mt25Environment != string.Empty)
                    {
                        string file = Path.Combine(mt25Environment, "ModToaster.exe");
                        if (File.Exists(file))
                        {
                            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(file);
                            if (myFileVersionInfo.FileMajorPart == 0 && myFileVersionInfo.FileMinorPart == 2 && myFileVersionInfo.FileBuildPart == 5)
                            {
                                installed = true;
                            }
                        }
                    }
                } catch
                {
                    installed = false;
                }
                LogMT.Instance.Send("ModToaster 2.5 is installed: ", installed);
                return installed;
            }
        }

        public static string GetDataDirectory()
        {
            string data = Settings.Instance.DataDirectory;
            LogMT.Instance.Send("MT Datadirectory: ", data);
            return data;
        }

        public static int ModCount
        {
            get
            {
                int count = 0;
                try
                {

                    if (MTInstalled)
                    {
                        CnCGeneralsState state = new CnCGeneralsState();
                        count = state.ModCount;
                    }
                }
                catch
                {
                    count = 0;
                }
                //the mod toaster mod is not a real mod so remove 1 from count
                if (count > 0) {
                    count--;
                }
                
                LogMT.Instance.Send("ModcCount: ", count);
                return count;
            }
        }
    }
}
