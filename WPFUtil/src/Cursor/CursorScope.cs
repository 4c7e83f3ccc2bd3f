/*
 * Sets Mouse.OverrideCursor while the object lives and restores the earlier override on Dispose,
 * so it fits a using block. ShowCursor saves the earlier value only on its first call after
 * construction or after Dispose. Repeated calls therefore keep the original value for restoring.
 * Exceptions while setting or restoring the cursor are swallowed.
 */
using System;
using System.Windows.Input;

namespace WPFUtil.Cursor
{
	public class CursorScope : IDisposable
	{
		System.Windows.Input.Cursor ScopeCursor { get; set; }
		System.Windows.Input.Cursor OldCursor { get; set; }
		bool OldCursorSaved { get; set; }

		public CursorScope(System.Windows.Input.Cursor cursor)
		{
			ScopeCursor = cursor;
			ShowCursor();
		}	
		
		public void ShowCursor()
		{
			try
			{
				if (!OldCursorSaved)
				{
					OldCursor = Mouse.OverrideCursor;
					OldCursorSaved = true;
				}
				Mouse.OverrideCursor = ScopeCursor;
			}
			catch
			{
				// Not enough user privileges, ignore exception
			}
		}
		public void Dispose()
		{
			try
			{
				Mouse.OverrideCursor = OldCursor;
				OldCursorSaved = false;
			}
			catch
			{
				// Not enough user privileges, ignore exception
			}
		}
	}
}
