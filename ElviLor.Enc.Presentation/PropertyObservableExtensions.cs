using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ElviLor.Enc.Common;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// <see cref="INotifyPropertyChanged"/> 속성을 Rx 이벤트로 변환하는 확장.
	/// </summary>
	public static class PropertyObservableExtensions
	{
		/// <summary>
		/// <paramref name="property"/>의 변경을 Rx 이벤트로 변환합니다.
		/// PropertyName이 비어 있거나 <paramref name="property"/>와 일치하는 변경만 값을 방출합니다.
		/// </summary>
		/// <typeparam name="TSource">INotifyPropertyChanged를 구현한 소스 타입.</typeparam>
		/// <typeparam name="TProp">속성 타입.</typeparam>
		/// <param name="source">속성을 보유한 소스 객체.</param>
		/// <param name="property">Rx 이벤트로 변환 할 속성.</param>
		/// <param name="emitCurrent">구독 시 현재 값을 한 번 방출할지 여부. 기본값 true.</param>
		/// <returns>속성 값을 방출하는 <see cref="IObservable{TProp}"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> 또는 <paramref name="property"/>가 null.</exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="property"/>가 단순 속성 접근 식(예: <c>x => x.Name</c>)이 아닌 경우.
		/// </exception>
		public static IObservable<TProp> WhenPropertyChanged<TSource, TProp>(
			this TSource source, Expression<Func<TSource, TProp>> property, bool emitCurrent = true)
			where TSource : INotifyPropertyChanged
		{
			ArgumentNullException.ThrowIfNull(source, nameof(source));
			ArgumentNullException.ThrowIfNull(property, nameof(property));

			// Only x => x.Prop is accepted. Nested access such as x => x.A.B fails because its
			// inner expression is not the parameter.
			if (property.Body is not MemberExpression member || !ReferenceEquals(member.Expression, property.Parameters[0]))
			{
				throw new ArgumentException("[WhenPropertyChanged] 단순 속성 접근 식만 지원합니다. (예: x => x.Name)", nameof(property));
			}

			var name = member.Member.Name;
			// Compiled once here rather than on every event.
			var getter = property.Compile();

			// Each subscription attaches its own PropertyChanged handler and removes it on
			// dispose. A null or empty PropertyName means all properties changed, so it also
			// triggers a re-read.
			var changes = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
					h => source.PropertyChanged += h,
					h => source.PropertyChanged -= h)
				.Where(pattern => string.IsNullOrEmpty(pattern.EventArgs.PropertyName)
					|| pattern.EventArgs.PropertyName == name)
				.Select(_ => getter(source));

			// Defer reads the current value at subscribe time, not when this method runs. Without
			// it, every subscriber would get the value captured at creation.
			return emitCurrent
				? Observable.Defer(() => changes.StartWith(getter(source)))
				: changes;
		}

		/// <summary>
		/// 소스 데이터를 <see cref="ObservableValue{T}"/>에 반영합니다.
		/// 호환성을 위해 유지하고 있습니다.
		/// </summary>
		[Obsolete("ToState로 대체되었습니다.")]
		public static ObservableValue<T> ToObservableValue<T>(
			this IObservable<T> source, T initialValue = default,
			TimeSpan? throttle = null, System.Windows.Threading.Dispatcher dispatcher = null,
			System.Threading.CancellationToken token = default)
		{
			ArgumentNullException.ThrowIfNull(source, nameof(source));

			var observableValue = new ObservableValue<T>(initialValue, throttle, dispatcher);
			// With the default token the subscription is never cancelled and lives as long as the
			// source.
			source.SubscribeSafe(observableValue.Set, token, nameof(ToObservableValue));
			return observableValue;
		}

		/// <summary>
		/// 소스 데이터를 <see cref="State{T}"/>에 반영합니다.
		/// </summary>
		public static State<T> ToState<T>(this IObservable<T> source, T initialValue = default,
			TimeSpan? throttle = null, System.Windows.Threading.Dispatcher dispatcher = null,
			System.Threading.CancellationToken token = default)
		{
			ArgumentNullException.ThrowIfNull(source, nameof(source));

			var stateValue = new State<T>(initialValue, dispatcher);
			// Throttling is configured before subscribing, so the first values from source already
			// pass through it.
			if (throttle.HasValue)
			{
				stateValue.WithThrottle(throttle.Value);
			}

			source.SubscribeSafe(v => stateValue.Set(v), token, nameof(ToState));
			return stateValue;
		}
	}
}
