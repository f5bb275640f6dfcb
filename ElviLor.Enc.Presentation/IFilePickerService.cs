using System.Collections.Generic;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 파일 대화 상자를 표시하여 파일 또는 폴더를 선택 또는 저장 경로를 지정하는 서비스입니다.
    /// </summary>
    public interface IFilePickerService {
        /// <summary>
        /// 지정된 옵션을 기준으로 파일 하나를 선택하고 사용자가 확인한 경우 파일 경로를 반환합니다.
        /// 사용자가 취소한 경우 null 을 반환합니다.
        /// </summary>
        /// <param name="option">표시 정책과 대화 상자 옵션을 포함한 파일 대화 상자 옵션입니다.</param>
        /// <returns>사용자가 확인한 경우 선택 파일 경로, 취소한 경우 null 을 반환합니다.</returns>
        string? OpenFile(FilePickerOption? option = null);
        /// <summary>
        /// 지정된 옵션을 기준으로 파일 여러 개를 선택하고 사용자가 확인한 경우 파일 경로 목록을 반환합니다.
        /// 사용자가 취소한 경우 null 을 반환합니다.
        /// </summary>
        /// <param name="option">표시 정책과 대화 상자 옵션을 포함한 파일 대화 상자 옵션입니다.</param>
        /// <returns>사용자가 확인한 경우 선택 파일 경로 목록, 취소한 경우 null 을 반환합니다.</returns>
        IReadOnlyList<string>? OpenFiles(FilePickerOption? option = null);
        /// <summary>
        /// 지정된 옵션을 기준으로 파일 저장 경로를 선택하고 사용자가 확인한 경우 파일 경로를 반환합니다.
        /// 사용자가 취소한 경우 null 을 반환합니다.
        /// </summary>
        /// <param name="option">표시 정책과 대화 상자 옵션을 포함한 파일 대화 상자 옵션입니다.</param>
        /// <returns>사용자가 확인한 경우 저장 파일 경로, 취소한 경우 null 을 반환합니다.</returns>
        string? SaveFile(FilePickerOption? option = null);
        /// <summary>
        /// 지정된 옵션을 기준으로 폴더를 선택하고 사용자가 확인한 경우 폴더 경로를 반환합니다.
        /// 사용자가 취소한 경우 null 을 반환합니다.
        /// </summary>
        /// <param name="option">표시 정책과 대화 상자 옵션을 포함한 파일 대화 상자 옵션입니다.</param>
        /// <returns>사용자가 확인한 경우 폴더 경로, 취소한 경우 null 을 반환합니다.</returns>
        string? PickFolder(FilePickerOption? option = null);
    }
}
