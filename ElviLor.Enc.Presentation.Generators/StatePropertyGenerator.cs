using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace ElviLor.Enc.Presentation.Generators;

/// <summary>
/// <c>[StateProperty]</c>가 붙은 <c>partial</c> 클래스의 필드에서 상태 속성을 만들어냅니다.
/// <c>_count</c> 필드 → <c>State&lt;int&gt; Count =&gt; ...State.Create(...)</c> 속성과,
/// 스레드 안전 갱신기 <c>SetCount</c>(=<c>Count.Update</c>)가 생성됩니다.
/// </summary>
/// <remarks>
/// 소유자가 <c>INotifyPropertyChanged</c>일 때만 <c>Notifies</c>·<c>Broadcast</c>·
/// <c>Validate</c>가 유효합니다 — 상태는 그 역할을 {enc:Bind}로 대신합니다.
/// </remarks>
[Generator(LanguageNames.CSharp)]
public sealed class StatePropertyGenerator : IIncrementalGenerator
{
    const string AttributeMetadataName = "ElviLor.Enc.Presentation.StatePropertyAttribute";
    const string GeneratedCodeAttribute =
        "[global::System.CodeDom.Compiler.GeneratedCode(\"ElviLor.Enc.Presentation.Generators\", \"1.0\")]";

    static readonly DiagnosticDescriptor NotPartial = new(
        id: "ENCST001",
        title: "StateProperty 클래스는 partial이어야 합니다",
        messageFormat: "'{0}'에 [StateProperty]를 쓰려면 클래스를 partial로 선언해야 합니다",
        category: "ElviLor.State",
        DiagnosticSeverity.Error,
        isEnabledByDefault: true);

    static readonly DiagnosticDescriptor NotObservable = new(
        id: "ENCST002",
        title: "INPC가 아닌 소유자에서는 소유자 통지 옵션이 무시됩니다",
        messageFormat: "'{0}'은(는) INotifyPropertyChanged가 아니므로 필드 '{1}'의 Notifies·Broadcast·Validate는 무시됩니다. 상태 자체가 INPC이니 {{enc:Bind}}로 바인딩하세요.",
        category: "ElviLor.State",
        DiagnosticSeverity.Warning,
        isEnabledByDefault: true);

    static readonly DiagnosticDescriptor NameCollision = new(
        id: "ENCST003",
        title: "StateProperty 이름 충돌",
        messageFormat: "필드 '{0}'에서 만든 속성 이름 '{1}'이(가) 필드 이름과 같습니다. 필드는 소문자·밑줄 접두사로 두거나 Name을 지정하세요",
        category: "ElviLor.State",
        DiagnosticSeverity.Error,
        isEnabledByDefault: true);

    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        var models = context.SyntaxProvider
            .ForAttributeWithMetadataName(
                AttributeMetadataName,
                predicate: static (node, _) => node is VariableDeclaratorSyntax
                                               {
                                                   Parent: VariableDeclarationSyntax { Parent: FieldDeclarationSyntax },
                                               },
                transform: static (ctx, _) => Transform(ctx))
            .Where(static model => model is not null);

