using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Util.IO;
using WPFUtil.IO;

namespace WPFUtil.ValueConverters
{
	/// <summary>
	/// The image of a directory tree node (a DirectoryTreeInfo): the shell's open or closed folder
	/// icon for folders, the shell's icon of the file's type for files and log files.
	/// </summary>
	public class DirectoryTreeItemToImageConverter : IValueConverter
	{
		public static readonly DirectoryTreeItemToImageConverter Instance = new DirectoryTreeItemToImageConverter();

		private static BitmapSource _closedFolderBitmap;
		private static BitmapSource _openedFolderBitmap;

		public static BitmapSource ClosedFolderBitmap
		{
			get
			{
				if (_closedFolderBitmap == null)
				{
					_closedFolderBitmap = IconGetter.GetFolderIcon(false, false);
				}
				return _closedFolderBitmap;
			}
		}

		public static BitmapSource OpenedFolderBitmap
		{
			get
			{
				if (_openedFolderBitmap == null)
				{
					_openedFolderBitmap = IconGetter.GetFolderIcon(false, true);
				}
				return _openedFolderBitmap;
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			DirectoryTreeInfo info = value as DirectoryTreeInfo;
			if (info == null)
			{
				return null;
			}
			if (info.DirectoryTreeItem == DirectoryTreeItem.Folder)
			{
				return info.IsOpened ? OpenedFolderBitmap : ClosedFolderBitmap;
			}
			// The icon comes from the extension, so a file that is gone still gets one.
			return IconGetter.GetIconObject(info.FullPath, false, true);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
