using System.Globalization;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 문화권별 현지화 문자열을 제공합니다.
    /// </summary>
    public interface ILocalizedStringProvider {
        /// <summary>
        /// 지정한 문화권에서 메시지 키에 대응하는 문자열을 가져옵니다.
        /// </summary>
        /// <param name="key">현지화 메시지의 안정적인 키입니다.</param>
        /// <param name="culture">문자열을 조회할 문화권입니다.</param>
        string? GetString(string key, CultureInfo culture);
    }
}
