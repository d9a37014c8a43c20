/*
 * Produces a game's stats page by filling an HTML template. GenerateGameStats fills m_myStats with
 * placeholder-to-value pairs. GenerateStatsHTML then replaces each placeholder on every template
 * line and writes stats/<key>.html. The base class is an inactive default with no parent game.
 */
using System;
using System.Collections;
using System.IO;

namespace QuaviVex
{
    public class GameStatsParser
    {
        public GameStatsParser()
        {
            m_myStats = new Hashtable();
            // This calls the virtual GetGameName from the base constructor. An override therefore
            // runs before the subclass constructor body and must not depend on fields set there.
            SetDefaultVariables();
        }

 #region Methods
        public virtual Game GetParentGame() 
        {
            return null; 
        }

        public virtual bool ShouldBeActive()
        {
            return false;
        }

        public virtual string GetGameName()
        {
            return String.Empty;
        }

        public virtual string GetGameKey()
        {
            return "vapour";
        }

        public virtual string GetTemplateFile()
        {
            return @"stats/default.html";
        }

        // Fills out the m_myStats Hashtable.
        public virtual void GenerateGameStats()
        {
        }

        public virtual string GenerateStatsHTML()
        {
            // Both this path and the template path are relative, so they resolve against the
            // process's current directory.
            string outputFile = @"stats/" + GetGameKey() + ".html";
            // Any I/O or replacement error is swallowed. The output path is returned whether or
            // not the file was fully written.
            try
            {
                using (StreamReader instream = new StreamReader(GetTemplateFile()))
                using (StreamWriter outstream = new StreamWriter(outputFile))
                {
                    string aLine;
                    while ((aLine = instream.ReadLine()) != null)
                    {
                        // Hashtable enumeration order is unspecified. When one key is a prefix of
                        // another, such as "$GAME" and "$GAME_NAME", the result can depend on
                        // which is replaced first.
                        foreach (string key in m_myStats.Keys)
                        {
                            aLine = aLine.Replace(key, m_myStats[key].ToString());
                        }
                        outstream.WriteLine(aLine);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return outputFile;
        }
#endregion

#region Helper Methods
        private void SetDefaultVariables()
        {
            // Hashtable.Add throws ArgumentException on a duplicate key, so a subclass must set
            // "$GAME_NAME" with the indexer, not Add.
            m_myStats.Add("$GAME_NAME", GetGameName());
        }
#endregion

#region Member variables
        protected Hashtable m_myStats;
#endregion
    }
}
