namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 파일 대화 상자 옵션입니다.
    /// </summary>
    public class FilePickerOption {
    }
}
