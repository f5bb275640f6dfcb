using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

// React 훅 형태의 <c>UseState</c> 패밀리 — 상태를 소유자의 컨테이너에 연결하여 생성합니다.
public static class StateHooks
{
    /// <summary>
    /// 소유자에 속하는 상태를 만듭니다(컨테이너=소유자).
    /// </summary>
    /// <typeparam name="T">
    /// 객체 타입.
    /// </typeparam>
    /// <param name="owner">
    /// 객체.
    /// </param>
    /// <param name="initialValue">
    /// 초기값.
    /// </param>
    /// <param name="name">
    /// 객체 이름.
    /// </param>
    /// <param name="configure">
    /// 상태 구성
    /// </param>
    /// <param name="comparer">
    /// 비교 객체.
    /// </param>
    public static StateHandle<T> UseState<T>(
        this INotifyPropertyChanged owner,
        T initialValue = default!,
        string? name = null,
        Action<State<T>>? configure = null, IEqualityComparer<T>? comparer = null)
    {
        ArgumentNullException.ThrowIfNull(owner);

        // Resolves the container for this owner.
        var stateOwner = StateOwner.For(owner);
        // The owner's dispatcher is given so notifications target it.
        var state = new State<T>(initialValue, stateOwner.StateDispatcher, comparer);
        // Attached before configure so builders like Broadcast and Validate find the owner and
        // name.
        state.Attach(stateOwner, name);
        configure?.Invoke(state);
        // The state is disposed together with its owner's container.
        stateOwner.RegisterStateDisposable(state);

        return new StateHandle<T>(state);
    }

    /// <summary>
    /// 바인딩 링크를 구성하는 객체.
    /// </summary>
    /// <typeparam name="T">
    /// 객체 형태.
    /// </typeparam>
    /// <typeparam name="TOwner">
    /// 소유자 형태.
    /// </typeparam>
    /// <param name="owner">
    /// 소유자 객체.
    /// </param>
    /// <param name="property">
    /// 속성.
    /// </param>
    /// <param name="configure">
    /// 구성 객체.
    /// </param>
    /// <exception cref="ArgumentException">
    /// 잘못된 인자에 대한 오류거나.
    /// </exception>
    /// <exception cref="ArgumentNullException">
    /// 참조 객체 없음.
    /// </exception>
    public static StateHandle<T> UseProperty<TOwner, T>(
        this TOwner owner,
        Expression<Func<TOwner, T>> property,
        Action<State<T>>? configure = null) where TOwner : class, INotifyPropertyChanged
    {
        ArgumentNullException.ThrowIfNull(owner);
        ArgumentNullException.ThrowIfNull(property);

        // Accepts only x => x.Prop on the lambda parameter itself; nested chains or fields are
        // rejected.
        if (property.Body is not MemberExpression { Member: PropertyInfo propertyInfo } member
            || member.Expression != property.Parameters[0])
        {
            throw new ArgumentException("[UseProperty] 단순 속성 접근 식만 지원합니다. (예: x => x.Name)", nameof(property));
        }

        if (!propertyInfo.CanWrite)
        {
            throw new ArgumentException($"[UseProperty] '{propertyInfo.Name}'은(는) 쓰기 가능한 속성이어야 합니다.", nameof(property));
        }

        var getter = property.Compile();
        // GetSetMethod(true) also finds non-public setters.
        var setter = propertyInfo.GetSetMethod(true)
            ?? throw new ArgumentException($"[UseProperty] '{propertyInfo.Name}'의 setter를 찾을 수 없습니다.", nameof(property));

        // An open-instance delegate, so each write avoids reflection.
        var setterDelegate = (Action<TOwner, T>)Delegate.CreateDelegate(typeof(Action<TOwner, T>), setter);

        var stateOwner = StateOwner.For(owner);
        var state = new PropertyState<T>(
            () => getter(owner),
            value => setterDelegate(owner, value),
            owner.WhenPropertyChanged(property),
            stateOwner.StateDispatcher);

        // Without a name, owner re-raising, validation and broadcast are skipped; Notifies and
        // NotifiesCommand still work.
        state.Attach(stateOwner, null); // 컨테이너(Broadcast·Notifies·TrackUndo 대상)는 붙이되 이름은 비운다.
        configure?.Invoke(state);
        stateOwner.RegisterStateDisposable(state);

        return new StateHandle<T>(state);
    }

    /// <summary>
    /// 계산 속성(<see cref="Computed{T}"/>).
    /// </summary>
    /// <typeparam name="T">
    /// 객체 타입.
    /// </typeparam>
    /// <param name="owner">
    /// 소유자 객체.
    /// </param>
    /// <param name="compute">
    /// 수식 위임.
    /// </param>
    /// <param name="name">
    /// 이름.
    /// </param>
    /// <param name="dependencies">
    /// 의존 객체 배열.
    /// </param>
    public static Computed<T> UseComputed<T>(this INotifyPropertyChanged owner, Func<T> compute,
        string? name = null, params IObservableState[] dependencies)
    {
        ArgumentNullException.ThrowIfNull(owner);

        var stateOwner = StateOwner.For(owner);
        var computed = new Computed<T>(compute, dependencies, stateOwner.StateDispatcher);
        // Attached to the owner, but unlike UseState no configure step runs.
        computed.Attach(stateOwner, name);
        stateOwner.RegisterStateDisposable(computed);

        return computed;
    }

