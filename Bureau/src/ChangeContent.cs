/*
 * An enum of five content-change options, with None as the zero default.
 */
namespace Bureau
{
    public enum ChangeContent
    {
        None,
        ListUpFormDown,
        OnlyList,
        OnlyForm,
        GotoForm
    }
}
