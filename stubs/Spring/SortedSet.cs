// Stand-in for Spring.NET's Spring.Collections.SortedSet (not part of this code): the distinct
// items of a collection in their natural order.
using System.Collections;

namespace Spring.Collections
{
    public class SortedSet : IEnumerable
    {
        private readonly ArrayList _items = new ArrayList();

        public SortedSet(ICollection collection)
        {
            foreach (object item in collection)
            {
                int index = _items.BinarySearch(item);
                if (index < 0)
                {
                    _items.Insert(~index, item);
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
