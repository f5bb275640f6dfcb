using System.Collections.ObjectModel;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 항목 수가 <see cref="Capacity"/>를 넘으면 가장 오래된 항목부터 버리는 <see cref="ObservableCollection{T}"/>입니다.
/// </summary>
public class LimitedObservableCollection<T> : ObservableCollection<T>
{
    private int _capacity;

    /// <summary>
    /// 생성자.
    /// </summary>
    /// <param name="capacity">
    /// 항목 수 상한. 0 또는 음수면 무제한.
    /// </param>
    public LimitedObservableCollection(int capacity)
    {
        _capacity = capacity;
    }

    /// <summary>
    /// 항목 수 상한입니다. 0 또는 음수면 무제한이며, 줄이면 넘는 항목을 바로 버립니다.
    /// </summary>
    public int Capacity
    {
        get => _capacity;
        set
        {
            _capacity = value;
            Trim();
        }
    }

    /// <inheritdoc />
    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        Trim();
    }

    private void Trim()
    {
        // The oldest item sits at index 0.
        while (_capacity > 0 && Count > _capacity)
        {
            RemoveItem(0);
        }
    }
}
