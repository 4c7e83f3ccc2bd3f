/*
 * A cursor scope that shows the arrow cursor from construction until it is disposed.
 */
using System.Windows.Input;

namespace WPFUtil.Cursor
{
	public class ArrowCursor : CursorScope
	{
		public ArrowCursor() : base(Cursors.Arrow)
		{			
		}
	}
}
