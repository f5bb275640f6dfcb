using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     일반 UI 이벤트(Click·SelectionChanged·Closing 등)를 DataContext 의 ICommand 에 연결하는 마크업 확장.
///
///     이벤트가 발생하면 발신 FrameworkElement 의 DataContext 에서 CommandPath 로 명령을 찾아
///     CanExecute 를 확인한 뒤 Execute 를 호출한다. 일반 이벤트와 첨부 이벤트(Add…Handler) 모두에 쓸 수 있다.
/// </summary>
public class EventBindingExtension : MarkupExtension
{
    /// <summary>
    ///     XAML 의 EventBinding 멤버 접두 구문을 위한 기본 생성자다.
    /// </summary>
    public EventBindingExtension()
    {
    }

    /// <summary>
    ///     인라인 형식 {cp:EventBinding 명령경로} 을 위한 생성자다.
    /// </summary>
    public EventBindingExtension(string commandPath)
    {
        this.CommandPath = commandPath;
    }


    /// <summary>
    ///     DataContext 에서 탐색할 ICommand 경로. 점으로 구분된 속성 경로다.
    /// </summary>
    [ConstructorArgument("commandPath")]
    public string? CommandPath { get; set; }

    /// <summary>
    ///     이벤트 인수를 명령 매개변수로 전달할지 여부. 기본은 CommandParameter 를 전달한다.
    /// </summary>
    public bool PassEventArgs { get; set; }

    /// <summary>
    ///     명령에 전달하는 정적 매개변수 값.
    /// </summary>
    public object? CommandParameter { get; set; }

    /// <summary>
    ///     PassEventArgs 로 전달되는 이벤트 인수의 변환기
    ///     (예: SizeChanged → new Size(e.NewSize.Width, e.NewSize.Height)).
    /// </summary>
    public IEventArgsConverter? EventArgsConverter { get; set; }


    /// <summary>
    /// Bound once; OnEvent's (object, EventArgs) signature lets CreateDelegate fit any handler type
    /// whose arguments derive from EventArgs.
    /// </summary>
    private static readonly MethodInfo HandlerMethod =
        typeof(EventBindingExtension).GetMethod(nameof(OnEvent),
            BindingFlags.Instance | BindingFlags.NonPublic)!;


    /// <inheritdoc />
    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        var provideValueTarget = serviceProvider.GetService(typeof(IProvideValueTarget))
            as IProvideValueTarget;

        // 첨부 이벤트에서는 TargetProperty 가 Add…Handler 메서드이며 두 번째 매개변수가 처리기 형식이다.
        var targetProperty = provideValueTarget?.TargetProperty;
        Type? handlerType;
        // A regular event exposes its EventInfo; an attached event exposes Add…Handler(element,
        // handler), whose second parameter is the handler type.
        if (targetProperty is EventInfo targetEvent)
            handlerType = targetEvent.EventHandlerType;
        else if (targetProperty is MethodInfo method && method.GetParameters() is { Length: 2 } parameters)
            handlerType = parameters[1].ParameterType;
        else
            handlerType = null;

        // Any other target, such as a plain property, is rejected at load time rather than failing
        // silently later.
        return handlerType == null
            ? throw new InvalidOperationException(
                "[EventBinding] 이벤트 특성에서만 사용할 수 있습니다.")
            : Delegate.CreateDelegate(handlerType, this, HandlerMethod);
    }

    private void OnEvent(object? sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(this.CommandPath))
            return;
        // The command is looked up on every event, so a DataContext that changes later is
        // followed; a sender that is not a FrameworkElement does nothing.
        var context = (sender as FrameworkElement)?.DataContext;
        if (context == null)
            return;

        // A path that fails or ends on a non-command value is ignored without error.
        if (ResolvePath(context, this.CommandPath!) is not ICommand command)
            return;

        // 실행 가능 여부를 이벤트마다 판정한다.
        var parameter = this.PassEventArgs
            ? this.EventArgsConverter?.Convert(e, null) ?? e
            : this.CommandParameter;

        // With PassEventArgs, a converter result of null falls back to the raw event args.
        if (command.CanExecute(parameter))
            command.Execute(parameter);
    }

    /// <summary>
    /// Walks public instance properties segment by segment; a missing property or a null part
    /// yields null. Example: "Tools.Save" reads context.Tools, then .Save.
    /// </summary>
    private static object? ResolvePath(object root, string path)
    {
        var current = root;
        foreach (var segment in path.Split('.'))
        {
            if (current == null)
                return null;
            current = current.GetType().GetProperty(
                segment, BindingFlags.Instance | BindingFlags.Public)?.GetValue(current);
        }

        return current;
    }
}
