using System;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace ElviLor.Enc.Presentation.DependencyInjection.Extensions {
    /// <summary>
    /// 속성 기반 서비스 등록 확장 메서드 모음.
    /// </summary>
    public static class ServiceCollectionAttributeExtensions {
        /// <summary>
        /// 어셈블리의 클래스를 <see cref="ServiceDescriptionAttribute"/>대로 등록합니다.
        /// 서비스 형식이 없으면 클래스 자신으로, 지정한 수명으로 등록하며,
        /// 우선순위가 낮은 것부터 등록하므로 단일 조회에서는 우선순위가 가장 높은 것이 이깁니다.
        /// <see cref="ServiceConstructorAttribute"/>가 붙은 생성자가 있으면 그 생성자로 만듭니다.
        /// </summary>
        /// <param name="services">서비스 컬렉션.</param>
        /// <param name="assembly">훑을 어셈블리.</param>
        public static IServiceCollection AddDescribedServices(this IServiceCollection services, Assembly assembly) {
            ArgumentNullException.ThrowIfNull(services);
            ArgumentNullException.ThrowIfNull(assembly);

            // OrderBy is stable, so equal priorities keep their declaration order.
            var descriptions = assembly.GetTypes()
                .Where(type => type.IsClass && !type.IsAbstract)
                .SelectMany(type => type.GetCustomAttributes<ServiceDescriptionAttribute>()
                    .Select(description => (type, description)))
                .OrderBy(pair => pair.description.Priority);

            foreach (var (type, description) in descriptions) {
                var serviceType = description.ServiceType ?? type;
                var constructor = type
                    .GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(candidate => candidate.IsDefined(typeof(ServiceConstructorAttribute)));

                services.Add(constructor is null
                    ? new ServiceDescriptor(serviceType, type, description.Lifetime)
                    : new ServiceDescriptor(serviceType, provider => constructor.Invoke(constructor
                        .GetParameters()
                        .Select(parameter => provider.GetRequiredService(parameter.ParameterType))
                        .ToArray()), description.Lifetime));
            }

            return services;
        }
    }
}
