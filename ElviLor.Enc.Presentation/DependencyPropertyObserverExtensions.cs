using System;
using System.Windows;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// <see cref="DependencyPropertyObserver"/> 생성을 위한 확장 메서드.
	/// </summary>
	public static class DependencyPropertyObserverExtensions
	{
		/// <summary>
		/// <paramref name="source"/>의 <paramref name="property"/>를 관찰하는 인스턴스를 생성합니다.
		/// <paramref name="onChanged"/>가 지정되면 값 변경 시 해당 핸들러가 호출됩니다.
		/// </summary>
		public static DependencyPropertyObserver ObserveValue(
			this DependencyObject source, DependencyProperty property, Action<object> onChanged = null)
		{
			var observer = new DependencyPropertyObserver(source, property);
			if (onChanged != null)
			{
				// The handler receives only the new value. The value present at construction is
				// not delivered, only later changes.
				observer.ValueChanged += (_, e) => onChanged(e.NewValue);
			}

			return observer;
		}
	}
}
