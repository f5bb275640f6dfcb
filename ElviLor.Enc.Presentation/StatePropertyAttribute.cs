using System;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// partial 클래스의 필드에서 상태 속성(<c>State&lt;T&gt;</c>)과 갱신기(<c>SetX</c>)를 생성하도록 표시합니다.
/// StatePropertyGenerator 가 읽습니다.
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
public sealed class StatePropertyAttribute : Attribute
{
    /// <summary>
    /// 생성할 속성 이름입니다. 없으면 필드 이름에서 만듭니다(<c>_count</c> → <c>Count</c>).
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// 값이 바뀔 때 소유자가 함께 통지할 속성 이름들입니다.
    /// </summary>
    public string[]? Notifies { get; set; }

    /// <summary>
    /// 값이 바뀔 때 재평가할 명령 식들입니다(예: <c>"SaveCommand"</c>).
    /// </summary>
    public string[]? NotifiesCommands { get; set; }

    /// <summary>
    /// 값 변경을 전역 메시지로도 알립니다.
    /// </summary>
    public bool Broadcast { get; set; }

    /// <summary>
    /// 값 변경 시 소유자의 유효성 검증을 호출합니다.
    /// </summary>
    public bool Validate { get; set; }
}
