/*
 * A plain record for one file in a program layout: name, size, MD5 hex string, optional zip name
 * and size, and a CreateOnly flag.
 */
namespace VapourShared
{
	public class FileData
	{
		public FileData()
		{
		}

		public string Name
		{
			get
			{
				return this.m_name;
			}
			set
			{
				this.m_name = value;
			}
		}

		public ulong Size
		{
			get
			{
				return this.m_size;
			}
			set
			{
				this.m_size = value;
			}
		}

		public string MD5
		{
			get
			{
				return this.m_md5;
			}
			set
			{
				this.m_md5 = value;
			}
		}

		public string ZipName
		{
			get
			{
				return this.m_zipName;
			}
			set
			{
				this.m_zipName = value;
			}
		}

		public ulong ZipSize
		{
			get
			{
				return this.m_zipSize;
			}
			set
			{
				this.m_zipSize = value;
			}
		}

		/// <summary>
		/// When true, an MD5 change alone does not put the file into a FileContainer difference.
		/// </summary>
		public bool CreateOnly
		{
			get
			{
                return this.m_create;
			}
			set
			{
				this.m_create = value;
			}
		}

		private string m_name;
		private ulong m_size;
        private string m_zipName;
        private ulong m_zipSize;
		private bool m_create;
		/// <summary>
		/// Defaults to "0", the same value hashing assigns when a local file cannot be read.
		/// </summary>
		private string m_md5 = "0";
	}
}
