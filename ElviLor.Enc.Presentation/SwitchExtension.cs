using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 하나의 값을 조건에 맞는 결과값으로 바꾸는 조건 분기 마크업 확장입니다.
/// XML로 취하는 경우:
/// <code>
/// &lt;TextBlock>
///   &lt;TextBlock.Text>
///     &lt;a:Switch Path="RouteKey">
///       &lt;a:Case When="Home" Then="Home" />
///       &lt;a:Case When="Dashboard" Then="대시보드" />
///     &lt;/a:Switch>
///   &lt;/TextBlock.Text>
/// &lt;/TextBlock>
/// </code>
/// 문자열로 취하는 경우:
/// <code>
/// &lt;TextBlock Text="{a:Switch RouteKey, Map='Home=Home;Dashboard=대시보드'}" />
/// </code>
/// 조건 <see cref="Case.When"/>이 null이면 값이 null일 때 일치합니다.
/// </summary>
[MarkupExtensionReturnType(typeof(object))]
[ContentProperty(nameof(Cases))]
public class SwitchExtension : MarkupExtension
{
    public SwitchExtension()
    {
    }

    /// <param name="path">볼 값의 경로.</param>
    public SwitchExtension(string path)
    {
        Path = path;
    }

    /// <summary>볼 값의 경로. Source 또는 ElementName과 함께 사용합니다.</summary>
    [ConstructorArgument("path")]
    public string? Path { get; set; }

    /// <summary>한 줄로 적는 조건 목록: "조건=값; 조건2=값2"</summary>
    public string? Map { get; set; }

    /// <summary>일치하는 조건이 없을 때 쓸 기본값.</summary>
    public object? Default { get; set; }

    /// <summary>Source 대신 이름으로 바인딩 원본을 찾습니다.</summary>
    public string? ElementName { get; set; }

    /// <summary>직접 지정하는 바인딩 원본.</summary>
    public object? Source { get; set; }

    public Collection<Case> Cases { get; } = new();

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // Element cases come first, so they beat Map entries with the same condition.
        var all = new Collection<Case>();
        foreach (Case c in Cases)
        {
            all.Add(c);
        }

        if (!string.IsNullOrWhiteSpace(Map))
        {
            foreach (string piece in Map.Split(';'))
            {
                // Pieces without '=' or with an empty condition are dropped; only the first '='
                // splits, so "a=b=c" maps a to "b=c".
                int i = piece.IndexOf('=');
                if (i > 0)
                {
                    // Map conditions and results are strings; matching to other types relies on
                    // ValueCondition.
                    all.Add(new Case { When = piece[..i].Trim(), Then = piece[(i + 1)..].Trim() });
                }
            }
        }

        var binding = new Binding
        {
            Mode = BindingMode.OneWay,
            Converter = new SwitchConverter(all, Default),
        };

        if (Path is not null)
        {
            binding.Path = new PropertyPath(Path);
        }

        if (ElementName is not null)
        {
            binding.ElementName = ElementName;
        }
        else if (Source is not null)
        {
            binding.Source = Source;
        }

        return binding.ProvideValue(serviceProvider);
    }

    private sealed class SwitchConverter(Collection<Case> cases, object? defaultValue) : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Unset values are treated as null so When=null cases catch an unresolved binding.
            if (value == DependencyProperty.UnsetValue) value = null;

            foreach (Case c in cases)
            {
                if (c.When is null ? value is null : ValueCondition.MatchesAny(value, c.When))
                {
                    return ValueCondition.ConvertTo(c.Then, targetType);
                }
            }

            // With no match and no Default, the input value passes through converted to the target
            // type.
            return ValueCondition.ConvertTo(defaultValue ?? value, targetType);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}

/// <summary>그 조건일 때 쓸 값을 나타냅니다.</summary>
public sealed class Case
{
    /// <summary>값이 같을 때 선택합니다.</summary>
    public object? When { get; set; }

    /// <summary>조건이 맞을 때 돌려줄 값.</summary>
    public object? Then { get; set; }
}
