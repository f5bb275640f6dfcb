/*
 * Turns Explorer file drops on an element into a command call. DragOver shows Copy only when the
 * dropped paths pass the Extensions filter, and Drop passes the filtered path array to the command
 * if CanExecute allows it. Errors from the command go to an IErrorHandler resolved through
 * ContainerProvider, or to a trace error when none is returned.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 파일 탐색기에서 파일을 드래그 앤 드롭해 커맨드로 전달하는 첨부 속성 모음 - Extensions 지정 시 해당 확장자의 파일만 수락함
/// </summary>
public static class FileDrop
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(FileDrop),
            new PropertyMetadata(null, OnCommandChanged));

    public static readonly DependencyProperty ExtensionsProperty =
        DependencyProperty.RegisterAttached("Extensions", typeof(string), typeof(FileDrop));

    public static ICommand GetCommand(DependencyObject target) => (ICommand)target.GetValue(CommandProperty);

    public static void SetCommand(DependencyObject target, ICommand value) => target.SetValue(CommandProperty, value);

    public static string GetExtensions(DependencyObject target) => (string)target.GetValue(ExtensionsProperty);

    public static void SetExtensions(DependencyObject target, string value) => target.SetValue(ExtensionsProperty, value);

    /// <summary>
    /// 확장자 목록으로 드롭된 파일을 걸러냄 - "gpkg,tif" 등 쉼표·세미콜론 구분, 선행 점 유무 무관, 빈 목록이면 전체 허용
    /// </summary>
    public static string[] FilterByExtensions(string[] files, string extensions)
    {
        // Null or empty input gives an empty array, never null, so callers can test Length
        // directly.
        if (files is null || files.Length == 0)
        {
            return [];
        }

        if (string.IsNullOrWhiteSpace(extensions))
        {
            return files;
        }

        // Example: " tif; .GPKG" splits and trims to "tif" and ".GPKG", normalised to ".tif" and
        // ".GPKG"; "a.TIF" then matches because the comparison ignores case.
        var allowed = extensions.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries |
                                                           StringSplitOptions.TrimEntries)
            .Select(ext => ext.StartsWith('.') ? ext : "." + ext)
            .ToArray();

        // A plain suffix test, so multi-part entries such as "tar.gz" also match; file order is
        // kept.
        return files.Where(file => allowed.Any(ext => file.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
            .ToArray();
    }

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
        {
            return;
        }

        // Unsubscribing first keeps a single subscription when the command is replaced; removing a
        // handler that was never added has no effect.
        element.DragOver -= OnDragOver;
        element.Drop -= OnDrop;

        if (e.NewValue is ICommand)
        {
            element.AllowDrop = true;
            element.DragOver += OnDragOver;
            element.Drop += OnDrop;
        }
    }

    private static void OnDragOver(object sender, DragEventArgs e)
    {
        if (sender is DependencyObject target)
        {
            // Non-file data yields no files, so the effect is None.
            e.Effects = ExtractFiles(target, e).Length > 0 ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }
    }

    private static void OnDrop(object sender, DragEventArgs e)
    {
        if (sender is not DependencyObject target)
        {
            return;
        }

        var files = ExtractFiles(target, e);
        if (files.Length == 0)
        {
            return;
        }

        // Marked handled as soon as matching files exist, even if the command is null or refuses
        // them.
        e.Handled = true;
        var command = GetCommand(target);

        try
        {
            if (command is not null && command.CanExecute(files))
            {
                command.Execute(files);
            }
        }
        catch (Exception ex)
        {
            // Exceptions from CanExecute or Execute do not escape the drop event; the handler is
            // used only when resolution returns one.
            var errorHandler = ContainerProvider.Resolve<IErrorHandler>(null);
            if (errorHandler is not null)
            {
                errorHandler.HandleError(ex);
            }
            else
            {
                Trace.TraceError($"[FileDrop] 드롭 처리 실패: {ex}");
            }
        }
    }

    private static string[] ExtractFiles(DependencyObject target, DragEventArgs e)
    {
        // A FileDrop payload that is not a string array becomes null and so an empty result.
        var files = e.Data.GetDataPresent(DataFormats.FileDrop) ? e.Data.GetData(DataFormats.FileDrop) as string[] : null;
        return FilterByExtensions(files, GetExtensions(target));
    }
}
