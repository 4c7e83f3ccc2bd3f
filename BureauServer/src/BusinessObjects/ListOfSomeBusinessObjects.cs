/*
 * A generic list that also offers untyped access through IListOfSomeBusinessObjects. GetAt returns
 * null for an index below zero or at Count or beyond. Add and Remove convert with "as T", so an
 * object of another type is passed on as null.
 */
using System.Collections.Generic;

namespace BureauServer.BusinessObjects
{
    public class ListOfSomeBusinessObjects<T> : List<T>, IListOfSomeBusinessObjects where T : BusinessObject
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
