using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Threading;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// CommunityToolkit.Mvvm 의 ObservableObject 를 상속하고
    /// System.Reactive Disposables 기반 IDisposable 패턴을 제공하는
    /// ViewModel 기본 클래스.
    /// 
    /// [기본 사용법]
    /// <code>
    /// public sealed class MyViewModel : DisposableViewModelBase {
    ///     public MyViewModel() {
    ///         // 속성 변경 구독 시 AddDisposable 로 등록하면 Dispose 시 자동 해제
    ///         AddDisposable(Subject.Subscribe(...));
    ///
    ///         // 비동기 작업에 DisposeToken 전달
    ///         _ = FetchAsync(DisposeToken);
    ///     }
    /// }
    /// </code>
    /// 
    /// IStateOwner 를 구현하여 상태 소유자의 수명 주기 계약
    /// (RegisterStateDisposable 등)을 제공한다.
    /// </summary>
    public abstract class DisposableViewModelBase : ObservableObject, IDisposable, IStateOwner {
        /// <summary>
        /// DisposeToken must be read before Dispose, because CancellationTokenSource.Token throws
        /// ObjectDisposedException once the source is disposed.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        /// <summary>
        /// A CompositeDisposable that is already disposed disposes anything added later at once, so
        /// AddDisposable after Dispose releases the item immediately.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();
        private bool _disposed;

        /// <summary>
        /// 뷰모델 수명과 연동된 취소 토큰.
        /// Dispose 시 CancellationTokenSource.Cancel() 이 호출되어 취소 상태가 된다.
        /// </summary>
        protected CancellationToken DisposeToken => _cts.Token;

        /// <summary>
        /// 뷰모델 Dispose 여부.
        /// </summary>
        protected bool IsDisposed => _disposed;

        #region constructor destructor

        protected DisposableViewModelBase() {
        }

        # endregion

        # region IState

        /// <summary>
        /// Returning null means state updates run on the calling thread instead of being
        /// marshalled.
        /// </summary>
        Dispatcher? IStateOwner.StateDispatcher => null;

        void IStateOwner.RegisterStateDisposable(IDisposable disposable) =>
            AddDisposable(disposable);

        void IStateOwner.RaiseStatePropertyChanging(string propertyName) =>
            OnPropertyChanging(new PropertyChangingEventArgs(propertyName));

        void IStateOwner.RaiseStatePropertyChanged(string propertyName) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        /// <inheritdoc />
        void IStateOwner.BroadcastStateChanged<T>(
            T oldValue,
            T newValue,
            string propertyName) {
            // The message carries this view model as sender, and any recipient registered on the
            // default messenger for this type receives it.
            WeakReferenceMessenger.Default.Send(
                new CommunityToolkit.Mvvm.Messaging.Messages.PropertyChangedMessage<T>(
                    this,
                    propertyName,
                    oldValue,
                    newValue));
        }
        // 표준 뷰모델은 추가 검증을 수행하지 않는다.
        void IStateOwner.ValidateStateProperty(object? value, string propertyName) { }

        /// <inheritdoc />
        IDisposable IStateOwner.RegisterStateMessage<TMessage>(Action<TMessage> handler) {
            ArgumentNullException.ThrowIfNull(handler);

            // A fresh token per call keeps each registration separate, so Unregister removes only
            // this handler. The messenger holds the token weakly, and only the returned
            // IDisposable keeps it alive, so the caller must hold on to it.
            var token = new object();
            WeakReferenceMessenger.Default.Register<TMessage>(
                token,
                (_, message) => handler(message));
            return Disposable.Create(
                () => WeakReferenceMessenger
                    .Default
                    .Unregister<TMessage>(token));
        }

        #endregion

        #region 등록

        /// <summary>
        /// IDisposable 를 이 뷰모델의 수명 주기에 등록.
        /// Dispose 호출 시 자동 해제된다.
        ///
        /// [사용 예시]
        /// <code>
        /// // 상태 변경 구독
        /// AddDisposable(PropertyChanged.ToObservable().Subscribe(...));
        ///
        /// // 타이머/틱 구독
        /// AddDisposable(observable.Subscribe(_ => { ... }));
        /// </code>
        /// </summary>
        /// <param name="disposable">등록할 IDisposable 인스턴스.</param>
        protected void AddDisposable(IDisposable disposable) {
            ArgumentNullException.ThrowIfNull(disposable);
            _disposables.Add(disposable);
        }

        #endregion

        #region dispose

        /// <summary>
        /// 내부 Dispose 로직. 외부는 Dispose() 만 호출.
        /// 서브클래스로 추가 Dispose 대상이 있으면,
        /// 오버라이드하여 처리하고 이 메서드를 호출한다.
        /// </summary>
        /// <param name="disposing">Dispose() 경로의 경우 true.</param>
        protected virtual void Dispose(bool disposing) {
            // The false path touches no managed objects.
            if (!disposing) {
                return;
            }
            // Cancel runs before the subscriptions are disposed, so cancellation callbacks still
            // see live subscriptions. Cancel must also come before _cts.Dispose, or it would throw
            // ObjectDisposedException.
            _cts.Cancel();
            _cts.Dispose();
            _disposables.Dispose();
        }

        /// <summary>
        /// Dispose 진입 메서드. GC.SuppressFinalize 를 함께 호출한다.
        /// </summary>
        public void Dispose() {
            if (_disposed) {
                return;
            }
            // The flag is set before cleanup, so a re-entrant Dispose from a callback returns
            // early.
            _disposed = true;
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
