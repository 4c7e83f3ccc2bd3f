/*
 * An observable collection that raises collection-change events and also offers the same untyped
 * access as the list version. GetAt returns null for an out-of-range index. Add and Remove convert
 * with "as T", so an object of another type reaches the collection as null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BureauServer.BusinessObjects
{
    public class ObservableCollectionOfSomeBusinessObjects<T> : ObservableCollection<T>, IListOfSomeBusinessObjects where T : BusinessObject
    {
        public BusinessObject GetAt(int index)
        {
            if (index < 0 || index >= this.Count)
                return null;
            else
                return this[index];
        }

        public void Add(BusinessObject item)
        {
            base.Add(item as T);
        }

        public bool Remove(BusinessObject item)
        {
            return base.Remove(item as T);
        }

        public new void Clear()
        {
            base.Clear();
        }
    }
}
