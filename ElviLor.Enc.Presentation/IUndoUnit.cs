namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// undo/redo 이력에 저장되는 되돌리기 단위 작업의 계약입니다.
    /// </summary>
    public interface IUndoUnit {
        /// <summary>
        /// 이력에 노출되는 표시 명칭을 가져옵니다.
        /// </summary>
        string Description { get; }
        /// <summary>
        /// 작업을 되돌립니다.
        /// </summary>
        void Undo();
        /// <summary>
        /// 되돌린 작업을 다시 적용합니다.
        /// </summary>
        void Redo();
    }
}
