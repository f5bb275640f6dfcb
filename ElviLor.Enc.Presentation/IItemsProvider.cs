/*
 * Synchronously reports a total item count and returns a slice starting at startIndex.
 */
using System.Collections.Generic;

namespace ElviLor.Enc.Presentation {
    public interface IItemsProvider<T> {
        int GetCount();
        IList<T> GetRange(int startIndex, int count);
    }
}
