using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ElviLor.Enc.Presentation.Schedulers;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// <see cref="ObservableCollectionBindingExtensions.BindToCollection{T}"/>의 동작 옵션.
	/// </summary>
	public sealed class CollectionBindOptions<T>
	{
		/// <summary>
		/// 타겟 컬렉션의 항목 수 상한입니다.
		/// <c>0</c> 또는 음수면 무제한.
		/// 타겟이 <see cref="LimitedObservableCollection{T}"/>인 경우 해당 컬렉션 자체의 Capacity를 신뢰하며,
		/// 이 값은 일반 컬렉션에만 적용됩니다.
		/// </summary>
		public int MaxItems { get; set; }

		/// <summary>
		/// 버퍼 묶음 단위로 적용됩니다.
		/// </summary>
		public System.TimeSpan BufferInterval { get; set; } = System.TimeSpan.FromMilliseconds(200);

		/// <summary>
		/// 항목에서 추출한 키가 일치하면 기존 항목을 덮어씁니다 (최신 데이터 표시).
		/// </summary>
		public System.Func<T, object>? ConflateKeySelector { get; set; }

		/// <summary>
		/// UI 컬렉션에 결합할 때 사용할 스케줄러입니다.
		/// <c>null</c>이면 <c>UiScheduler.Default</c>를 사용합니다.
		/// </summary>
		public IScheduler? Scheduler { get; set; }
		/// <summary>
		/// Name used in trace messages. Null falls back to "BindToCollection".
		/// </summary>
		public string Tag { get; set; }
	}

	/// <summary>
	/// <see cref="System.IObservable{T}"/>를 <see cref="System.Collections.Generic.IList{T}"/> 계열의 컬렉션에 결합하는 확장.
	/// 백그라운드 스트림 도착 → 버퍼 묶음 → UI 스레드 전환 → 키 덮어쓰기/항목 수 제한 순서로 동작합니다.
	/// </summary>
	public static class ObservableCollectionBindingExtensions
	{
		/// <summary>
		/// <paramref name="source"/>를 스레드 안전하게 처리하여, UI 컬렉션 리스트에 결합합니다.
		/// </summary>
		/// <returns>구독 해제를 위해 리턴합니다.</returns>
		public static System.IDisposable BindToCollection<T>(this System.IObservable<T> source, System.Collections.Generic.IList<T> target,
			CollectionBindOptions<T>? options = null)
		{
			System.ArgumentNullException.ThrowIfNull(source, nameof(source));
			System.ArgumentNullException.ThrowIfNull(target, nameof(target));

			options ??= new CollectionBindOptions<T>();
			// Buffer emits on every interval even with no items. Empty batches are filtered before
			// ObserveOn, so idle periods cause no UI dispatches.
			IScheduler scheduler = options.Scheduler ?? UiScheduler.Default;
			// 키 → 타겟 인덱스

			Dictionary<object, int>? keyIndex = options.ConflateKeySelector is null ? null : new Dictionary<object, int>();

			// 스트림 도착 → UI 배치 처리 (ObservableCollection<T>.Add의 UI 스레드 요건 충족)
			return source
				.Buffer(options.BufferInterval)
				.Where(batch => batch.Count > 0)
				.ObserveOn(scheduler)
				.SubscribeSafe(batch => Apply(target, batch, options, keyIndex), options.Tag ?? "BindToCollection");
		}

		private static void Apply<T>(System.Collections.Generic.IList<T> target, System.Collections.Generic.IList<T> batch,
			CollectionBindOptions<T> options, Dictionary<object, int>? keyIndex)
		{
			var selector = options.ConflateKeySelector;
			if (selector is not null && keyIndex is not null)
			{
				// 키 덮어쓰기/신규 추가
				foreach (var item in batch)
				{
					var key = selector(item);
					if (keyIndex.TryGetValue(key, out var index))
					{
						// A repeated key replaces the item in place, so the count does not grow.
						target[index] = item;
					}
					else
					{
						var count = target.Count;
						target.Add(item);
						if (target.Count == count + 1)
						{
							keyIndex[key] = count;
						}
						else
						{
							// A target that trims its oldest items itself has shifted every stored
							// index, so the keys are read again from what it holds.
							keyIndex.Clear();
							for (var i = 0; i < target.Count; i++)
							{
								keyIndex[selector(target[i])] = i;
							}
						}
					}
				}

				// This return skips the MaxItems trimming below, so conflated targets are never
				// trimmed here.
				return;
			}
			else if (target is BulkObservableCollection<T> bulk)
			{
				// 일괄 반영
				bulk.AddRange(batch);
			}
			else
			{
				foreach (var item in batch)
				{
					target.Add(item);
				}
			}

			// Capacity는 LimitedObservableCollection 자체가 신뢰 — 초과 트리밍은 그쪽이 담당.
			// 여기서는 일반 IList 타깃에 한해서만 옵션 MaxItems로 트리밍.
			if (options.MaxItems > 0 && target is not LimitedObservableCollection<T>)
			{
				// Oldest items go first. Example: MaxItems 3, 2 existing items plus a batch of 4
				// gives 6, so index 0 is removed three times.
				while (target.Count > options.MaxItems)
				{
					target.RemoveAt(0);
				}
			}
		}
	}
}
