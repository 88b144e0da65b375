namespace Velnelor.Desktop.Core.UI.ClickActions;

/// <summary>
/// Base for actions run from dialog buttons. Subclasses have to define their own equality.
/// </summary>
public abstract class ClickAction
{
    /// <summary>
    /// Main action for the button
    /// </summary>
    public abstract void Execute();

    public abstract override bool Equals(object obj);

    public abstract override int GetHashCode();
}
