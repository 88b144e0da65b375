using System;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Win.UI.MVVM;

/// <summary>
/// RelayCommand over an asynchronous action: Execute starts it and returns without waiting, so
/// the action must handle its own errors (the view models' actions do). Being a RelayCommand, it is
/// refreshed by the view models' RefreshCommandStates like the others.
/// </summary>
public class AsyncRelayCommand : RelayCommand
{
    public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
        : base(() => _ = execute(), canExecute)
    {
    }
}
