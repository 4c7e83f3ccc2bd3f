using System;
using System.Windows.Media.Imaging;

namespace WPFUtil.IO
{
	/// <summary>
	/// One file of a file list: its icon, full path and dates, with the name parts the list
	/// shows.
	/// </summary>
	public class FileInfoItem
	{
		public FileInfoItem(BitmapSource icon, string path, DateTime created, DateTime lastWriteTime)
		{
			Icon = icon;
			Path = path;
			Created = created;
			LastWriteTime = lastWriteTime;
		}

		public BitmapSource Icon { get; set; }

		public string Path { get; set; }

		public DateTime Created { get; set; }

		public DateTime LastWriteTime { get; set; }

		/// <summary>
		/// The file name with extension.
		/// </summary>
		public string FileName
		{
			get { return System.IO.Path.GetFileName(Path); }
		}

		public string FileNameWithoutExtension
		{
			get { return System.IO.Path.GetFileNameWithoutExtension(Path); }
		}
	}
}
