/*
 * Immutable snapshots of an element's binding diagnostics, filled through internal constructors,
 * together with a text renderer. ToDisplayString writes the ancestry line, then the DataContext
 * type or "(없음)", then one line per binding marked ✗ for an error and · otherwise; when there are
 * no bindings, it writes "(바인딩 없음)".
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>요소의 한 속성 바인딩 진단 정보.</summary>
public sealed class ElementBindingInfo
{
    /// <summary>
    /// Nothing is null-checked here; ToDisplayString reads Path.Length, so Path must be non-null.
    /// </summary>
    internal ElementBindingInfo(string property, string path, string status, bool hasError)
    {
        Property = property;
        Path = path;
        Status = status;
        HasError = hasError;
    }

    /// <summary>대상 DependencyProperty 이름.</summary>
    public string Property { get; }
    /// <summary>바인딩 경로.</summary>
    public string Path { get; }
    /// <summary>바인딩 상태.</summary>
    public string Status { get; }
    /// <summary>오류 여부.</summary>
    public bool HasError { get; }
}

/// <summary>요소 진단 결과 스냅샷.</summary>
public sealed class ElementInspectionInfo
{
    internal ElementInspectionInfo(string elementType, string? name, string ancestry,
                                   string? dataContextType, IReadOnlyList<ElementBindingInfo> bindings)
    {
        ElementType = elementType;
        Name = name;
        Ancestry = ancestry;
        DataContextType = dataContextType;
        Bindings = bindings;
    }

    /// <summary>요소 형식명.</summary>
    public string ElementType { get; }
    /// <summary>x:Name.</summary>
    public string? Name { get; }
    /// <summary>부모 체인.</summary>
    public string Ancestry { get; }
    /// <summary>DataContext 형식명.</summary>
    public string? DataContextType { get; }
    /// <summary>바인딩된 속성 목록.</summary>
    public IReadOnlyList<ElementBindingInfo> Bindings { get; }

    /// <summary>사람이 읽기 쉬운 여러 줄 문자열.</summary>
    public string ToDisplayString()
    {
        var builder = new StringBuilder();
        builder.Append(Ancestry).AppendLine();
        builder.Append("DataContext: ").Append(DataContextType ?? "(없음)").AppendLine();
        foreach (var binding in Bindings)
        {
            // For example, property Text with path "Name" and status "Active" renders as "· Text ←
            // Name [Active]", and an empty path renders as ".".
            builder.Append(binding.HasError ? "✗ " : "· ")
                   .Append(binding.Property).Append(" ← ").Append(binding.Path.Length == 0 ? "." : binding.Path)
                   .Append(" [").Append(binding.Status).Append(']')
                   .AppendLine();
        }
        if (Bindings.Count == 0)
            builder.AppendLine("(바인딩 없음)");
        // TrimEnd removes the line break left by the last AppendLine.
        return builder.ToString().TrimEnd();
    }
}
