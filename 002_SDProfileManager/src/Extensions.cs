/*
 * Sorts an ObservableCollection in place with Move calls, so bound views see moves rather than a
 * reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SDProfileManager
{
    internal static class Extensions
    {
        public static void Sort<T>(this ObservableCollection<T> collection) where T:System.IComparable
        {
            List<T> sorted = collection.OrderBy(x => x).ToList();
            // Each pass moves the item that belongs at i into place, so [c,a,b] becomes [a,c,b],
            // then [a,b,c].
            for (int i = 0; i < sorted.Count; i++)
                collection.Move(collection.IndexOf(sorted[i]), i);
        }
    }
}
