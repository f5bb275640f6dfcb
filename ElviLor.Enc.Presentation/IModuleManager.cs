using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 모듈 목록 조회와 런타임 초기화 요청을 제공합니다.
    /// </summary>
    public interface IModuleManager {
        /// <summary>
        /// 모듈 상태가 변경된 이후에 발생합니다.
        /// </summary>
        event EventHandler<ModuleStateChangedEventArgs> ModuleStateChanged;
        /// <summary>
        /// 현재 등록된 모듈 설명자 목록을 가져옵니다.
        /// </summary>
        IReadOnlyCollection<ModuleDescriptor> Modules { get; }
        /// <summary>
        /// 지정한 모듈을 초기화합니다.
        /// </summary>
        /// <param name="moduleName">초기화할 모듈의 이름입니다.</param>
        Task<bool> InitializeModuleAsync(string moduleName);
        /// <summary>
        /// 지정한 모듈을 추가합니다.
        /// </summary>
        /// <param name="module">추가할 IModule 인스턴스입니다.</param>
        Task<bool> AddModuleAsync(IModule module);
    }
}
