using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace WPFUtil.IO
{
	/// <summary>
	/// Gets the shell's icon for a file or folder as a WPF image, through SHGetFileInfo.
	/// </summary>
	public static class IconGetter
	{
		/// <summary>
		/// The icon of fileName as a BitmapSource, or null when the shell has none. With
		/// useFileAttributes the file need not exist: the icon comes from the name's extension
		/// (for example "X.pdf").
		/// </summary>
		public static object GetIconObject(string fileName, bool largeIcon, bool useFileAttributes)
		{
			return GetIcon(fileName, largeIcon, useFileAttributes, false, false);
		}

		/// <summary>
		/// The shell's folder icon, open or closed.
		/// </summary>
		public static BitmapSource GetFolderIcon(bool largeIcon, bool opened)
		{
			return GetIcon("folder", largeIcon, true, true, opened);
		}

		private static BitmapSource GetIcon(string path, bool largeIcon, bool useFileAttributes, bool isDirectory, bool opened)
		{
			uint flags = NativeMethods.SHGFI_ICON | (largeIcon ? NativeMethods.SHGFI_LARGEICON : NativeMethods.SHGFI_SMALLICON);
			if (useFileAttributes)
			{
				flags |= NativeMethods.SHGFI_USEFILEATTRIBUTES;
			}
			if (opened)
			{
				flags |= NativeMethods.SHGFI_OPENICON;
			}
			uint attributes = isDirectory ? NativeMethods.FILE_ATTRIBUTE_DIRECTORY : NativeMethods.FILE_ATTRIBUTE_NORMAL;
			NativeMethods.SHFILEINFO info = new NativeMethods.SHFILEINFO();
			IntPtr result = NativeMethods.SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags);
			if (result == IntPtr.Zero || info.hIcon == IntPtr.Zero)
			{
				return null;
			}
			try
			{
				BitmapSource bitmap = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				bitmap.Freeze();
				return bitmap;
			}
			finally
			{
				NativeMethods.DestroyIcon(info.hIcon);
			}
		}

		private static class NativeMethods
		{
			public const uint SHGFI_ICON = 0x100;
			public const uint SHGFI_LARGEICON = 0x0;
			public const uint SHGFI_SMALLICON = 0x1;
			public const uint SHGFI_OPENICON = 0x2;
			public const uint SHGFI_USEFILEATTRIBUTES = 0x10;
			public const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
			public const uint FILE_ATTRIBUTE_NORMAL = 0x80;

			[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
			public struct SHFILEINFO
			{
				public IntPtr hIcon;
				public int iIcon;
				public uint dwAttributes;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
				public string szDisplayName;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
				public string szTypeName;
			}

			[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
			public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

			[DllImport("user32.dll")]
			public static extern bool DestroyIcon(IntPtr hIcon);
		}
	}
}
