using System;
using System.Windows;
using System.Windows.Data;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// View의 임의의 <see cref="DependencyProperty"/> 값 변화를 관찰합니다.
	/// </summary>
	public sealed class DependencyPropertyObserver : DependencyObject, IDisposable
	{
		private static readonly DependencyProperty MirrorProperty =
			DependencyProperty.Register(
				"Mirror",
				typeof(object),
				typeof(DependencyPropertyObserver),
				new PropertyMetadata(null, OnMirrorChanged));

		/// <summary>
		/// This stays false while SetBinding pushes the initial value, so construction raises no
		/// ValueChanged. Dispose resets it so the change caused by ClearBinding is not reported
		/// either.
		/// </summary>
		private bool _initialized;

		/// <summary>
		/// <paramref name="source"/>의 <paramref name="property"/>를 관찰하는 인스턴스를 생성합니다.
		/// </summary>
		public DependencyPropertyObserver(DependencyObject source, DependencyProperty property)
		{
			ArgumentNullException.ThrowIfNull(source, nameof(source));
			ArgumentNullException.ThrowIfNull(property, nameof(property));

			BindingOperations.SetBinding(
				this,
				MirrorProperty,
				new Binding
				{
					Source = source,
					Path = new PropertyPath(property),
					Mode = BindingMode.OneWay,
				});
			_initialized = true;
		}

		/// <summary>
		/// 관찰 중인 속성의 값이 변경될 때 호출됩니다.
		/// </summary>
		public event EventHandler<DependencyPropertyChangedEventArgs> ValueChanged;

		/// <summary>
		/// 현재 관찰 중인 속성의 값
		/// </summary>
		public object Value => GetValue(MirrorProperty);

		/// <summary>
		/// 관찰을 멈추고 바인딩을 해제합니다.
		/// </summary>
		public void Dispose()
		{
			_initialized = false;
			// Dropping subscribers before clearing the binding releases the references to their
			// handlers.
			ValueChanged = null;
			BindingOperations.ClearBinding(this, MirrorProperty);
		}

		private static void OnMirrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var observer = (DependencyPropertyObserver)d;
			if (observer._initialized)
			{
				observer.ValueChanged?.Invoke(observer, e);
			}
		}
	}
}
