using System;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 영역에 경로의 뷰를 표시하는 앱의 네비게이터 계약입니다. 앱이 구현하며 UI 스레드에서 호출됩니다.
    /// </summary>
    public interface IZoneNavigator {
        /// <summary>
        /// 영역을 경로로 이동합니다.
        /// </summary>
        /// <param name="zoneName">대상 영역명입니다.</param>
        /// <param name="routeKey">등록된 경로 키입니다.</param>
        /// <param name="parameters">네비게이션 파라미터입니다.</param>
        /// <param name="contextType">뷰모델 형식입니다. null 이면 매핑의 형식입니다.</param>
        /// <param name="addToHistory">이동을 뒤로 가기 기록에 남길지 여부입니다.</param>
        void Navigate(string zoneName, object routeKey, NavigationParameters? parameters, Type? contextType, bool addToHistory);
    }
}
