using System.Windows;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// 바인딩 보유 가능하도록 연결할 <see cref="DependencyObject"/> (Mirror 패턴).
	/// </summary>
	public class BindingProxy : Freezable
	{
		/// <summary>
		/// As a Freezable in Resources it gets an inheritance context, so a binding on Data can
		/// reach the DataContext.
		/// </summary>
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), 
			new UIPropertyMetadata(null));
		public object Data
		{
			get => GetValue(DataProperty);
			set => SetValue(DataProperty, value);
		}

		protected override Freezable CreateInstanceCore() => new BindingProxy();
	}
}
