/*
 * Declares a cancellable asynchronous item source that reports a total count and returns a slice
 * by start index.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElviLor.Enc.Presentation {
    public interface IAsyncItemsProvider<T> {
        Task<int> GetCountAsync(CancellationToken token);
        Task<IList<T>> GetRangeAsync(int startIndex, int count, CancellationToken token);
    }
}
