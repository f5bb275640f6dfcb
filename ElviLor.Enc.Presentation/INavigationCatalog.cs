namespace ElviLor.Enc.Presentation {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 표시 후보 경로 목록을 노출하는 읽기 계약을 정의합니다.
    /// </summary>
    /// <seealso cref="INavigationEvents"/>
    public interface INavigationCatalog {
        /// <summary>
        /// 경로 목록이 변경되었을 때 발생합니다.
        /// </summary>
        event EventHandler? RoutesChanged;

        /// <summary>
        /// 현재 경로 목록을 제공합니다.
        /// </summary>
        IReadOnlyList<NavigationCatalogEntry> Routes { get; }
    }
}
