using System;
using System.ComponentModel;
using System.Diagnostics;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// <see cref="IDialogService"/>에 대한 null/등록 실패 가드 확장.
	/// 서비스 미등록·창 미등록으로 UI 스레드가 죽지 않도록 합니다.
	/// </summary>
	public static class DialogServiceExtensions
	{
		/// <summary>
		/// 대화창을 생성하되, 실패 시 null을 반환합니다
		/// (서비스 null / viewModel null / options null / 미등록 HostType → 진단 로그).
		/// </summary>
		public static IPopupContext TryCreateDialog(
			this IDialogService dialogService, INotifyPropertyChanged viewModel, PopupOption options)
		{
			// Null arguments return null without any trace, so callers must treat null as "not
			// opened".
			if (dialogService == null || viewModel == null || options == null)
			{
				return null;
			}

			// Only ArgumentException is caught. Any other failure from CreateDialog still
			// propagates.
			try
			{
				return dialogService.CreateDialog(viewModel, options);
			}
			catch (ArgumentException ex)
			{
				// 창 해소 실패 — "열리지 않음" 대신 원인을 남김
				Trace.TraceError(
					$"[Presentation] 팝업 생성 실패 — HostType '{options.HostType}'에 PopupWindow 파생 창이 등록되지 않았습니다. " +
					$"IDialogService.Register<TWindow>(\"{options.HostType}\") 등록이 필요합니다. ({ex.Message})");
				return null;
			}
		}
	}
}
