using CommunityToolkit.Mvvm.Input;

namespace ElviLor.Enc.Presentation.Example;

/// <summary>
/// A counter with a title: state from [StateProperty] fields, a command that follows the count,
/// and an asynchronous save that asks the view to focus the title when it is done.
/// </summary>
public partial class CounterViewModel : DisposableViewModelBase
{
    [StateProperty(NotifiesCommands = new[] { nameof(ResetCommand) })]
    private int _count;

    [StateProperty]
    private string _title = string.Empty;

    public CounterViewModel()
    {
        IncrementCommand = new RelayCommand(() => SetCount(count => count + 1));
        ResetCommand = new RelayCommand(() => SetCount(_ => 0), () => _count > 0);
        SaveCommand = new AsyncCommand(SaveAsync);
    }

    public IRelayCommand IncrementCommand { get; }

    public IRelayCommand ResetCommand { get; }

    public AsyncCommand SaveCommand { get; }

    public ViewRequest SavedRequest { get; } = new();

    private async Task SaveAsync(CancellationToken token)
    {
        await Task.Delay(300, token);
        SavedRequest.Raise();
    }
}
