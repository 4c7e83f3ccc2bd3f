namespace Util.CommonDialogSupport
{
    /// <summary>
    /// What a long job running on a worker thread reports to the dialog that shows its progress,
    /// and how it learns that the user cancelled.
    /// </summary>
    public interface IProgressContext
    {
        bool Canceled { get; }

        void UpdateProgress(double progress);

        void UpdateStatus(string status);

        void MessageError(string errorMessage);

        /// <summary>
        /// The job is done; the dialog resets its progress and lets the user go on.
        /// </summary>
        void Finish();
    }
}
