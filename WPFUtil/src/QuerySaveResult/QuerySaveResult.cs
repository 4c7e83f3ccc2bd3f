using WPFUtil.Enums;

namespace WPFUtil.QuerySaveResult;

/// <summary>
/// The answer to "save the changes?" when a form is left: which choice was taken, and whether the
/// user was asked at all (UserInteractionDone), so callers need not ask again.
/// </summary>
public class QuerySaveResult
{
	public QuerySaveResult()
	{
	}

	public QuerySaveResult(QuerySaveAnswer querySaveAnswer)
	{
		QuerySaveAnswer = querySaveAnswer;
	}

	public QuerySaveResult(QuerySaveAnswer querySaveAnswer, bool userInteractionDone)
	{
		QuerySaveAnswer = querySaveAnswer;
		UserInteractionDone = userInteractionDone;
	}

	public QuerySaveAnswer QuerySaveAnswer { get; set; }

	/// <summary>
	/// True when the user was asked, so the caller must not ask again.
	/// </summary>
	public bool UserInteractionDone { get; set; }

	/// <summary>
	/// The user cancelled, or saving failed: the caller must stay where it is.
	/// </summary>
	public bool IsCanceled
	{
		get { return QuerySaveAnswer == QuerySaveAnswer.Cancel; }
	}
}
