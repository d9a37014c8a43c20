/*
 * Abstract base for one category of game content, tied to a parent Game. The CONTENT_TYPE enum
 * lists the categories. The static table contentTypeInfo maps each member to a printable name and
 * to a key string equal to the member's name. The four static lookups scan that table linearly.
 * Unknown input gives "Unknown" for names or CONTENT_TYPE_OTHER for types.
 */
using System;
using System.Collections;

namespace QuaviVex
{
    public abstract class GameContentType
    {
        /// <summary>
        /// NUM_CONTENT_TYPES must stay last: its value, 11, is the member count that sizes
        /// contentTypeInfo. A new type needs an enum entry before it and a matching table row.
        /// </summary>
        public enum CONTENT_TYPE
        {
            CONTENT_TYPE_GAME,
            CONTENT_TYPE_MOD,
            CONTENT_TYPE_MAP,
            CONTENT_TYPE_SKIN,
            CONTENT_TYPE_MODEL,
            CONTENT_TYPE_SOUND,
            CONTENT_TYPE_DEMO,
            CONTENT_TYPE_OTHER,
            CONTENT_TYPE_TOOL,
            CONTENT_TYPE_STREAMED_VIDEO,
            CONTENT_TYPE_DOWNLOADED_VIDEO,

            NUM_CONTENT_TYPES
        }

        #region Abstract Methods
        public abstract string GetContentName();
        public abstract CONTENT_TYPE GetContentType();
        public abstract ArrayList GetAvailableContentList();
        public abstract Game GetParentGame();
        public abstract string GetInternalName();
        #endregion

        #region Helper functions
        /// <summary>
        /// CONTENT_TYPE_MAP gives "Map". A value with no row, such as NUM_CONTENT_TYPES, gives
        /// "Unknown".
        /// </summary>
        static public string GetPrintableNameForType(CONTENT_TYPE contentType)
        {
            for (int i = 0; i < contentTypeInfo.Length; i++)
            {
                if ((CONTENT_TYPE)contentTypeInfo[i][m_TypeIdIndex] == contentType)
                {
                    return contentTypeInfo[i][m_PrintableNameIndex].ToString(); 
                }
            }
            return "Unknown";
        }

        /// <summary>
        /// The match ignores case, so "videostream" gives CONTENT_TYPE_STREAMED_VIDEO. An unmatched
        /// name gives OTHER, the same result as "Other", and a null name throws
        /// NullReferenceException.
        /// </summary>
        static public CONTENT_TYPE GetTypeForPrintableName(string name)
        {
            for (int i = 0; i < contentTypeInfo.Length; i++)
            {
                string tmp = contentTypeInfo[i][m_PrintableNameIndex].ToString().ToLower();
                if (tmp.Equals(name.ToLower()))
                {
                    return (CONTENT_TYPE)(contentTypeInfo[i][m_TypeIdIndex]);
                }
            }
            return CONTENT_TYPE.CONTENT_TYPE_OTHER;
        }

        /// <summary>
        /// Returns the key column: CONTENT_TYPE_MAP gives "CONTENT_TYPE_MAP".
        /// </summary>
        static public string GetContentNameForType(CONTENT_TYPE contentType)
        {
            for (int i = 0; i < contentTypeInfo.Length; i++)
            {
                if ((CONTENT_TYPE)contentTypeInfo[i][m_TypeIdIndex] == contentType)
                {
                    return contentTypeInfo[i][m_TypeIdStringIndex].ToString();
                }
            }
            return "Unknown";
        }

        /// <summary>
        /// Unlike the printable-name lookup, this match is case-sensitive, so "content_type_map"
        /// falls through to CONTENT_TYPE_OTHER.
        /// </summary>
        static public CONTENT_TYPE GetContentTypeForKey(string name)
        {
            for (int i = 0; i < contentTypeInfo.Length; i++)
            {
                if (contentTypeInfo[i][m_TypeIdStringIndex].ToString().Equals(name))
                {
                    return (CONTENT_TYPE)(contentTypeInfo[i][m_TypeIdIndex]);
                }
            }
            return CONTENT_TYPE.CONTENT_TYPE_OTHER;
        }
        /// <summary>
        /// Each row is {enum value, printable name, key string}. The declared length makes the
        /// compiler reject a row count that differs from NUM_CONTENT_TYPES.
        /// </summary>
        static public object[][] contentTypeInfo = new object[(int)CONTENT_TYPE.NUM_CONTENT_TYPES][]
        {
            new object[] {CONTENT_TYPE.CONTENT_TYPE_GAME, "Game", "CONTENT_TYPE_GAME"},
            new object[] {CONTENT_TYPE.CONTENT_TYPE_MOD, "Mod", "CONTENT_TYPE_MOD"},
            new object[] {CONTENT_TYPE.CONTENT_TYPE_MAP, "Map", "CONTENT_TYPE_MAP"},
            new object[] {CONTENT_TYPE.CONTENT_TYPE_SKIN, "Skin", "CONTENT_TYPE_SKIN"},
            new object[] {CONTENT_TYPE.CONTENT_TYPE_MODEL, "Model", "CONTENT_TYPE_MODEL"},
            new object[] {CONTENT_TYPE.CONTENT_TYPE_SOUND, "Sound", "CONTENT_TYPE_SOUND"},
            new object[] {CONTENT_TYPE.CONTENT_TYPE_DEMO, "Demo", "CONTENT_TYPE_DEMO"},
            new object[] {CONTENT_TYPE.CONTENT_TYPE_OTHER, "Other", "CONTENT_TYPE_OTHER"},
            new object[] {CONTENT_TYPE.CONTENT_TYPE_TOOL, "Tool", "CONTENT_TYPE_TOOL"},
            new object[] {CONTENT_TYPE.CONTENT_TYPE_STREAMED_VIDEO, "VideoStream", "CONTENT_TYPE_STREAMED_VIDEO"},
            new object[] {CONTENT_TYPE.CONTENT_TYPE_DOWNLOADED_VIDEO, "VideoDownload", "CONTENT_TYPE_DOWNLOADED_VIDEO"},
        };
        /// <summary>
        /// Column indices into each contentTypeInfo row.
        /// </summary>
        private const int m_TypeIdIndex = 0;
        private const int m_PrintableNameIndex = 1;
        private const int m_TypeIdStringIndex = 2;
        #endregion
    }
}
