/*
 * Adapts a plain Action delegate into a ClickAction whose Execute runs the delegate; equality and
 * hashing defer to the delegate.
 */
namespace Velnelor.Desktop.Core.CommandHandlers.Modules;

using System;
using UI.ClickActions;

public class GenericAction : ClickAction
{
    private readonly Action _action;

    public GenericAction(Action action)
    {
        _action = action;
    }

    public override void Execute()
    {
        _action();
    }

    public override bool Equals(object? obj)
    {
        return _action.Equals(obj);
    }

    public override int GetHashCode()
    {
        return _action.GetHashCode();
    }
}
