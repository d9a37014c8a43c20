/*
 * Maps a BrowseType to the XML list file for that kind of content, under modinfo\gamelayout in the
 * process's working directory.
 */
using System;
using System.IO;

namespace MTMods
{
	public class BrowseTypeInfo
	{
		private readonly BrowseType _type;
		public BrowseType Type
		{
			get
			{
				return _type;
			}
		}

		public string PathToContentList
		{
			get
			{
				// The working directory is read on every access, so the result follows later
				// directory changes; a BrowseType missing from the switch yields an empty string.
				string path = string.Empty;
				switch (this.Type)
				{
					case BrowseType.Game:
						path = Directory.GetCurrentDirectory() + @"\modinfo\gamelayout\games.xml";
						break;
					case BrowseType.Map:
						path = Directory.GetCurrentDirectory() + @"\modinfo\gamelayout\maps.xml";
						break;
					case BrowseType.Mod:
						path = Directory.GetCurrentDirectory() + @"\modinfo\gamelayout\mods.xml";
						break;
					case BrowseType.Tool:
						path = Directory.GetCurrentDirectory() + @"\modinfo\gamelayout\tools.xml";
						break;
				}

				return path;
			}
		}

		public BrowseTypeInfo(BrowseType Type)
		{
			_type = Type;
		}
	}
}