        context.RegisterSourceOutput(models.Collect(), static (spc, models) => Emit(spc, models));
    }

    // ─── 분석 ────────────────────────────────────────────────────────────────

    static FieldModel? Transform(GeneratorAttributeSyntaxContext context)
    {
        if (context.TargetSymbol is not IFieldSymbol field
            || field.ContainingType is not { } type)
            return null;

        var attribute = context.Attributes[0];
        string? name = null;
        var notifies = new List<string>();
        var commands = new List<string>();
        bool broadcast = false, validate = false;

        foreach (var named in attribute.NamedArguments)
        {
            switch (named.Key)
            {
                case "Name":
                    name = named.Value.Value as string;
                    break;
                case "Notifies":
                    notifies.AddRange(ReadStrings(named.Value));
                    break;
                case "NotifiesCommands":
                    commands.AddRange(ReadStrings(named.Value));
                    break;
                case "Broadcast":
                    broadcast = named.Value.Value is bool b && b;
                    break;
                case "Validate":
                    validate = named.Value.Value is bool v && v;
                    break;
            }
        }

        string propertyName = string.IsNullOrEmpty(name) ? ToPropertyName(field.Name) : name!;
        bool isPartial = type.DeclaringSyntaxReferences
                             .Select(r => r.GetSyntax())
                             .OfType<TypeDeclarationSyntax>()
                             .Any(d => d.Modifiers.Any(SyntaxKind.PartialKeyword));
        bool isObservable = type.AllInterfaces.Any(i => i.Name == "INotifyPropertyChanged"
                                                        && i.ContainingNamespace.ToDisplayString()
                                                            == "System.ComponentModel");

        // 중첩된 partial 클래스는 바깥 클래스까지 같은 키로 모아 합쳐진다.
        var declarations = new List<string>();
        for (var current = type; current is not null; current = current.ContainingType)
            declarations.Insert(0, $"partial {TypeKeyword(current)} {current.Name}{TypeParameters(current)}");

        string ns = type.ContainingNamespace.IsGlobalNamespace
            ? string.Empty
            : type.ContainingNamespace.ToDisplayString();
        string fieldType = field.Type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat
            .WithMiscellaneousOptions(SymbolDisplayMiscellaneousOptions.IncludeNullableReferenceTypeModifier));
        string typeKey = type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat).Replace("global::", string.Empty);

        return new FieldModel(
            ns,
            typeKey,
            declarations.ToArray(),
            typeName: type.Name,
            fieldName: field.Name,
            propertyName,
            fieldType,
            field.IsReadOnly,
            notifies.ToArray(),
            commands.ToArray(),
            broadcast,
            validate,
            isPartial,
            isObservable,
            context.TargetNode.GetLocation());
    }

    // ─── 출력 ────────────────────────────────────────────────────────────────

    static void Emit(SourceProductionContext context, ImmutableArray<FieldModel?> models)
    {
        foreach (var group in models.GroupBy(static m => m!.TypeKey))
        {
            var first = group.First()!;
            var emittable = true;

            if (!first.IsPartial)
            {
                context.ReportDiagnostic(Diagnostic.Create(NotPartial, first.Location, first.TypeName));
                emittable = false;
            }

            foreach (var field in group)
            {
                if (!field!.IsObservable && (field.Notifies.Length > 0 || field.Broadcast || field.Validate))
                    context.ReportDiagnostic(Diagnostic.Create(NotObservable, field.Location,
                        field.TypeName, field.FieldName));

                if (field.FieldName == field.PropertyName)
                {
                    context.ReportDiagnostic(Diagnostic.Create(NameCollision, field.Location,
                        field.FieldName, field.PropertyName));
                    emittable = false;
                }
            }

            if (!emittable)
                continue;

            string source = Render(first, group.Select(static field => field!).ToArray());
            // A generic owner's key holds '<' and '>', which a hint name may not.
            string hintName = first.TypeKey.Replace('<', '[').Replace('>', ']');
            context.AddSource($"{hintName}.StateProperties.g.cs", SourceText.From(source, Encoding.UTF8));
        }
    }

    static string Render(FieldModel type, FieldModel[] fields)
    {
        var sb = new StringBuilder();
        sb.AppendLine("// <auto-generated/>");
        sb.AppendLine("#nullable enable");
        sb.AppendLine("#pragma warning disable");

        int indent = 0;
        if (type.Namespace.Length > 0)
        {
            sb.AppendLine($"namespace {type.Namespace}");
            sb.AppendLine("{");
            indent++;
        }

        foreach (var declaration in type.Declarations)
        {
            Line(sb, indent, declaration);
            Line(sb, indent, "{");
            indent++;
        }

        foreach (var field in fields)
        {
            string stateType = $"global::ElviLor.Enc.Presentation.State<{field.FieldType}>";
            string setterType = $"global::ElviLor.Enc.Presentation.StateUpdater<{field.FieldType}>";
            string cache = $"__state_{field.FieldName}";
            string setterCache = $"__set_{field.FieldName}";

            Line(sb, indent, $"private {stateType}? {cache};");
            Line(sb, indent, $"private {setterType}? {setterCache};");
            sb.AppendLine();
            Line(sb, indent, $"/// <summary><c>{field.FieldName}</c> 필드의 상태 셀입니다. (생성됨 — 첫 접근 시 만들어지며 "
                             + "그 스레드의 Dispatcher로 통지)</summary>");
            Line(sb, indent, GeneratedCodeAttribute);
            Line(sb, indent, $"public {stateType} {field.PropertyName} => {cache} ??= __Create{field.PropertyName}State();");
            sb.AppendLine();
            Line(sb, indent, $"/// <summary><see cref=\"{field.PropertyName}\"/>의 스레드 안전 갱신기입니다. (생성됨) "
                             + $"예: <c>Set{field.PropertyName}(v => v + 1)</c></summary>");
            Line(sb, indent, GeneratedCodeAttribute);
            Line(sb, indent, $"public {setterType} Set{field.PropertyName} => {setterCache} ??= {field.PropertyName}.Update;");
            sb.AppendLine();

            Line(sb, indent, GeneratedCodeAttribute);
            Line(sb, indent, $"private {stateType} __Create{field.PropertyName}State()");
            Line(sb, indent, "{");
            bool use = field.IsObservable;
            Line(sb, indent + 1, use
                ? $"return global::ElviLor.Enc.Presentation.StateHooks.UseState(this, {field.FieldName}, \"{field.PropertyName}\", __s =>"
                : $"return global::ElviLor.Enc.Presentation.State.Create({field.FieldName}, \"{field.PropertyName}\", __s =>");
            Line(sb, indent + 1, "{");
            Line(sb, indent + 2, $"__s.OnChanging((__old, __new) => On{field.PropertyName}Changing(__old, __new));");
            var writeBack = field.IsReadOnly ? string.Empty : $"{field.FieldName} = __new; ";
            Line(sb, indent + 2, $"__s.OnChanged((__old, __new) => {{ {writeBack}On{field.PropertyName}Changed(__old, __new); }});");

            if (use && field.Notifies.Length > 0)
                Line(sb, indent + 2, $"__s.Notifies({string.Join(", ", field.Notifies.Select(n => $"\"{n}\""))});");
            foreach (var command in field.Commands)
                Line(sb, indent + 2, $"__s.NotifiesCommand(() => {command});");
            if (use && field.Broadcast)
                Line(sb, indent + 2, "__s.Broadcast();");
            if (use && field.Validate)
                Line(sb, indent + 2, "__s.Validate();");

            Line(sb, indent + 1, use ? "}).State;" : "});");
            Line(sb, indent, "}");
            sb.AppendLine();

            Line(sb, indent, $"/// <summary><see cref=\"{field.PropertyName}\"/>이(가) 바뀌기 직전에 호출됩니다. "
                             + "(생성기 훅)</summary>");
            Line(sb, indent, $"partial void On{field.PropertyName}Changing({field.FieldType} oldValue, {field.FieldType} newValue);");
            sb.AppendLine();
            Line(sb, indent, $"/// <summary><see cref=\"{field.PropertyName}\"/>이(가) 바뀐 직후 호출됩니다. "
                             + "(생성기 훅)</summary>");
            Line(sb, indent, $"partial void On{field.PropertyName}Changed({field.FieldType} oldValue, {field.FieldType} newValue);");
            sb.AppendLine();
        }

        for (int i = 0; i < type.Declarations.Length; i++)
        {
            indent--;
            Line(sb, indent, "}");
        }

        if (type.Namespace.Length > 0)
            sb.AppendLine("}");

        return sb.ToString();
    }

    static void Line(StringBuilder sb, int indent, string text)
        => sb.Append(' ', indent * 4).AppendLine(text);

    static IEnumerable<string> ReadStrings(TypedConstant constant)
    {
        if (constant.Kind == TypedConstantKind.Array)
        {
            foreach (var value in constant.Values)
                if (value.Value is string s && s.Length > 0)
                    yield return s;
        }
        else if (constant.Value is string s && s.Length > 0)
        {
            yield return s;
        }
    }

    static string ToPropertyName(string fieldName)
    {
        string p = fieldName;
        if (p.StartsWith("m_", System.StringComparison.Ordinal))
            p = p.Substring(2);
        p = p.TrimStart('_');
        if (p.Length == 0)
            return fieldName;
        return char.ToUpperInvariant(p[0]) + p.Substring(1);
    }

    static string TypeKeyword(INamedTypeSymbol type)
    {
        if (type.IsRecord)
            return type.TypeKind == Microsoft.CodeAnalysis.TypeKind.Struct ? "record struct" : "record";
        return type.TypeKind == Microsoft.CodeAnalysis.TypeKind.Struct ? "struct" : "class";
    }

    static string TypeParameters(INamedTypeSymbol type)
        => type.TypeParameters.Length == 0
            ? string.Empty
            : "<" + string.Join(", ", type.TypeParameters.Select(static p => p.Name)) + ">";

    // ─── 모델 ────────────────────────────────────────────────────────────────

    sealed class FieldModel
    {
        public FieldModel(
            string ns,
            string typeKey,
            string[] declarations,
            string typeName,
            string fieldName,
            string propertyName,
            string fieldType,
            bool isReadOnly,
            string[] notifies,
            string[] commands,
            bool broadcast,
            bool validate,
            bool isPartial,
            bool isObservable,
            Location location)
        {
            Namespace = ns;
            TypeKey = typeKey;
            Declarations = declarations;
            TypeName = typeName;
            FieldName = fieldName;
            PropertyName = propertyName;
            FieldType = fieldType;
            IsReadOnly = isReadOnly;
            Notifies = notifies;
            Commands = commands;
            Broadcast = broadcast;
            Validate = validate;
            IsPartial = isPartial;
            IsObservable = isObservable;
            Location = location;
        }

        public string Namespace { get; }
        public string TypeKey { get; }
        public string[] Declarations { get; }
        public string TypeName { get; }
        public string FieldName { get; }
        public string PropertyName { get; }
        public string FieldType { get; }
        public bool IsReadOnly { get; }
        public string[] Notifies { get; }
        public string[] Commands { get; }
        public bool Broadcast { get; }
        public bool Validate { get; }
        public bool IsPartial { get; }
        public bool IsObservable { get; }
        public Location Location { get; }
    }
}
