using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.CompilerServices;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// 생성자를 명시적으로 지정합니다.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor, Inherited = false, AllowMultiple = false)]
	public class ServiceConstructorAttribute : Attribute
	{
		public ServiceConstructorAttribute() : base() { }
	}

	/// <summary>
	/// 클래스를 서비스로 구성할 때 서술할 정보를 작성할 수 있습니다. 
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false, AllowMultiple = true)]
	public class ServiceDescriptionAttribute : Attribute
	{
		/// <summary>
		/// AllowMultiple lets one class carry several descriptions, for example one per service
		/// type. Inherited is false, so subclasses do not pick them up.
		/// </summary>
		private const ServiceLifetime DefaultLifeTime = ServiceLifetime.Transient;

		public ServiceDescriptionAttribute() : this(null, DefaultLifeTime) { }
		public ServiceDescriptionAttribute(ServiceLifetime lifetime) : this(null, lifetime) { }
		public ServiceDescriptionAttribute(Type serviceType) : this(serviceType, DefaultLifeTime) { }

		public ServiceDescriptionAttribute(double priority) : this(null, DefaultLifeTime, priority) { }

		public ServiceDescriptionAttribute(Type serviceType, ServiceLifetime lifetime) : this(serviceType, lifetime, 0) { }

		public ServiceDescriptionAttribute(Type serviceType, double priority) : this(serviceType, DefaultLifeTime, priority) { }

		public ServiceDescriptionAttribute(ServiceLifetime lifetime, double priority) : this(null, lifetime, priority) { }

		/// <summary>
		/// 서비스 타입, 수명, 우선순위를 지정합니다.
		/// </summary>
		public ServiceDescriptionAttribute(Type serviceType, ServiceLifetime lifetime, double priority)
		{
			// Every overload funnels here. Omitted arguments arrive as a null ServiceType,
			// Transient and a priority of 0.
			ServiceType = serviceType;
			Lifetime = lifetime;
			Priority = priority;
		}

		/// <summary>
		/// 서비스 인터페이스
		/// </summary>
		public Type ServiceType { get; }

		/// <summary>
		/// 서비스 기본 수명 값
		/// </summary>
		public ServiceLifetime Lifetime { get; } = DefaultLifeTime;

		/// <summary>
		/// 서비스 우선순위
		/// </summary>
		public double Priority { get; }
	}
}
