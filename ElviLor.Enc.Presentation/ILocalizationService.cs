using System;
using System.ComponentModel;
using System.Globalization;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 사용자 표시 텍스트의 현지화와 문화권 변경을 관리합니다.
    /// </summary>
    public interface ILocalizationService : INotifyPropertyChanged {
        /// <summary>
        /// 현재 적용 중인 문화권을 가져오거나 변경합니다.
        /// </summary>
        CultureInfo Culture { get; set; }
        /// <summary>
        /// 문화권이 변경되었을 때 발생하는 이벤트입니다.
        /// </summary>
        event EventHandler? CultureChanged;
        /// <summary>
        /// 지정한 메시지 키에 대응하는 현재 문화권의 텍스트를 반환합니다.
        /// </summary>
        /// <param name="key">현지화 메시지의 안정적인 키입니다.</param>
        string GetString(string key);
        /// <summary>
        /// 지정한 메시지 키에 대응하는 현재 문화권의 텍스트를 반환합니다.
        /// </summary>
        /// <param name="key">현지화 메시지의 안정적인 키입니다.</param>
        string this[string key] { get; }
        /// <summary>
        /// 현지화 메시지를 제공하는 공급자를 등록합니다.
        /// </summary>
        /// <param name="provider">추가로 등록할 현지화 메시지 공급자입니다.</param>
        void AddProvider(ILocalizedStringProvider provider);
    }
}
