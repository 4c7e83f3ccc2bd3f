/*
 * Delegate type for work that is handed an IProgressContext and returns nothing.
 */
namespace WPFUtil.CommonDialogs
{
	public delegate void ProgressWorkerDelegate(Util.CommonDialogSupport.IProgressContext progressContext);
}
