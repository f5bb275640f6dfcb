/*
 * Builds view models for designer data contexts by reflection. Create news up a type through its
 * parameterless constructor. CreateWithServices tries public constructors from most to fewest
 * parameters and resolves each argument through TryResolveParameter. Both then pass the object to
 * Fill, which CreateWithServices skips when fill is false. Fill walks public instance properties
 * with one running sequence number: each settable property gets a value from CreateValue, and each
 * empty, writable list property is filled in place. CreateValue recurses through
 * TryCreateCollection and FillCollection, lowering depth by one at each nested object or
 * collection level so recursion stops.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 디자인타임(Blend/VS 디자이너) 뷰 모델 생성 헬퍼.
/// d:DataContext에 쓸 뷰 모델을 만듭니다 — 런타임 코드에서는 호출하지 마세요.
/// </summary>
public static class DesignData
{
    /// <summary>
    /// 파라미터 없는 생성자로 뷰 모델을 만들고, (선택) 속성을 채워
    /// d:DataContext에 쓸 만한 상태로 만듭니다.
    /// </summary>
    public static T Create<T>(int depth = 2, int collectionCount = 3) where T : new()
    {
        T instance = new();
        // Fill gets the caller's depth and count, so Create<T>(0) still sets scalars and assigns
        // empty collections but builds no nested objects.
        Fill(instance, depth, collectionCount);
        return instance;
    }

    /// <summary>
    /// 가장 많은 파라미터를 가진 public 생성자를 골라 서비스를 주입해 만듭니다.
    /// 서비스 파라미터는 <see cref="DesignTime"/>에 등록된 서비스로,
    /// 인터페이스 파라미터는 DispatchProxy 스텁으로 채워집니다.
    /// 실패하면 원인 예외와 함께 명확히 실패합니다(조용히 null 반환 금지).
    /// </summary>
    public static T CreateWithServices<T>(bool fill = true) where T : class
    {
        return (T)CreateWithServices(typeof(T), fill);
    }

    /// <summary><see cref="CreateWithServices{T}"/>의 비제네릭 버전.</summary>
    public static object CreateWithServices(Type type, bool fill = true)
    {
        if (type is null) throw new ArgumentNullException(nameof(type));

        // Holds the most recent constructor exception so the final error carries it as
        // InnerException; it stays null if no constructor ever had all of its parameters resolved.
        Exception? failure = null;

        // Constructors are ordered by parameter count, largest first: with (IFoo, string) and ()
        // constructors, the two-parameter one is tried first, and the parameterless one is used
        // only if that one can't be resolved or throws.
        foreach (ConstructorInfo constructor in type.GetConstructors()
                     .OrderByDescending(c => c.GetParameters().Length))
        {
            ParameterInfo[] parameters = constructor.GetParameters();
            object?[] args = new object?[parameters.Length];
            bool resolvable = true;

            for (int i = 0; i < parameters.Length; i++)
            {
                // One unresolvable parameter drops the whole constructor, so a partly filled
                // argument array is never invoked.
                if (!TryResolveParameter(parameters[i], out object? arg))
                {
                    resolvable = false;
                    break;
                }
                args[i] = arg;
            }

            if (!resolvable) continue;

            try
            {
                // Invoke wraps a constructor's exception in TargetInvocationException; the catch
                // below unwraps it so the stored cause is the constructor's own exception.
                object instance = constructor.Invoke(args)!;
                if (fill) Fill(instance);
                return instance;
            }
            catch (Exception ex)
            {
                // 예외는 숨기지 않고 원인으로 보관 — 실패 시 그대로 전달합니다.
                failure = ex is TargetInvocationException tie ? tie.InnerException ?? tie : ex;
            }
        }

        // Reached when every public constructor was skipped or threw, or the type has none;
        // failure then holds the last thrown exception or null.
        throw new InvalidOperationException(
            "디자인타임 생성 가능한 생성자가 없습니다: " + type.FullName, failure);
    }

    /// <summary>
    /// Sources are tried in a fixed order and the first that applies wins: an interface registered
    /// in DesignTime gets that service rather than a stub, and a string parameter that has a
    /// default value still receives its parameter name.
    /// </summary>
    private static bool TryResolveParameter(ParameterInfo parameter, out object? value)
    {
        Type pType = parameter.ParameterType;

        // 1) 디자인타임 서비스 등록소
        if (DesignTime.TryGetService(pType, out value))
        {
            return true;
        }

        // 2) 인터페이스 → DispatchProxy 스텁
        if (pType.IsInterface)
        {
            // A null stub counts as unresolved, so the constructor is dropped rather than given a
            // null argument.
            value = CreateStub(pType);
            return value != null;
        }

        // 3) string 등 기본 타입의 보수적 기본값
        if (pType == typeof(string))
        {
            // A parameter named title receives "title".
            value = parameter.Name ?? string.Empty;
            return true;
        }

        // 4) 선택 인자의 기본값
        if (parameter.HasDefaultValue)
        {
            // DefaultValue may be null for a reference-type optional parameter, and that still
            // counts as resolved.
            value = parameter.DefaultValue;
            return true;
        }

        // 5) 값 형식의 기본값
        if (pType.IsValueType)
        {
            // Zero-initialized struct, for example 0 for int or false for bool.
            value = Activator.CreateInstance(pType);
            return true;
        }

        // 6) 추상이 아닌 class는 기본 생성자로 한 번 더 시도
        if (!pType.IsAbstract && pType.GetConstructor(Type.EmptyTypes) != null)
        {
            // Only the parameterless constructor runs; this argument's properties are not filled.
            value = Activator.CreateInstance(pType);
            return true;
        }

        // Abstract classes and classes with only parameterized constructors end up here and make
        // the constructor unusable.
        value = null;
        return false;
    }

    /// <summary>
    /// 인터페이스에 대한 DispatchProxy 스텁 생성.
    /// 실패 시 원인을 로그로 남기고 null 반환(호출부에서 명시적으로 실패).
    /// </summary>
    private static object? CreateStub(Type interfaceType)
    {
        try
        {
            // DispatchProxy.Create<TInterface, TProxy>()
            MethodInfo create = typeof(DispatchProxy)
                .GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(m => m.Name == "Create" && m.IsGenericMethodDefinition);

            // MakeGenericMethod throws if the types break Create's constraints, and the catch
            // turns that into a null result.
            MethodInfo closed = create.MakeGenericMethod(
                interfaceType, typeof(DesignTimeServiceStub));

            // Create is static and takes no arguments, so there is no target and no argument
            // array.
            return closed.Invoke(null, null);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("[DesignData] 스텁 생성 실패(" + interfaceType.Name + "): " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// 쓰기 가능한 속성을 채웁니다. 텍스트는 속성명으로(항목/항목 1/항목 2…), 숫자는 순번으로,
    /// bool은 짝/홀수 교차, 컬렉션은 요소 타입을 만들어 추가하고, 복합 타입은 깊이 한도 내에서 재귀 채움.
    /// 목록이 비어 있을 수 있는 XAML용으로 비어 있는 읽기 가능 컬렉션 속성도 요소를 채웁니다.
    /// 인덱서/getter 전용·생성 불가 속성은 건너뜁니다.
    /// </summary>
    public static void Fill(object instance, int depth = 2, int collectionCount = 3)
    {
        if (instance is null) throw new ArgumentNullException(nameof(instance));

        // The sequence grows only when a property actually receives a value: with settable Name,
        // Count and IsActive, Name gets "Name", Count gets 2, and IsActive gets 3 % 2 == 1, which
        // is true.
        int sequence = 1;
        foreach (PropertyInfo property in instance.GetType()
                     .GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Indexers are skipped because GetValue and SetValue without index arguments would
            // throw.
            if (property.GetIndexParameters().Length > 0) continue;

            try
            {
                // Needs a public setter; a property with a private setter falls through to the
                // in-place collection branch.
                if (property.CanWrite && property.SetMethod?.IsPublic == true)
                {
                    object? value = CreateValue(property.PropertyType, property.Name, sequence, depth, collectionCount);
                    // A type that CreateValue cannot build is skipped without using up a sequence
                    // number.
                    if (value is null) continue;

                    property.SetValue(instance, value);
                    sequence++;
                    continue;
                }

                // A property without a public setter is touched only when it already holds an
                // empty, writable IList; the existing object is filled, not replaced.
                if (property.CanRead
                    && TryFillExistingCollection(property.GetValue(instance), sequence, depth, collectionCount))
                {
                    sequence++;
                }
            }
            catch (Exception ex)
            {
                // A throwing getter, setter or conversion is traced and skipped, so the remaining
                // properties are still filled.
                Trace.TraceWarning("[DesignData] " + property.Name + " 채움 실패: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Maps a type to a sample value, testing Nullable&lt;T&gt; by its underlying type so int? is
    /// filled like int; null means "cannot build", which callers treat as skip.
    /// </summary>
    private static object? CreateValue(
        Type type, string name, int sequence, int depth, int collectionCount)
    {
        Type nonNullable = Nullable.GetUnderlyingType(type) ?? type;

        if (nonNullable == typeof(string))
        {
            return name;
        }

        if (nonNullable == typeof(bool))
        {
            // Odd sequence numbers give true and even ones false.
            return sequence % 2 == 1;
        }

        if (nonNullable == typeof(int) || nonNullable == typeof(long) || nonNullable == typeof(short)
            || nonNullable == typeof(byte) || nonNullable == typeof(uint) || nonNullable == typeof(ulong)
            || nonNullable == typeof(ushort) || nonNullable == typeof(sbyte))
        {
            // Sequence 3 becomes (byte)3 or 3L; a sequence beyond the target type's range makes
            // ChangeType throw, and Fill traces that.
            return Convert.ChangeType(sequence, nonNullable, CultureInfo.InvariantCulture);
        }

        if (nonNullable == typeof(double) || nonNullable == typeof(float) || nonNullable == typeof(decimal))
        {
            // Adds 0.5 so a fraction shows: sequence 2 becomes 2.5 as double, float or decimal.
            return Convert.ChangeType(sequence + 0.5, nonNullable, CultureInfo.InvariantCulture);
        }

        if (nonNullable == typeof(DateTime))
        {
            // Today at 09:00 local time plus sequence minutes, so sequence 4 gives 09:04.
            return DateTime.Today.AddHours(9).AddMinutes(sequence);
        }

        if (nonNullable == typeof(DateTimeOffset))
        {
            return new DateTimeOffset(DateTime.Today.AddHours(9).AddMinutes(sequence));
        }

        if (nonNullable == typeof(TimeSpan))
        {
            return TimeSpan.FromMinutes(sequence);
        }

        if (nonNullable == typeof(Guid))
        {
            // A new random Guid on each call, so repeated fills differ.
            return Guid.NewGuid();
        }

        if (nonNullable.IsEnum)
        {
            Array values = Enum.GetValues(nonNullable);
            // Index is sequence modulo the member count: sequence 5 over a three-member enum takes
            // index 2; an enum with no members gives null.
            return values.Length == 0 ? null : values.GetValue(sequence % values.Length);
        }

        // Collections are tried before the general object branch, so a List<T> receives items
        // instead of only having its own properties set.
        object? collection = TryCreateCollection(nonNullable, sequence, depth, collectionCount);
        if (collection is not null)
        {
            return collection;
        }

        // 그 밖의 복합 타입 — 깊이 한도 내에서 기본 생성자로 만들고 채움
        if (depth > 0
            && !nonNullable.IsAbstract
            && nonNullable.GetConstructor(Type.EmptyTypes) is not null)
        {
            // Nested objects get depth - 1: with depth 2 the root's child and grandchild are
            // built, and the grandchild's complex properties are skipped.
            object nested = Activator.CreateInstance(nonNullable)!;
            Fill(nested, depth - 1, collectionCount);
            return nested;
        }

        return null;
    }

    private static object? TryCreateCollection(Type type, int sequence, int depth, int collectionCount)
    {
        // Only types exposing IList<T> count as collections here.
        Type? elementType = ResolveElementType(type);
        if (elementType is null)
        {
            return null;
        }

        // IList<T>, ICollection-style interfaces or abstract list types are created as
        // ObservableCollection<T>; concrete types are created as themselves.
        Type concrete = type.IsInterface || type.IsAbstract
            ? typeof(ObservableCollection<>).MakeGenericType(elementType)
            : type;

        // Rejects abstract types that ObservableCollection<T> can't be assigned to, and concrete
        // types with no parameterless constructor.
        if (!type.IsAssignableFrom(concrete) || concrete.GetConstructor(Type.EmptyTypes) is null)
        {
            return null;
        }

        // The non-generic IList lets items be added without knowing T at compile time.
        var list = (IList)Activator.CreateInstance(concrete)!;
        FillCollection(list, elementType, sequence, depth, collectionCount);
        return list;
    }

    private static bool TryFillExistingCollection(
        object? value, int sequence, int depth, int collectionCount)
    {
        // Only empty, writable lists are used, so items a constructor already added are never
        // appended to.
        if (value is not IList list || list.Count > 0 || list.IsReadOnly)
        {
            return false;
        }

        Type? elementType = ResolveElementType(value.GetType());
        if (elementType is null)
        {
            return false;
        }

        FillCollection(list, elementType, sequence, depth, collectionCount);
        // Success requires at least one added item, which is what moves the caller's sequence on.
        return list.Count > 0;
    }

    private static void FillCollection(
        IList list, Type elementType, int sequence, int depth, int collectionCount)
    {
        // At depth 0 or below no items are added, so a collection created at that depth stays
        // empty.
        if (depth <= 0)
        {
            return;
        }

        for (int i = 0; i < collectionCount; i++)
        {
            // Element i uses sequence + i and the name "항목 {i+1}": at sequence 2, a List<string>
            // gets 항목 1, 항목 2, 항목 3 and a List<int> gets 2, 3, 4.
            object? element = CreateValue(elementType, $"항목 {i + 1}", sequence + i, depth - 1, collectionCount);
            if (element is null)
            {
                // Every element has the same type and depth, so once one comes back null the rest
                // would too.
                break;
            }

            list.Add(element);
        }
    }

    private static Type? ResolveElementType(Type type)
    {
        // Checks the type's interfaces plus the type itself, so a bare IList<T> also matches, and
        // takes T from the first match; a type exposing only IEnumerable<T> or IReadOnlyList<T>
        // gives null.
        return type.GetInterfaces()
            .Concat(new[] { type })
            .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>))
            .Select(i => i.GetGenericArguments()[0])
            .FirstOrDefault();
    }
}
