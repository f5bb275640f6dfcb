using System.ComponentModel;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 뷰모델로 대화창을 만드는 서비스의 계약입니다. 앱이 구현합니다.
    /// </summary>
    public interface IDialogService {
        /// <summary>
        /// 뷰모델과 옵션으로 대화창을 만듭니다. 창이 등록되지 않았으면 ArgumentException 을 던집니다.
        /// </summary>
        /// <param name="viewModel">대화창의 뷰모델입니다.</param>
        /// <param name="options">대화창 옵션입니다.</param>
        IPopupContext CreateDialog(INotifyPropertyChanged viewModel, PopupOption options);
    }

    /// <summary>
    /// 만들어진 대화창의 문맥입니다.
    /// </summary>
    public interface IPopupContext {
    }

    /// <summary>
    /// 대화창 옵션입니다.
    /// </summary>
    public class PopupOption {
        /// <summary>
        /// 대화창을 담을 창의 등록 이름입니다.
        /// </summary>
        public string? HostType { get; set; }
    }
}
