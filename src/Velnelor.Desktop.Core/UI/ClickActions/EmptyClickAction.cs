/*
 * Click action that does nothing; Equals returns true for any argument and the hash code is always
 * zero.
 */
namespace Velnelor.Desktop.Core.UI.ClickActions;

public class EmptyClickAction : ClickAction
{
    public override void Execute() { }

    public override bool Equals(object obj)
    {
        return true;
    }

    public override int GetHashCode()
    {
        return 0;
    }
}
