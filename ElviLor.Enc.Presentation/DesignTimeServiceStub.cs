using System;
using System.Reflection;
using System.Threading.Tasks;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// 디자인 타임(XAML 에디터/디자이너)에서 ViewModel 생성자가 의존하는 서비스 인터페이스를 만족시키기 위한
	/// 동적 <see cref="System.Reflection.DispatchProxy"/> 스텁.
	/// 디자인 타임에는 DI 컨테이너가 아직 구축되지 않으므로, 이 프록시가 생성자 의존성을 대신합니다.
	/// 반환 형식에 따른 기본값 계약:
	/// <c>void</c> → <c>null</c> · <c>Task</c> → <see cref="Task.CompletedTask"/> · <c>Task&lt;T&gt;</c> → 기본값의 완료 Task ·
	/// 값 형식 → 기본값 · 참조 형식 → <c>null</c>. 스텁은 어떠한 효과도 일으키지 않습니다.
	/// </summary>
	public class DesignTimeServiceStub : DispatchProxy
	{
		protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
		{
			var returnType = targetMethod?.ReturnType;
			// Property getters arrive here as accessor methods too, so stub properties read as
			// defaults.
			if (returnType == null || returnType == typeof(void)) return null;
			if (returnType == typeof(Task)) return Task.CompletedTask;
			// Task<T> → 기본값으로 완료된 Task
			if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
			{
				// T is known only at run time, so Task.FromResult is bound by reflection. Example:
				// Task<int> gives a completed task holding 0.
				var result = returnType.GetGenericArguments()[0];
				return typeof(Task).GetMethod(nameof(Task.FromResult))!
					.MakeGenericMethod(result).Invoke(null, [CreateDefault(result)]);
			}

			return CreateDefault(returnType);
		}

		private static object? CreateDefault(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;
	}
}
