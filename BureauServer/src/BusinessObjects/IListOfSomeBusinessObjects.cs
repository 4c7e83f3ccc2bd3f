/*
 * Lets code count, index, add to and remove from a typed list through the BusinessObject base
 * type.
 */
using System.Collections;

namespace BureauServer.BusinessObjects
{
	public interface IListOfSomeBusinessObjects : IEnumerable
	{
		int Count { get; }

		BusinessObject GetAt(int index);

		void Add(BusinessObject item);

		void RemoveAt(int index);

		bool Remove(BusinessObject item);

		void Clear();
	}
}
