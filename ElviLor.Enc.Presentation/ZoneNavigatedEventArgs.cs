using System;

namespace ElviLor.Enc.Presentation;

/// <summary>영역 네비게이션 완료(뷰 교체) 알림 — 컨텍스트와 새 뷰모델을 담는다.</summary>
public class ZoneNavigatedEventArgs : EventArgs
{
    /// <summary>
    /// ViewModel may be null when the new view has no DataContext.
    /// </summary>
    public ZoneNavigatedEventArgs(NavigationContext context, object? viewModel)
    {
        Context = context;
        ViewModel = viewModel;
    }

    /// <summary>네비게이션 컨텍스트.</summary>
    public NavigationContext Context { get; }

    /// <summary>도착한 뷰의 뷰모델(DataContext).</summary>
    public object? ViewModel { get; }
}
