using System;
using System.Collections.Generic;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 테마 자원을 등록/적용하고 시스템 테마 추적 여부를 제어.
    /// </summary>
    public interface IThemeService {

        /// <summary>
        /// 테마 변경 완료 후 발생하는 이벤트.
        /// </summary>
        event EventHandler<string>? ThemeChanged;

        /// <summary>
        /// 현재 적용 중인 테마 이름.
        /// </summary>
        string CurrentTheme { get; }

        /// <summary>
        /// 등록된 테마 이름 목록.
        /// </summary>
        IReadOnlyCollection<string> RegisteredThemes { get; }

        /// <summary>
        /// 시스템 테마 변경을 따를지 여부.
        /// </summary>
        bool FollowSystem { get; set; }

        /// <summary>
        /// 지정된 이름으로 테마 자원 URI 를 등록.
        /// </summary>
        void Register(string name, Uri dictionaryUri);

        /// <summary>
        /// 특정 테마를 적용.
        /// </summary>
        void Apply(string name);
    }
}
