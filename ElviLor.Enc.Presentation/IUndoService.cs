using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 표현 계층의 되돌리기/다시 실행 계약입니다.
    /// </summary>
    public interface IUndoService : INotifyPropertyChanged {
        /// <summary>
        /// 되돌리기 가능한 항목 여부를 반환합니다.
        /// </summary>
        bool CanUndo { get; }
        /// <summary>
        /// redo 스택에 남은 항목 여부를 반환합니다.
        /// </summary>
        bool CanRedo { get; }
        /// <summary>
        /// 현재 되돌리기/다시 실행 처리 중 여부입니다.
        /// </summary>
        bool IsPerforming { get; }
        /// <summary>
        /// undo 스택의 최대 항목 수를 얻거나 지정합니다.
        /// </summary>
        int Limit { get; set; }
        /// <summary>
        /// Undo 명령을 반환합니다.
        /// </summary>
        ICommand UndoCommand { get; }
        /// <summary>
        /// Redo 명령을 반환합니다.
        /// </summary>
        ICommand RedoCommand { get; }
        /// <summary>
        /// 되돌리기 가능한 작업(<see cref="IUndoUnit"/>) 을 undo 스택에 등록합니다.
        /// </summary>
        /// <param name="unit">등록할 되돌리기 단위입니다.</param>
        void Push(IUndoUnit unit);
        /// <summary>
        /// 속성 값 변경 작업을 만들어 등록합니다.
        /// </summary>
        /// <typeparam name="T">값 형식입니다.</typeparam>
        /// <param name="setter">복원 시 사용할 값 설정 액션입니다.</param>
        /// <param name="oldValue">변경 전 값입니다.</param>
        /// <param name="newValue">변경 후 값입니다.</param>
        /// <param name="description">이력에 사용할 설명입니다.</param>
        void PushProperty<T>(Action<T> setter, T? oldValue, T? newValue, string? description = null);
        /// <summary>
        /// 여러 항목을 하나의 배치 단위로 묶는 범위를 시작합니다. Dispose 시 배치가 종료됩니다.
        /// </summary>
        /// <param name="description">배치 작업에 대한 설명입니다.</param>
        System.IDisposable BeginBatch(string? description = null);
        /// <summary>
        /// 지정된 컬렉션의 변경을 undo 스택에 기록합니다. Dispose 시 추적이 해제됩니다.
        /// </summary>
        /// <typeparam name="T">항목 형식입니다.</typeparam>
        /// <param name="collection">추적할 컬렉션입니다.</param>
        /// <param name="description">이력에 기재할 설명입니다.</param>
        System.IDisposable TrackCollection<T>(IList<T> collection, string? description = null);
        /// <summary>
        /// 한 단계의 작업을 되돌립니다.
        /// </summary>
        void Undo();
        /// <summary>
        /// 한 단계의 되돌리기를 다시 적용합니다.
        /// </summary>
        void Redo();
        /// <summary>
        /// undo/redo 이력을 전부 제거합니다.
        /// </summary>
        void Clear();
    }
}
