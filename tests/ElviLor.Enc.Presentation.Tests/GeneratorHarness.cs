/*
 * Builds a compilation named Sample from one source file, runs StatePropertyGenerator over it
 * through a generator driver, and returns the updated compilation, the generator's diagnostics and
 * the generated text. The references are loaded lazily, once for all tests. They come from the
 * runtime's trusted platform assemblies, the WPF reference folder named in this assembly's
 * metadata, and the library that holds State<T>.
 */
using System.Collections.Immutable;
using System.Reflection;
using ElviLor.Enc.Presentation.Generators;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace ElviLor.Enc.Presentation.Tests;

/// <summary>
/// Runs StatePropertyGenerator over a source against the built library and WPF's reference
/// assemblies, so the generated code is compiled as a user's project would compile it.
/// </summary>
internal static class GeneratorHarness
{
    /// <summary>
    /// Lazy, so the directory scan and the reads of every reference file happen only once, however
    /// many tests run.
    /// </summary>
    private static readonly Lazy<MetadataReference[]> References = new(LoadReferences);

    public static (Compilation Output, ImmutableArray<Diagnostic> Diagnostics, string Generated) Run(string source)
    {
        var compilation = CSharpCompilation.Create(
            "Sample",
            [CSharpSyntaxTree.ParseText(source, new CSharpParseOptions(LanguageVersion.Latest))],
            References.Value,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, nullableContextOptions: NullableContextOptions.Enable));

        CSharpGeneratorDriver.Create(new StatePropertyGenerator())
            .RunGeneratorsAndUpdateCompilation(compilation, out var output, out var diagnostics);
        // The parsed source is the first tree, so skipping it leaves only generator output.
        // Concatenating no trees gives an empty string, which the error-case tests expect.
        var generated = string.Concat(output.SyntaxTrees.Skip(1).Select(tree => tree.ToString()));
        return (output, diagnostics, generated);
    }

    public static Diagnostic[] Errors(Compilation output)
        => output.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).ToArray();

    private static MetadataReference[] LoadReferences()
    {
        // Single throws unless exactly one WpfReferenceAssemblies entry exists, so a wrongly
        // configured test project fails here.
        var wpf = typeof(GeneratorHarness).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "WpfReferenceAssemblies").Value!;
        var wpfFiles = Directory.GetFiles(wpf, "*.dll");
        // Compared ignoring case, because the same assembly may be spelled with different case in
        // the two sources.
        var wpfNames = wpfFiles.Select(Path.GetFileName).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The runtime's own WindowsBase is a facade that would clash with WPF's.
        var platform = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator)
            .Where(path => !wpfNames.Contains(Path.GetFileName(path)));
        return platform.Concat(wpfFiles)
            .Append(typeof(State<>).Assembly.Location)
            .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path))
            .ToArray();
    }
}
