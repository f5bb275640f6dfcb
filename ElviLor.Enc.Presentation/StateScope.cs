using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 뷰 상태(<see cref="UseStateExtension"/>)를 나누어 갖는 범위: 요소의 창, 창이 없으면 가장 바깥 조상입니다.
/// </summary>
public static class StateScope
{
    /// <summary>
    /// One dictionary per scope element, kept while the element lives.
    /// </summary>
    private static readonly ConditionalWeakTable<DependencyObject, ViewStateDictionary> Scopes = new();

    /// <summary>
    /// Shared by every caller that has no scope.
    /// </summary>
    private static readonly ViewStateDictionary Shared = new();

    /// <summary>
    /// 요소의 범위를 찾습니다: 요소의 창, 없으면 가장 바깥 조상(요소 자신일 수 있음).
    /// </summary>
    /// <param name="element">
    /// 대상 요소.
    /// </param>
    public static DependencyObject FindScope(DependencyObject element)
    {
        ArgumentNullException.ThrowIfNull(element);

        if (Window.GetWindow(element) is { } window)
        {
            return window;
        }

        var current = element;
        while (GetParent(current) is { } parent)
        {
            current = parent;
        }

        return current;
    }

    /// <summary>
    /// 범위의 상태 사전을 돌려줍니다. 처음 쓸 때 만들며, null 범위는 하나의 공유 사전을 씁니다.
    /// </summary>
    /// <param name="scope">
    /// <see cref="FindScope"/>로 찾은 범위.
    /// </param>
    public static ViewStateDictionary GetStates(DependencyObject? scope)
        => scope is null ? Shared : Scopes.GetValue(scope, static _ => new ViewStateDictionary());

    /// <summary>
    /// The visual parent, else the logical one (content elements and popups have no visual parent).
    /// </summary>
    private static DependencyObject? GetParent(DependencyObject element)
        => (element is Visual or Visual3D ? VisualTreeHelper.GetParent(element) : null)
           ?? LogicalTreeHelper.GetParent(element);
}
