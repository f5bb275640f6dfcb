using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// <para>Drag &amp; Drop 동작을 처리하기 위한 메서드를 정의하는 인터페이스</para>
/// <para>Drag &amp; Drop 이벤트가 발생할 때 호출될 처리 로직을 구현하는 핸들러의 계약</para>
/// </summary>
public interface IDropHandler
{
    /// <summary>
    /// <para>Drag &amp; Drop가 허용되는 지 확인합니다.</para>
    /// </summary>
    bool CanDrop(DropInfo info) => true;

    /// <summary>
    /// <para>Drag &amp; Drop 동작을 처리하기 위한 메서드</para>
    /// </summary>
    void Drop(DropInfo info);
}
