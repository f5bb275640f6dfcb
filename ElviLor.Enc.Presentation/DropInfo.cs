using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Drag &amp; Drop 한 번에 대한 정보(끌어온 데이터, 놓을 대상, 삽입 위치).
/// </summary>
public class DropInfo
{
    /// <summary>
    /// No null checks; callers supply every value as-is.
    /// </summary>
    public DropInfo(IDataObject dataObject, object data, object targetItem, int insertIndex)
    {
        DataObject = dataObject;
        Data = data;
        TargetItem = targetItem;
        InsertIndex = insertIndex;
    }

    public IDataObject DataObject { get; }

    public object Data { get; }

    public object TargetItem { get; }

    public int InsertIndex { get; }
}
