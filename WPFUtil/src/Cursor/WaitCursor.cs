/*
 * A cursor scope that shows the wait cursor from construction until it is disposed.
 */
using System.Windows.Input;

namespace WPFUtil.Cursor
{
	public class WaitCursor : CursorScope
	{
		public WaitCursor() : base(Cursors.Wait)
		{
		}
	}
}
