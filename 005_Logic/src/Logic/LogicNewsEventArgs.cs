using System;

namespace Logic
{
	/// <summary>
	/// LogicNewsEventArgs handles the news, it's a url that points to
	/// a special site for news.
	/// </summary>
	public class LogicNewsEventArgs
	{
		private string url;

		#region Constructors (1) 

		/// <summary>
		/// A null url is refused at once, so Url never returns null; an empty string is still
		/// accepted.
		/// </summary>
		public LogicNewsEventArgs(string url)
		{
			if (url == null) throw new Exception("url can't be null!");
			this.url = url;
		}

		#endregion Constructors 

		#region Properties (1) 

		public string Url
		{
			get { return url; }
		}
		
		#endregion Properties 
	}
}