    /// <summary>
    /// 효과 훅.
    /// </summary>
    /// <param name="owner">
    /// 소유자.
    /// </param>
    /// <param name="body">
    /// 수식.
    /// </param>
    /// <param name="dependencies">
    /// 의존 데이터.
    /// </param>
    public static Effect UseEffect(this INotifyPropertyChanged owner, Func<Action?> body,
        params IObservableState[] dependencies)
    {
        ArgumentNullException.ThrowIfNull(owner);

        var stateOwner = StateOwner.For(owner);
        var effect = new Effect(body, dependencies, stateOwner.StateDispatcher);
        // Effects are not attached, only disposed with the container.
        stateOwner.RegisterStateDisposable(effect);

        return effect;
    }

    /// <summary>
    /// 훅 실행 - 반환형을 정의하지 않은 메서드 형태임.
    /// </summary>
    /// <param name="owner">
    /// 소유자.
    /// </param>
    /// <param name="body">
    /// 수식 객체.
    /// </param>
    /// <param name="dependencies">
    /// 의존 배열.
    /// </param>
    public static Effect UseEffect(this INotifyPropertyChanged owner, Action body,
        params IObservableState[] dependencies)
    {
        ArgumentNullException.ThrowIfNull(body);

        return owner.UseEffect(() =>
        {
            body();
            // Null means no cleanup action.
            return null;
        }, dependencies);
    }

    /// <summary>
    /// 비동기 상태 객체.
    /// </summary>
    /// <typeparam name="T">
    /// 제너릭 타입.
    /// </typeparam>
    /// <param name="owner">
    /// 소유자.
    /// </param>
    /// <param name="factory">
    /// 팩토리.
    /// </param>
    /// <param name="initialValue">
    /// 초기 값.
    /// </param>
    /// <param name="name">
    /// 이름.
    /// </param>
    /// <param name="autoRun">
    /// 자동 구동 여부.
    /// </param>
    /// <param name="dependencies">
    /// 의존 객체 배열.
    /// </param>
    public static AsyncState<T> UseAsync<T>(
        this INotifyPropertyChanged owner,
        Func<CancellationToken, Task<T>> factory,
        T initialValue = default!,
        string? name = null,
        bool autoRun = true,
        params IObservableState[] dependencies)
    {
        ArgumentNullException.ThrowIfNull(owner);

        var stateOwner = StateOwner.For(owner);
        // Built with autoRun false so the first run happens only after attaching and registering,
        // letting notifications reach the owner.
        var async = new AsyncState<T>(factory, initialValue, dependencies, false, stateOwner.StateDispatcher);
        async.Attach(stateOwner, name);
        stateOwner.RegisterStateDisposable(async);

        if (autoRun)
        {
            async.Refresh();
        }

        return async;
    }

    /// <summary>
    /// 전역 메시지를 상태로 받아옵니다.
    /// 전역 메신저로 보낸 메시지를 이 상태가 <paramref name="selector"/> 로 변환해 보유합니다.
    /// 컨테이너 소멸 시 구독도 해제됩니다.
    /// </summary>
    /// <typeparam name="TMessage">
    /// 수신할 메시지 타입.
    /// </typeparam>
    /// <typeparam name="T">
    /// 상태 값 타입.
    /// </typeparam>
    /// <param name="owner">
    /// 소유자.
    /// </param>
    /// <param name="selector">
    /// 수신 메시지를 상태 값으로 바꾸는 변환식.
    /// </param>
    /// <param name="initialValue">
    /// 초기 값.
    /// </param>
    /// <param name="name">
    /// 상태 이름.
    /// </param>
    public static StateHandle<T> UseMessage<TMessage, T>(
        this INotifyPropertyChanged owner,
        Func<TMessage, T> selector,
        T initialValue = default!,
        string? name = null)
        where TMessage : class
    {
        ArgumentNullException.ThrowIfNull(owner);
        ArgumentNullException.ThrowIfNull(selector);

        var stateOwner = StateOwner.For(owner);
        var state = new State<T>(initialValue, stateOwner.StateDispatcher);
        state.Attach(stateOwner, name);
        // Registered before the subscription, so on container disposal the state completes before
        // messages stop.
        stateOwner.RegisterStateDisposable(state);

        // 전역 메신저에 등록하고, 해제 핸들은 컨테이너 소멸에 묶습니다.
        var subscription = stateOwner.RegisterStateMessage<TMessage>(message => state.Set(selector(message)));
        // The subscription handle is registered with the container so disposing the container also
        // unregisters the message.
        stateOwner.RegisterStateDisposable(subscription);

        return new StateHandle<T>(state);
    }
}
