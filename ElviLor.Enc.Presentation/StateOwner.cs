using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 훅이 상태를 붙일 소유자(<see cref="IStateOwner"/>)를 찾습니다.
/// </summary>
public static class StateOwner
{
    /// <summary>
    /// IStateOwner 가 아닌 소유자마다 하나의 컨테이너를 소유자가 살아 있는 동안 둡니다.
    /// </summary>
    private static readonly ConditionalWeakTable<INotifyPropertyChanged, StateContainer> Containers = new();

    /// <summary>
    /// 소유자가 IStateOwner 면 그 자신을, 아니면 소유자에 묶인 StateContainer 를 돌려줍니다.
    /// </summary>
    /// <param name="owner">
    /// 상태의 소유자.
    /// </param>
    public static IStateOwner For(INotifyPropertyChanged owner)
    {
        ArgumentNullException.ThrowIfNull(owner);

        return owner as IStateOwner ?? Containers.GetValue(owner, static _ => new StateContainer());
    }
}
