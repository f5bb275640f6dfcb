// Stand-in for ElviLor.Enc.Common, this maker's library, which is not served here: only the
// members that ElviLor.Enc.Presentation calls.
namespace ElviLor.Enc.Common;

/// <summary>
/// 실수 비교 도우미입니다.
/// </summary>
public static class DoubleUtil
{
    /// <summary>
    /// 두 값의 차이가 허용 오차 이내이면 true 를 돌려줍니다.
    /// </summary>
    public static bool Equals(double a, double b, double tolerance) => Math.Abs(a - b) <= tolerance;
}
