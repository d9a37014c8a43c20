/*
 * Declares shared delegate and enum types with no logic: event signatures for refresh, download,
 * map and mod installation, errors, news, lists, images and map lists, plus the outcome of showing
 * a cleaned list and the kinds of content that can be browsed.
 */
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace Logic
{
	public delegate void RefreshDelegate();
	public delegate void DownloadDelegate(string displayName,bool resume);

	public enum ShowCleanedListResult
	{
		ListEmpty,
		ListDisplayedToUser
	}

	public delegate void MapInstalledEvent (MapInstalledEventArgs e);  
	public delegate void ModInstalledEvent(ModInstalledEventArgs e);

	public delegate void LogicErrorEvent(object sender,LogicErrorEventArgs e);
	public delegate void LogicNewsEvent(object sender,LogicNewsEventArgs e);
	public delegate void LogicListEvent(object sender,LogicListEventArgs e);
	public delegate void LogicImageEvent(object sender,LogicImageEventArgs e);

	public delegate void LogicMapListEvent(object sender,LogicMapListEventArgs e);
}

namespace MTMods
{
	public enum BrowseType
	{Game,Mod,Map,Tool};
}
