/*
 * Wraps a pair of undo and redo callbacks as an IUndoUnit, so that Undo and Redo just run the
 * stored delegate.
 */
namespace ElviLor.Enc.Presentation;

/// <summary>
/// 되돌리기·다시하기 동작을 위임으로 받는 undo 단위입니다.
/// </summary>
public sealed class DelegateUndoUnit : IUndoUnit
{
    private readonly Action _undo;
    private readonly Action _redo;

    public DelegateUndoUnit(Action undo, Action redo, string? description)
    {
        ArgumentNullException.ThrowIfNull(undo);
        ArgumentNullException.ThrowIfNull(redo);
        _undo = undo;
        _redo = redo;
        // A null description becomes an empty string, so Description is never null.
        Description = description ?? string.Empty;
    }

    /// <inheritdoc/>
    public string Description { get; }

    /// <inheritdoc/>
    public void Undo() => _undo();

    /// <inheritdoc/>
    public void Redo() => _redo();
}
