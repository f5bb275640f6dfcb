namespace ElviLor.Enc.Presentation;

/// <summary>
/// Dialog 창이 닫힐 때 뷰 모델과 협력하기 위한 선택적 인터페이스.
/// <para>
/// <see cref="CanClose"/>가 거짓이면 닫기가 무시되고,
/// 닫힌 뒤에는 <see cref="OnClosed"/>가 호출됩니다.
/// </para>
/// </summary>
public interface ICloseAware
{
    /// <summary>창을 닫아도 되는지 판단합니다(변경 중 확인 창 등).</summary>
    bool CanClose() => true;

    /// <summary>창이 실제로 닫혔을 때 호출됩니다.</summary>
    void OnClosed()
    {
    }
}
