/*
 * Three checklist kinds, with StandardCheckList as the zero default.
 */
namespace Bureau
{
    public enum CheckListType
    {
        StandardCheckList,
        GenericCheckList,
        PrivateCheckList
    }
}
