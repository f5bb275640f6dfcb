/*
 * Internal contract exposing a single parameterless Flush operation.
 */
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation {
    internal interface IStateFlush {
        void Flush();
    }
}
