/*
 * A tree node for a program's directory layout: each container holds named child containers and
 * FileData entries and links back to its parent. Path rebuilds a backslash-joined relative path by
 * walking up the parents. The minus operator builds a new tree that holds only what the right-hand
 * tree adds or changes compared with the left one.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace VapourShared
{
	public class FileContainer
	{
		public FileContainer(FileContainer parent)
		{
			this.m_parent = parent;
		}

		public FileContainer(FileContainer parent, string name)
		{
			this.m_parent = parent;
			this.m_name = name;
		}

		public FileContainer()
		{
		}

		public string Name
		{
			get { return this.m_name; }
			set { this.m_name = value; }
		}

		public FileContainer Parent
		{
			get { return this.m_parent; }
			set { this.m_parent = value; }
		}

		public FileContainerList Containers
		{
			get { return this.m_fcList; }
		}

		public FileList Files
		{
			get { return this.m_fdList; }
		}

		/// <summary>
		/// Walks up the parents, prefixing each name. The root's null name leaves a leading
		/// backslash, which TrimStart removes. For example, root &gt; bin &gt; x gives "bin\x\",
		/// and the root itself gives an empty string.
		/// </summary>
		public string Path
		{
			get
			{
				FileContainer fc = this.m_parent;
				string path = this.m_name;
				while (fc != null)
				{
					path = fc.Name + "\\" + path;
					fc = fc.Parent;
				}

				if (path == null)
				{
					return string.Empty;
				}
				else if (path != string.Empty)
				{
					return path.TrimStart('\\') + "\\";
				}

				return string.Empty;
			}
		}

		public static FileContainer operator -(FileContainer fc1, FileContainer fc2)
		{
			FileContainer fc = new FileContainer();
			CompareFC(fc1, fc2, fc);
			return fc;
		}

		/// <summary>
		/// Containers missing from fc1 are copied over by reference. Shared containers are compared
		/// recursively and added even when the result is empty. A file is kept when it is new, or
		/// when its MD5 differs and CreateOnly is not set.
		/// </summary>
		private static void CompareFC(FileContainer fc1, FileContainer fc2, FileContainer fc)
		{
			foreach (FileContainer child in fc2.Containers)
			{
				FileContainer fc1Child = fc1.Containers.Item(child.Name);

				if (fc1Child == null)
				{
					fc.Containers.Add(child);
				}
				else
				{
					FileContainer newFc = new FileContainer(fc, child.Name);
					CompareFC(fc1Child, child, newFc);
					fc.Containers.Add(newFc);
				}
			}

			foreach (FileData child in fc2.Files)
			{
				FileData fc1Child = fc1.Files.Item(child.Name);

				if (fc1Child == null || (fc1Child.MD5 != child.MD5 && child.CreateOnly != true))
				{
					fc.Files.Add(child);
				}
			}
		}

		public void Print()
		{
			foreach (FileData fd in this.Files)
			{
				// Path is empty at the root and ends in a separator below it.
				System.Console.WriteLine(this.Path + fd.Name);
			}

			foreach (FileContainer child in this.Containers)
			{
				child.Print();
			}
		}

		private string m_name;
		private FileContainer m_parent;
		private FileList m_fdList = new FileList();
		private FileContainerList m_fcList = new FileContainerList();
	}
}
