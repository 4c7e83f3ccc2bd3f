/*
 * Holds id and text pairs: one untyped with an object id and string text, and one generic whose
 * constructor sets both.
 */
namespace Util.DataClasses
{
    public class ComboBoxEntry
    {
        public object Id { get; set; }
        public string Text { get; set; }
    }

    public class ComboBoxEntryGeneric<TKey, TValue>
    {
        public ComboBoxEntryGeneric(TKey id, TValue text)
        {
            Id = id;
            Text = text;
        }

        public TKey Id { get; set; }
        public TValue Text { get; set; }
    }
}
