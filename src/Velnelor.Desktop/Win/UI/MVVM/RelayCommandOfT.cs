using System;
using System.Windows.Input;

namespace Velnelor.Desktop.Win.UI.MVVM;

/// <summary>
/// RelayCommand whose action and condition take the command parameter, cast to T.
/// </summary>
public class RelayCommand<T> : ICommand
{
    private readonly Action<T> _execute;
    private readonly Func<T, bool>? _canExecute;

    public RelayCommand(Action<T> execute, Func<T, bool>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// A null parameter throws on unboxing when T is a value type. A parameter of another type
    /// throws InvalidCastException.
    /// </summary>
    public bool CanExecute(object? parameter) => _canExecute?.Invoke((T)parameter!) ?? true;

    /// <summary>
    /// Uses the same cast, so the same parameter rules apply as in CanExecute.
    /// </summary>
    public void Execute(object? parameter) => _execute((T)parameter!);

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
